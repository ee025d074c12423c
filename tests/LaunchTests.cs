using Assets.Code.GameLogic.Audio;
using Assets.Code.GameLogic.UI.Settings;
using Assets.Code.Generic;
using Assets.Code.UI.Settings;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class LaunchTests : GameTest
{
    [Fact]
    public void FirstRunStoresThePatchDefaultsAndLoadsTheMainMenu()
    {
        Load("Launch");
        // Half a second must be enough for Launch to store its defaults and move on to MainMenu.
        GameLoop.Run(0.5f);

        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        foreach (var patch in new[] { "patch-4.11", "patch-5.0", "patch-6.0", "patch-7.5", "patch-1", "patch-13" })
            Assert.Equal(1, PlayerPrefs.GetInt(patch));
        Assert.Equal((int)KeyCode.E, PlayerPrefs.GetInt("Controls/" + Controls.Setting.Action2));
        Assert.Equal((int)Gameplay.Mode.Deathmatch, PlayerPrefs.GetInt("GameMode"));
        Assert.Equal(0.75f, Audiomanager.MusicVolume);
    }
}
