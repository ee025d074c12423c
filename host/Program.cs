// The start: does the engine's part of starting the game. It registers what each scene holds (prefabs from
// Resources/Scenes), loads "Launch" and runs the loop, driven by commands on standard input, one a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    // Scene name -> the folder under Resources/Scenes whose prefabs the scene holds. One plain map scene serves every map name.
    public static readonly Dictionary<string, string> Scenes = new Dictionary<string, string>
    {
        { "Launch", "Launch" },
        { "MainMenu", "MainMenu" },
        { "Empty", "Empty" },
        { "River map", "Map" },
        { "Beta map", "Map" },
        { "Beta map-halloween", "Map" },
        { "Coralreef map", "Map" },
        { "Alpha map", "Map" },
        { "Great map", "Map" },
    };

    // Unity runs the game in its own folder, where the game keeps Settings/; here that folder is the data path.
    public static void Boot()
    {
        System.IO.Directory.CreateDirectory(System.IO.Path.Combine(Application.persistentDataPath, "Settings"));
        System.IO.Directory.SetCurrentDirectory(Application.persistentDataPath);
        foreach (var scene in Scenes)
            RegisterScene(scene.Key, scene.Value);
    }

    // The scene builds the prefabs of its folder, but those named in leaveOut (tests use it to start behind OnlineState).
    public static void RegisterScene(string scene, string folder, params string[] leaveOut)
    {
        SceneManager.RegisterScene(scene, () =>
        {
            foreach (var prefab in Resources.LoadAll<GameObject>("Scenes/" + folder))
            {
                if (leaveOut.Contains(prefab.name)) continue;
                var go = (GameObject)UnityEngine.Object.Instantiate(prefab);
                go.name = prefab.name;
            }
        });
    }

    public static int Main(string[] args)
    {
        Boot();
        SceneManager.LoadScene("Launch");
        GameLoop.Step();

        string line;
        while (!GameLoop.Stopped && (line = Console.ReadLine()) != null)
        {
            var parts = line.Trim().Split(new[] { ' ' }, 2);
            var arg = parts.Length > 1 ? parts[1].Trim() : string.Empty;
            switch (parts[0])
            {
                case "": break;
                case "wait": GameLoop.Run(Number(arg)); break;
                case "press": Input.Press(Key(arg)); GameLoop.Step(); break;
                case "hold": Input.Hold(Key(arg)); break;
                case "release": Input.Release(Key(arg)); break;
                case "type": Input.Type(arg); GameLoop.Step(); break;
                case "mouse":
                    var move = arg.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    Input.MoveMouse(Number(move[0]), Number(move[1]));
                    GameLoop.Step();
                    break;
                case "click": Item(arg)?.SimulateClick(); GameLoop.Step(); break;
                case "hover": Item(arg)?.SimulateHover(true); GameLoop.Step(); break;
                case "unhover": Item(arg)?.SimulateHover(false); GameLoop.Step(); break;
                case "screen": Screen(); break;
                case "quit": Application.Quit(); break;
                default: Console.WriteLine("unknown command: " + parts[0]); break;
            }
        }
        return 0;
    }

    static KeyCode Key(string name)
    {
        return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
    }

    static float Number(string text)
    {
        return float.Parse(text, CultureInfo.InvariantCulture);
    }

    static tk2dUIItem Item(string name)
    {
        // By the object's name, else by the text it shows itself (the entries of a list are copies of one object),
        // else by a text of its children.
        var items = UnityEngine.Object.FindObjectsOfType<tk2dUIItem>();
        var item = items.FirstOrDefault(i => i.gameObject.name == name)
            ?? items.FirstOrDefault(i => i.GetComponent<tk2dTextMesh>()?.text == name)
            ?? items.FirstOrDefault(i => i.GetComponentsInChildren<tk2dTextMesh>().Any(t => t.text == name));
        if (item == null) Console.WriteLine("nothing to click named " + name);
        return item;
    }

    static void Screen()
    {
        Console.WriteLine("scene: " + SceneManager.GetActiveScene().name);
        foreach (var text in UnityEngine.Object.FindObjectsOfType<tk2dTextMesh>())
            Console.WriteLine("text " + text.gameObject.name + ": " + text.text);
        foreach (var go in UnityEngine.Object.FindObjectsOfType<GameObject>().Where(g => g.transform.parent == null))
            Console.WriteLine("object " + go.name);
        foreach (var creature in UnityEngine.Object.FindObjectsOfType<Assets.Code.LivingEntity>())
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "creature {0}{1}: level {2}, health {3:0.#}/{4:0.#}, at {5}{6}{7}{8}{9}",
                creature.name, creature.IsMyPlayer ? " (player)" : string.Empty, creature.Level, creature.Health, creature.MaxHealth, creature.transform.position,
                creature.Invisible ? " invisible" : string.Empty, creature.Stunned ? " stunned" : string.Empty,
                creature.BittenInto != null ? " holding " + creature.BittenInto.name : string.Empty,
                creature.Health < creature.MaxHealth ? " hurt" : string.Empty));
        var foods = UnityEngine.Object.FindObjectsOfType<Assets.Code.Things.Food>().Cast<Component>().Concat(UnityEngine.Object.FindObjectsOfType<SimpleFood>());
        foreach (var kind in foods.GroupBy(f => f.GetType().Name))
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "food {0}: {1}, lowest y {2:0.0}", kind.Key, kind.Count(), kind.Min(f => f.transform.position.y)));
        foreach (var thing in UnityEngine.Object.FindObjectsOfType<PirateCoin>().Cast<Component>().Concat(UnityEngine.Object.FindObjectsOfType<Assets.Code.GameLogic.Things.Rum>()))
            Console.WriteLine("thing " + thing.GetType().Name + " at " + thing.transform.position);
        if (Assets.Code.GameLogic.InGameCamera.Exists)
            Console.WriteLine("camera at " + Assets.Code.GameLogic.InGameCamera.Instance.transform.position);
        if (Assets.Code.UI.UICamera.Exists)
            Console.WriteLine("UI camera " + (Assets.Code.UI.UICamera.Instance.GetComponent<Camera>().enabled ? "on" : "off"));
        if (Assets.Code.Maps.Map.Instance != null)
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "sun intensity {0:0.##}", Assets.Code.Maps.Map.Instance.Sun.intensity));
        Console.WriteLine("time scale " + Time.timeScale.ToString(CultureInfo.InvariantCulture));
        var music = DRAVOVIA.Adaptos.Adaptos.Instance;
        if (music != null)
            Console.WriteLine("music " + (music.playingSong != null ? music.playingSong.name : "none") + ": "
                + string.Join(", ", music.GetComponentsInChildren<AudioSource>().Where(a => a.isPlaying && a.clip != null).Select(a => a.clip.name)));
    }
}
