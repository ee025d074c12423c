using System;
using System.IO;
using System.Linq;
using Assets.Code.GameLogic.Things;
using Assets.Code.GameLogic.Things.Foods;
using Assets.Code.GameLogic.Things.Insects;
using Assets.Code.GameLogic.UI.Settings;
using Assets.Code.Things.Foods;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the engine afresh, with its PlayerPrefs, Settings and listed matches in a folder of its own.
public abstract class GameTest : IDisposable
{
    /// <summary>
    /// A new folder name for each test instance, so no two tests share stored files; Dispose
    /// deletes it.
    /// </summary>
    protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "fishgame-test-" + Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        // Set before the first Boot, so the game sees this test's folders from the very start.
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", DataPath);
        Environment.SetEnvironmentVariable("UNET_MATCHES_PATH", Path.Combine(DataPath, "matches"));
        // The game loads its Graphics settings once a process (a static constructor that also sets Time.fixedDeltaTime):
        // load them before the reset, so that the first test starts as every later one does.
        Program.Boot();
        System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Assets.Code.GameLogic.UI.Settings.Graphics).TypeHandle);
        GameLoop.Reset();
        ClearStatics();
        // Booted again once the statics hold their fresh-process values, so this boot starts from
        // them.
        Program.Boot();
        // Tests begin behind the licence check: their scenes leave OnlineState out (the licence test registers it back).
        foreach (var scene in Program.Scenes)
            Program.RegisterScene(scene.Key, scene.Value, "OnlineState");
    }

    // The game keeps these in statics across scenes: each test starts with them as a fresh process has them.
    static void ClearStatics()
    {
        Assets.Code.LivingEntity.FishAmountList.Clear();
        Assets.Code.LivingEntity.Fishes.Clear();
        Bumph.Amount = Shrimp.Amount = Sugar.Amount = Plancton.Amount = Insect.Amount = PirateCoin.amount = Rum.amount = 0;
        Assets.Code.UI.Extensions.FishSelectButton.CurrentlySelectedLivingEntity = null;
        Assets.Code.UI.Extensions.FishSelectButton.SkinId = -1;
        Assets.Code.PlayerController.Instance = null;
        Gameplay.GM = Gameplay.Mode.ALL;
        Gameplay.Diff = Gameplay.Difficult.Easy;
        Assets.Code.GameLogic.UI.SpectateButton.IsSpectating = Assets.Code.UI.PlaytimeMenu.STATE = PlayerCurrency.CheatsAllowed = PlayerCurrency.UsedCheat = false;
    }

    // Loads a scene as the start does, without OnlineState and the prefabs named in leaveOut.
    protected static void Load(string scene, params string[] leaveOut)
    {
        // OnlineState is always appended, so it is left out even when leaveOut is empty.
        Program.RegisterScene(scene, Program.Scenes[scene], leaveOut.Append("OnlineState").ToArray());
        SceneManager.LoadScene(scene);
        // One step, so the new scene's objects exist before the test looks for them.
        GameLoop.Step();
    }

    // The fish list's entries that show, from left to right.
    protected static Assets.Code.UI.Extensions.FishSelectButton[] Listed()
    {
        return UnityEngine.Object.FindObjectsOfType<Assets.Code.UI.Extensions.FishSelectButton>().OrderBy(b => b.transform.localPosition.x).ToArray();
    }

    // The list shows the entries next to the chosen one: clicking the last one shown scrolls on.
    protected static void ClickFish(string name)
    {
        // A click on the last shown entry scrolls the list on, and this repeats until the wanted
        // fish is among those shown.
        while (!Listed().Any(b => b.ThisLivingEntity.name == name))
        {
            Listed().Last().GetComponent<tk2dUIItem>().SimulateClick();
            GameLoop.Step();
        }
        Listed().First(b => b.ThisLivingEntity.name == name).GetComponent<tk2dUIItem>().SimulateClick();
        GameLoop.Step();
    }

    // Every entry of the fish list, the hidden ones too (the list shows only those next to the chosen one).
    protected static Assets.Code.UI.Extensions.FishSelectButton[] AllListed()
    {
        // The first button's parent is taken as the whole list; this throws if no button exists.
        Transform list = UnityEngine.Object.FindObjectsOfType<Assets.Code.UI.Extensions.FishSelectButton>()[0].transform.parent;
        var all = new System.Collections.Generic.List<Assets.Code.UI.Extensions.FishSelectButton>();
        for (int i = 0; i < list.childCount; i++)
        {
            var b = list.GetChild(i).GetComponent<Assets.Code.UI.Extensions.FishSelectButton>();
            // Only children that carry a fish count as entries.
            if (b.ThisLivingEntity != null) all.Add(b);
        }
        return all.ToArray();
    }

    public void Dispose()
    {
        // Any exception the game recorded during the test fails the test here, before the reset.
        Assert.Empty(GameLoop.Exceptions);
        GameLoop.Reset();
        // Moved out of DataPath first, so the folder being deleted is not the working directory.
        Directory.SetCurrentDirectory(Path.GetTempPath());
        Directory.Delete(DataPath, true);
    }
}
