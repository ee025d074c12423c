using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Assets.Code.GameLogic.UI;
using Assets.Code.GameLogic.UI.Dialogues;
using Assets.Code.GameLogic.UI.Extensions;
using Assets.Code.GameLogic.UI.Server;
using Assets.Code.GameLogic.UI.Settings;
using Assets.Code.UI.Settings;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Graphics = Assets.Code.GameLogic.UI.Settings.Graphics;
using Object = UnityEngine.Object;

public class MenuTests : GameTest
{
    // The main menu behind the licence check, its objects started.
    static void Menu()
    {
        Load("MainMenu");
        GameLoop.Run(0.1f);
    }

    static void Click(string name)
    {
        // First throws if no item has this name, so a renamed button fails the test here.
        Object.FindObjectsOfType<tk2dUIItem>().First(i => i.name == name).SimulateClick();
        GameLoop.Step();
    }

    // Clicks a text input, clears it and types the text.
    static void Type(string input, string text)
    {
        Click(input);
        // Cleared first so the typed text replaces the field's default instead of joining it.
        Find<tk2dUITextInput>(input).Text = string.Empty;
        Input.Type(text);
        GameLoop.Step();
    }

    static T Find<T>(string name) where T : Component
    {
        return Object.FindObjectsOfType<T>().First(c => c.name == name);
    }

    /// <summary>
    /// Console.Out is restored in finally, so a failing action can't leave later tests writing into
    /// this log.
    /// </summary>
    static string Logged(Action act)
    {
        var log = new StringWriter();
        var console = Console.Out;
        Console.SetOut(log);
        try { act(); }
        finally { Console.SetOut(console); }
        return log.ToString();
    }

    /// <summary>
    /// At most 1000 steps of 5 ms, about five seconds of wall time, so the server thread and
    /// downloads get real time to finish. A timeout returns silently and the asserts that follow
    /// report it.
    /// </summary>
    static void RunUntil(Func<bool> done)
    {
        for (int i = 0; i < 1000 && !done(); i++)
        {
            GameLoop.Step();
            Thread.Sleep(5);
        }
    }

    [Fact]
    public void ThePlainStartEndsInTheFatalDialogOfTheLicenceCheck()
    {
        // Loaded straight through SceneManager, without Load, the licence check fails and the game
        // moves to the Empty scene.
        var log = Logged(() => { Program.RegisterScene("MainMenu", "MainMenu"); SceneManager.LoadScene("MainMenu"); GameLoop.Run(0.5f); });

        Assert.Contains("fatal error: You don't have rights to play this game", log);
        Assert.Equal("Empty", SceneManager.GetActiveScene().name);
        Assert.Equal("You don't have rights to play this game", Object.FindObjectsOfType<Dialogue>().Single().label.text);
    }

    [Fact]
    public void ExitQuitsTheGameAndSavesTheSettings()
    {
        Menu();
        Click("ExitButton");

        Assert.True(GameLoop.Stopped);
        Assert.Contains("\"MaxLevel\"", File.ReadAllText("Settings/Gameplay.json"));
    }

    [Fact]
    public void TheMainMenuButtonOfAMapGoesBackToTheMenu()
    {
        Load("River map");
        GameLoop.Run(0.5f);
        Click("MainMenuButton");
        GameLoop.Run(0.5f);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        // Going back must not leave a second NewGameClick in the menu.
        Assert.Single(Object.FindObjectsOfType<NewGameClick>());
    }

    [Fact]
    public void ALinkOpensItsAddress()
    {
        Menu();
        Assert.Contains("OpenURL: https://www.example.com/", Logged(() => Click("WebsiteLink")));
    }

    [Fact]
    public void TheSlideshowChangesEverySevenSecondsAndDarkensUnderAnOpenPanel()
    {
        Menu();
        var slides = Find<MainMenuImage>("MainMenuImage").GetComponentsInChildren<SpriteRenderer>();
        GameLoop.Run(1f);
        Assert.Equal(new[] { 1f, 0f, 0f }, slides.Select(s => s.color.a));

        GameLoop.Run(7f);
        // After 8 s in all the second slide is showing, the first faded out.
        Assert.Equal(new[] { 0f, 1f, 0f }, slides.Select(s => s.color.a));

        Click("SettingsButton");
        GameLoop.Run(2f);
        // An open panel darkens the slide to 0.3 and shrinks the default content to zero.
        Assert.Equal(0.3f, slides[1].color.r, 2);
        Assert.Equal(Vector3.zero, Find<DefaultContent>("DefaultContent").transform.localScale);
    }

    [Fact]
    public void HoveringAQuestionmarkShowsItsDescription()
    {
        Menu();
        var item = Find<tk2dUIItem>("Questionmark");
        item.SimulateHover(true);
        Assert.Equal("Game modes", Description.Instance.Title.text);
        Assert.True(Description.Instance.gameObject.activeSelf);

        item.SimulateHover(false);
        Assert.False(Description.Instance.gameObject.activeSelf);
    }

    // The promo's link served on 127.0.0.1
    sealed class Server : IDisposable
    {
        /// <summary>
        /// Listens on a loopback port taken at construction; each request is answered on a
        /// background thread until the test disposes the server.
        /// </summary>
        readonly HttpListener _listener = new HttpListener();
        public readonly string Url;

        public Server(Func<string, byte[]> answer)
        {
            // HttpListener prefixes need a concrete port, so a TcpListener on port 0 lets the OS
            // pick a free one, and is stopped to let the HttpListener bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            _listener.Prefixes.Add(Url);
            _listener.Start();
            new Thread(() =>
            {
                try
                {
                    // GetContext throws once Dispose closes the listener; the catch then ends the
                    // thread quietly.
                    while (true)
                    {
                        var context = _listener.GetContext();
                        var body = answer(context.Request.Url.AbsolutePath);
                        // A null answer becomes a 404 with no body, which is how a download
                        // failure is served.
                        if (body == null) context.Response.StatusCode = 404;
                        else context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }

    static Promo StartPromo(string link)
    {
        Load("MainMenu", "Promo");
        var promo = ((GameObject)Object.Instantiate(Resources.Load("Scenes/MainMenu/Promo"))).GetComponent<Promo>();
        promo.name = "Promo";
        promo.link = link;
        return promo;
    }

    [Fact]
    public void ThePromoShowsTheServedImageAndOpensItsPageOnClick()
    {
        string url = null;
        // The url is captured by the lambda and set once the port is known, before any request
        // comes. The "/promo" body holds the destination page, a space, then the image address;
        // every other path answers the image bytes.
        using (var server = new Server(path => Encoding.UTF8.GetBytes(path == "/promo" ? "https://dest.example/news " + url + "image.png" : "PNG")))
        {
            url = server.Url;
            var promo = StartPromo(url + "promo");
            RunUntil(() => promo.Plane.gameObject.activeSelf);

            Assert.NotNull(promo.Plane.material.mainTexture);
            Assert.False(promo.loadingLabel.gameObject.activeSelf);
            Assert.Contains("OpenURL: https://dest.example/news", Logged(() => Click("Promo")));
        }
    }

    [Fact]
    public void APromoThatCannotBeDownloadedIsLoggedAndHidden()
    {
        using (var server = new Server(path => null))
        {
            var promo = StartPromo(server.Url + "promo");
            var log = Logged(() => RunUntil(() => !promo.loadingLabel.gameObject.activeSelf));

            Assert.Contains("Couldn't download", log);
            Assert.False(promo.Plane.gameObject.activeSelf);
        }
    }

    [Fact]
    public void TheLabelShowsSteamsPlayerCount()
    {
        Menu();
        GameLoop.Run(1.5f);
        Assert.Equal("1 players online", Find<tk2dTextMesh>("PlayersOnline").text);
    }

    [Fact]
    public void TheLabelShowsErrorWhenSteamIsDown()
    {
        Menu();
        SteamAPI.Shutdown();
        // After a Steam shutdown the next player count query fails and the label reads Error.
        GameLoop.Run(1.5f);
        Assert.Equal("Error", Find<tk2dTextMesh>("PlayersOnline").text);
    }

    [Fact]
    public void AMapTileSelectsItsMapWithItsCoinsAndStartLoadsIt()
    {
        // Coins come from the per-map key "Currency/<map name>".
        PlayerPrefs.SetFloat("Currency/River map", 120);
        Menu();
        Click("River map");
        GameLoop.Step();
        Assert.Equal("River map", NewGameClick.SinglePlayerScenename);
        Assert.Equal("120", Find<tk2dTextMesh>("Coins").text);
        // Escape clears the chosen map back to the empty name.
        Input.Press(KeyCode.Escape);
        GameLoop.Step();
        Assert.Equal(string.Empty, NewGameClick.SinglePlayerScenename);

        // With no map selected the start has no scene to load: the menu stays.
        Assert.Contains("Scene '' can't be loaded", Logged(() => Click("StartButton")));
        GameLoop.Run(0.5f);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Click("River map");
        Click("StartButton");
        GameLoop.Run(0.5f);
        Assert.Equal("River map", SceneManager.GetActiveScene().name);
    }

    [Theory]
    [InlineData(Gameplay.Mode.Halloween, "River map", "Beta map-halloween")]
    [InlineData(Gameplay.Mode.Deathmatch, "Beta map-halloween", "Beta map")]
    public void TheHalloweenMapGoesWithTheHalloweenMode(Gameplay.Mode mode, string selected, string loaded)
    {
        Gameplay.Instance.GameMode = mode;
        NewGameClick.SinglePlayerScenename = selected;
        NewGameClick.StartGameStatic();
        GameLoop.Step();
        Assert.Equal(loaded, SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void MapOnlyUIShowsOnlyInItsMap()
    {
        // The bracketed map name is what MapOnlyUI matches against the active scene.
        var ui = new GameObject("[River map] only");
        new GameObject("Root").transform.parent = ui.transform;
        ui.AddComponent<MapOnlyUI>();
        // Kept across scene loads so the same object is seen in the menu and in the map.
        Object.DontDestroyOnLoad(ui);
        Menu();
        Assert.False(ui.transform.GetChild(0).gameObject.activeSelf);
        Load("River map");
        GameLoop.Step();
        Assert.True(ui.transform.GetChild(0).gameObject.activeSelf);
    }

    [Fact]
    public void TheRadioGroupsStoreModeAndDifficulty()
    {
        Menu();
        Click("Hard");
        Click("Survival");
        Assert.Equal((int)Gameplay.Difficult.Hard, PlayerPrefs.GetInt("Difficulty"));
        Assert.Equal((int)Gameplay.Mode.Survival, PlayerPrefs.GetInt("GameMode"));

        Application.Quit();
        var saved = new JSONObject(File.ReadAllText("Settings/Gameplay.json"));
        Assert.True(saved.GetField("EnableEggs").b);
        Assert.Equal(999999, saved.GetField("MaxLevel").i);
    }

    [Theory]
    [InlineData("Crab_madness", "Easy", Gameplay.Mode.Deathmatch)]
    [InlineData("Crab_madness", "River map", Gameplay.Mode.Deathmatch)]
    [InlineData("Crab_madness", "Great map", Gameplay.Mode.Crab_madness)]
    [InlineData("Halloween", "Normal", Gameplay.Mode.Deathmatch)]
    [InlineData("Halloween", "Beta map", Gameplay.Mode.Deathmatch)]
    [InlineData("Halloween", "Hard", Gameplay.Mode.Halloween)]
    public void CrabMadnessAndHalloweenHoldOnlyWithTheirDifficultyAndMap(string mode, string then, Gameplay.Mode expected)
    {
        Menu();
        Click(mode);
        Click(then);
        GameLoop.Run(0.1f);
        Assert.Equal(expected, Gameplay.Instance.GameMode);
    }

    [Fact]
    public void TheLaunchGraphicsDefaultsReachThePlayerPrefsFile()
    {
        Load("Launch");
        GameLoop.Run(0.5f);
        Assert.Equal(1, QualitySettings.vSyncCount);
        Application.Quit();

        // As above, the prefs are read back after the quit wrote them.
        GameLoop.Reset();
        Assert.Equal(1f, PlayerPrefs.GetFloat("Graphics/BLOOM"));
        // A default of 1 makes a missing key fail, so the 0 must be stored.
        Assert.Equal(0f, PlayerPrefs.GetFloat("Graphics/GLOBAL_ILLUMINATION", 1f));
        Assert.Equal(3, PlayerPrefs.GetInt("Graphics/QualityLevel"));
        Assert.Equal(0.5f, PlayerPrefs.GetFloat("Graphics/LODDistance"));
    }

    [Theory]
    [InlineData(0f, 0.05f)]
    [InlineData(1f, 0.02f)]
    public void RagdollsSetTheFixedStep(float ragdolls, float step)
    {
        Graphics.Set(Graphics.Setting.RAGDOLLS, ragdolls);
        Assert.Equal(step, Time.fixedDeltaTime);
        Assert.Equal(ragdolls, PlayerPrefs.GetFloat("Graphics/RAGDOLLS"));
    }

    [Theory]
    [InlineData(0f, false)]
    [InlineData(1f, true)]
    public void ApplySetsTheResolutionAndFullScreen(float fullScreen, bool expected)
    {
        Graphics.Set(Graphics.Setting.FULLSCREEN, fullScreen);
        // The resolution starts with the opposite full-screen flag, so only Apply can bring it to
        // the stored value.
        Screen.SetResolution(800, 600, !expected, 50);
        Menu();
        Click("SettingsButton");
        Click("ApplyVideoButton");
        Assert.Equal(expected, Screen.fullScreen);
        Assert.Equal(800, Screen.width);
    }

    [Theory]
    [InlineData("FogDistance", 8f, "Graphics/FogDistance", 0.8f, "90%")]
    [InlineData("MouseIntensity", 3f, "Controls/MouseIntensity", 0.3f, "30%")]
    [InlineData("CameraDynamics", 12f, "Controls/CameraDynamics", 1f, "75%")]
    public void ASliderStoresWhereItsHandleIs(string slider, float x, string key, float value, string label)
    {
        Menu();
        Click("SettingsButton");
        var handle = Find<Transform>(slider).Find("Handle");
        handle.localPosition = new Vector3(x, 0, 0);
        GameLoop.Step();
        Assert.Equal(value, PlayerPrefs.GetFloat(key), 3);
        Assert.Equal(label, handle.parent.Find("Value").GetComponent<tk2dTextMesh>().text);
    }

    [Fact]
    public void AClickedKeyButtonTakesTheNextKeyPressed()
    {
        Menu();
        Click("SettingsButton");
        var sprint = Find<ControlKeySelectButton>("SprintKey").Label;
        var forward = Find<ControlKeySelectButton>("ForwardKey").Label;
        Click("SprintKey");
        Assert.Equal("*press key*", sprint.text);
        // Clicking another key button while Sprint waits gives Sprint back its Left Shift, and the
        // next key goes to Forward only.
        Click("ForwardKey");
        Assert.Equal("Left Shift", sprint.text);

        Input.Press(KeyCode.Q);
        GameLoop.Step();
        Assert.Equal("Q", forward.text);
        Assert.Equal((int)KeyCode.Q, PlayerPrefs.GetInt("Controls/Forward"));
        Assert.Equal((int)KeyCode.LeftShift, Controls.Instance.Get(Controls.Setting.Sprint));
    }

    [Theory]
    [InlineData("BackwardKey", "S")]
    [InlineData("Action0Key", "Right Mouse Button")]
    [InlineData("Action1Key", "Left Mouse Button")]
    [InlineData("Action2Key", "Middle Mouse Button")]
    public void AKeyButtonShowsItsDefault(string button, string label)
    {
        Menu();
        Click("SettingsButton");
        Assert.Equal(label, Find<ControlKeySelectButton>(button).Label.text);
    }

    [Fact]
    public void TheServerSettingsStartFromTheDefaultsAreChangedAndSaved()
    {
        Menu();
        Assert.False(File.Exists("Settings/ServerSettings.json"));
        Click("MultiplayerButton");
        Click("CreateServerButton");
        GameLoop.Run(0.5f);
        Assert.True(File.Exists("Settings/ServerSettings.json"));
        Assert.Equal("undefined_server_name", Find<tk2dUITextInput>("ServerName").Text);
        Assert.Equal("19132", Find<tk2dUITextInput>("TcpPort").Text);

        Type("ServerName", "Reef");
        Type("TcpPort", "7777");
        // x 5 on the handle stores 0.5.
        Find<Transform>("MaxPlayers").Find("Handle").localPosition = new Vector3(5, 0, 0);
        Click("MapButton");
        Click("UPnP");
        Application.Quit();

        // Reset makes the values below come from the saved file, not from memory.
        GameLoop.Reset();
        var settings = ServerSettings.Instance;
        Assert.Equal("Reef", settings[ServerSettings.S.ServerName]);
        Assert.Equal(7777, settings[ServerSettings.I.TCP_PORT]);
        // Only the TCP port was typed; the UDP port keeps its default, it does not follow TCP.
        Assert.Equal(19133, settings[ServerSettings.I.UDP_PORT]);
        Assert.Equal(0.5f, settings[ServerSettings.F.MaxPlayers]);
        Assert.Equal("River map", settings[ServerSettings.S.Map]);
        Assert.True(settings[ServerSettings.B.UPnP]);
        Assert.False(settings[ServerSettings.B.PowerHosting]);
    }

    [Fact]
    public void AnOkDialogShowsItsTextAndClosesOnOk()
    {
        var dialog = Dialogue.ShowOk("Server is full");
        bool closed = false;
        dialog.OnClose = () => closed = true;
        GameLoop.Step();
        Assert.Equal("Server is full", dialog.label.text);

        Click("OkButton");
        Assert.True(closed);
        // A destroyed Unity object compares equal to null through Unity's == while its reference
        // isn't null, so Assert.Null would not see the close.
        Assert.True(dialog == null);
    }

    [Fact]
    public void ANotificationReplacesTheLastAndClosesItselfInTime()
    {
        var first = NotifyDialogue.ShowNotify("Level up", 5f);
        var second = NotifyDialogue.ShowNotify("You have been eaten");
        GameLoop.Run(1f);
        // The first notification asked for 5 s, yet after 1 s it is gone: the second replaced it.
        Assert.True(first == null);
        Assert.Equal("You have been eaten", second.label.text);
        GameLoop.Run(1f);
        Assert.True(second == null);
    }

    [Fact]
    public void AnInputDialogHandsOnTheTypedTextOnReturn()
    {
        string typed = null;
        var dialog = InputDialogue.Popup("Password", text => typed = text);
        Input.Type("salmon");
        GameLoop.Step();
        Input.Press(KeyCode.Return);
        GameLoop.Step();
        Assert.Equal("salmon", typed);
        // The callback runs on Return, but the dialog is gone only a frame later.
        GameLoop.Step();
        Assert.True(dialog == null);
    }

    [Fact]
    public void ATutorialClosesOnSpaceAndGivesTheTimeScaleBack()
    {
        var dialog = TutorialDialogue.ShowTutorial("Eat", "Eat smaller fish to grow");
        GameLoop.Step();
        Assert.Equal("Eat", ((TutorialDialogue)dialog).Title.text);
        // Set after the dialog is up, so the restored 1 must come from the dialog's close.
        Time.timeScale = 0;
        Input.Press(KeyCode.Space);
        GameLoop.Step();
        GameLoop.Step();
        Assert.True(dialog == null);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void CloseAllClosesEveryDialog()
    {
        var dialogs = new[] { Dialogue.ShowWait("Connecting to Facilitator..."), Dialogue.ShowCreateDialogue(), Dialogue.ShowServerSettings(), Dialogue.ShowServerList() };
        GameLoop.Step();
        Dialogue.CloseAll();
        GameLoop.Step();
        Assert.All(dialogs, d => Assert.True(d == null));
    }
}
