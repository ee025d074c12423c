using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the engine afresh, with its PlayerPrefs and Settings in a folder of its own.
public abstract class GameTest : IDisposable
{
    protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "fishgame-test-" + Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", DataPath);
        // The game loads its Graphics settings once a process (a static constructor that also sets Time.fixedDeltaTime):
        // load them before the reset, so that the first test starts as every later one does.
        Program.Boot();
        System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Assets.Code.GameLogic.UI.Settings.Graphics).TypeHandle);
        GameLoop.Reset();
        Program.Boot();
    }

    // Loads a scene as the start does, without the prefabs named in leaveOut (e.g. "OnlineState").
    protected static void Load(string scene, params string[] leaveOut)
    {
        Program.RegisterScene(scene, Program.Scenes[scene], leaveOut);
        SceneManager.LoadScene(scene);
        GameLoop.Step();
    }

    public void Dispose()
    {
        Assert.Empty(GameLoop.Exceptions);
        GameLoop.Reset();
        Directory.SetCurrentDirectory(Path.GetTempPath());
        Directory.Delete(DataPath, true);
    }
}
