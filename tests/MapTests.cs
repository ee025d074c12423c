using System.Collections.Generic;
using System.Linq;
using Assets.Code;
using Assets.Code.GameLogic;
using Assets.Code.GameLogic.Audio;
using Assets.Code.GameLogic.Maps;
using Assets.Code.GameLogic.Things.Actions;
using Assets.Code.GameLogic.Things.Foods;
using Assets.Code.GameLogic.Things.SpecialFishes;
using Assets.Code.GameLogic.UI;
using Assets.Code.GameLogic.UI.Settings;
using Assets.Code.Maps;
using Assets.Code.Things.Foods;
using Assets.Code.UI;
using Assets.Code.UI.Extensions;
using UnityEngine;
using Xunit;
using Controls = Assets.Code.UI.Settings.Controls;
using Graphics = Assets.Code.GameLogic.UI.Settings.Graphics;

public class MapTests : GameTest
{
    [Fact]
    public void MapCreatesItsSingletonsAndFillsEachSpawnRuleOfTheModeUpToItsCount()
    {
        Load("River map");
        GameLoop.Run(3f);

        Assert.True(InGameCamera.Exists && UICamera.Exists && Audiomanager.Exists && GFX.Exists);
        Assert.Equal(4, Map.Instance.Root.GetComponents<BoxCollider>().Length);
        // Loaded without Play, so Gameplay.GM stays at ALL, as ClearStatics set it; only the rules
        // of that mode become active species.
        Assert.Equal(Map.Instance.NpcSpawns.Where(s => s.Mode == Gameplay.Mode.ALL).Select(s => s.fish.name).OrderBy(n => n),
            Map.Instance.ActiveSpawns.Keys.Select(k => k.name).OrderBy(n => n));
        foreach (var species in Map.Instance.ActiveSpawns.Keys)
            Assert.Equal((int)species.GetMaxCount(), Object.FindObjectsOfType<LivingEntity>().Count(e => e.name == species.name));
        Assert.DoesNotContain(Object.FindObjectsOfType<LivingEntity>(), e => e.name == "Bass");
    }

    [Fact]
    public void TheMapSpawnsASardineSchool()
    {
        Load("River map");
        GameLoop.Run(4f);

        // The school counts as six Sardines within 10 m of this point.
        Assert.Equal(6, Object.FindObjectsOfType<Sardine>().Count(s => Vector3.Distance(s.transform.position, new Vector3(100, -20, 110)) < 10));
    }

    [Fact]
    public void AFishIsLockedUntilItsAchievementIsStoredAndCostsItsPriceAndTheChoiceIsRemembered()
    {
        // The requirement is added to the prefab before Play, so the Carp in the list carries it.
        Resources.Load<LivingEntity>("NPCS/Carp").gameObject.AddComponent<RequiresAchievement>().Achievement = SteamStatsAndAchievements.Achievement.ACH_PIRATE_HAT;
        Play();
        Click("FishSelect");
        Assert.Equal(0, Listed().First().ThisLivingEntity.Cost);
        var listed = AllListed().Select(b => b.ThisLivingEntity.name).ToHashSet();
        Assert.Superset(new HashSet<string> { "Carp", "Catfish", "Goldfish", "Pike" }, listed);
        Assert.DoesNotContain("Bass", listed);
        Assert.DoesNotContain("GreatWhiteBoss", listed);

        ClickFish("Carp");
        Assert.True(GameObject.Find("Locked").activeSelf);
        // The Carp is still locked, so Play selects nothing.
        Click("Play");
        Assert.Null(FishSelectButton.CurrentlySelectedLivingEntity);

        SteamStatsAndAchievements.Achieve(SteamStatsAndAchievements.Achievement.ACH_PIRATE_HAT);
        // The achievement is stored now, but the Carp's price is not yet covered, so the choice
        // stays empty.
        Click("Play");
        Assert.Null(FishSelectButton.CurrentlySelectedLivingEntity);

        // 50 points pay the Carp's price, which leaves 50 - 50 = 0 in the next test.
        PlayerCurrency.Amount = 50;
        Click("Play");
        Assert.Equal("Carp", FishSelectButton.CurrentlySelectedLivingEntity.name);
        Assert.True(PlaytimeMenu.STATE);
    }

    [Fact]
    public void SpaceSpawnsTheChosenFishForItsPriceAndAfterDeathTheKillerIsSpectatedUntilRespawn()
    {
        Play();
        GameLoop.Run(2.5f);
        PlayerCurrency.Amount = 50;
        Choose("Carp");
        // This is the prompt shown before the first spawn.
        Assert.Equal("Press [Space] if you're ready\n or press [Esc] to open menu.", MyFishState.Instance.RespawnLabel.text);
        Input.Press(KeyCode.Space);
        GameLoop.Run(0.1f);
        var player = PlayerController.Instance.CurrentLivingEntity;
        Assert.Equal("Carp", player.name);
        Assert.True(player.IsMyPlayer);
        Assert.NotNull(player.GetComponentInChildren<RadarScript>());
        Assert.Equal(0, PlayerCurrency.Amount);

        var pike = Object.FindObjectsOfType<LivingEntity>().First(e => e.name == "Pike");
        // Analytics events go to the console, which is captured here and restored before the
        // asserts.
        var log = new System.IO.StringWriter();
        var stdout = System.Console.Out;
        System.Console.SetOut(log);
        while (!player.Dead) player.TakeDamage(1, pike, LivingEntity.DamageType.Normal);
        GameLoop.Run(0.5f);
        System.Console.SetOut(stdout);
        Assert.Contains("Analytics event \"Player Died\": Player Entity=Carp, Player Lvl=1", log.ToString());
        Assert.Contains("Killer Entity=Pike", log.ToString());
        Assert.True(SpectateButton.IsSpectating);
        Assert.Same(pike, SpectateController.Instance.SpectatingEntity);
        GameLoop.Run(3f);
        // After 3 s with 0 points, the respawn label reports the shortfall.
        Assert.StartsWith("You don't have enough points", MyFishState.Instance.RespawnLabel.text);

        PlayerCurrency.Amount = 60;
        // One step lets the game see the new amount before Space is read.
        GameLoop.Step();
        Input.Press(KeyCode.Space);
        GameLoop.Step();
        Assert.Equal("Carp", PlayerController.Instance.CurrentLivingEntity.name);
        Assert.NotSame(player, PlayerController.Instance.CurrentLivingEntity);
        // 60 - 50 for the Carp's price leaves 10.
        Assert.Equal(10, PlayerCurrency.Amount);
    }

    [Fact]
    public void TheBoundKeysSwimSprintTurnAndBiteWithThePlayersFish()
    {
        var fish = Spawn();
        var start = fish.transform.position;
        Input.Hold(KeyCode.W);
        GameLoop.Run(1f);
        // The fish starts facing +z, so W moves it more than 0.2 m along z in 1 s.
        Assert.True(fish.transform.position.z - start.z > 0.2f);
        Input.Hold(KeyCode.LeftShift);
        GameLoop.Run(0.5f);
        Assert.True(fish.IsSprinting);
        Assert.True(fish.Energy < 1);
        Input.Release(KeyCode.LeftShift);
        Input.Release(KeyCode.W);
        GameLoop.Step();
        Assert.False(fish.IsSprinting);

        var yaw = fish.TargetRotation.eulerAngles.y;
        Input.MoveMouse(10, 0);
        GameLoop.Step();
        // A 10-unit mouse move turns the fish by 10 × (0.5 + MouseIntensity) degrees, checked to 2
        // decimal places; with an intensity of 0.5 that is 10°.
        Assert.Equal(10 * (0.5f + Controls.Instance.MouseIntensity), Mathf.DeltaAngle(yaw, fish.TargetRotation.eulerAngles.y), 2);

        Input.Press(KeyCode.Mouse0);
        GameLoop.Step();
        Assert.Equal(ThingAction.Type.Bite, fish.Action._Type);
    }

    [Theory]
    [InlineData(0, -1)]
    [InlineData(1, 1)]
    public void MovingTheMouseUpPitchesTheFishByTheInvertYSetting(float invertY, float sign)
    {
        var fish = Spawn();
        Graphics.Set(Graphics.Setting.INVERT_Y, invertY);
        var before = fish.TargetRotation;
        Input.MoveMouse(0, 10);
        GameLoop.Step();
        // The pitch change is read in the fish's earlier frame. DeltaAngle(x, 0) is -x, so
        // negating it checks x = sign × 10: -10° with INVERT_Y off, +10° with it on.
        Assert.Equal(sign * 10, Mathf.DeltaAngle((Quaternion.Inverse(before) * fish.TargetRotation).eulerAngles.x, 0) * -1, 1);
    }

    [Fact]
    public void TheCameraFollowsThePlayerAndItsLightDimsWithDepthAndF11HidesTheUi()
    {
        var fish = Spawn();
        var camera = InGameCamera.Instance.transform;
        Input.Hold(KeyCode.W);
        GameLoop.Run(2f);
        Assert.True(Vector3.Distance(camera.position, fish.transform.position) < 2);
        var deep = Map.Instance.Sun.intensity;
        // Moved to just below the surface, so the camera follows it under water and the sun's
        // intensity is compared with the deep value.
        fish.transform.position = new Vector3(100, -1, 100);
        GameLoop.Run(1f);
        Assert.True(camera.position.y < ActiveThing.WaterLevel);
        Assert.True(Map.Instance.Sun.intensity > deep);

        Input.Press(KeyCode.F11);
        GameLoop.Step();
        Assert.False(UICamera.Instance.GetComponent<Camera>().enabled);
    }

    [Fact]
    public void EscTogglesTheMenuAndTimeScaleAndTheHudFollowsThePlayersFish()
    {
        var fish = Spawn();
        GameLoop.Run(0.5f);
        Assert.Equal("Level 1", MyLevel.Instance.label.text);
        Assert.Equal("Goldfish", PlaytimeBar.Instance.FishLabel.text);
        Assert.True(MyHealth.Instance.gameObject.activeSelf);

        Input.Press(KeyCode.Escape);
        GameLoop.Run(0.1f);
        // The menu slows time to 0.01 rather than stopping it.
        Assert.Equal(0.01f, Time.timeScale);
        Assert.True(PlaytimeMenu.Instance.transform.GetChild(0).gameObject.activeSelf);
        Assert.False(MyHealth.Instance.gameObject.activeSelf);
        Input.Press(KeyCode.Escape);
        GameLoop.Run(0.1f);
        Assert.Equal(1, Time.timeScale);

        // The required experience plus a little puts the fish just over the threshold, one level
        // up.
        fish.Experience += fish.GetRequiredExp() + 0.001f;
        GameLoop.Run(0.2f);
        Assert.Equal("Level 2", MyLevel.Instance.label.text);
    }

    [Theory]
    [InlineData("River map", Gameplay.Mode.Deathmatch, 0, false)]
    [InlineData("Beta map", Gameplay.Mode.Deathmatch, 0, true)]
    [InlineData("Beta map-halloween", Gameplay.Mode.Halloween, 30, false)]
    public void FoodGrowsOnTheGroundByTheMapsRules(string map, Gameplay.Mode mode, int candy, bool sandOnly)
    {
        Play(mode, map);
        Map.Instance.GetComponent<NpcGenerator>().StopAllCoroutines(); // no creature eats the food meanwhile
        GameLoop.Run(6f);
        var bumph = Object.FindObjectsOfType<Bumph>();
        Assert.Equal(19, bumph.Length);
        // All food lies on the ground, between -40.1 and -39.5.
        Assert.All(bumph, b => Assert.InRange(b.transform.position.y, -40.1f, -39.5f));
        // On Beta map every Bumph lies at z < 100; on the other maps some do not.
        Assert.Equal(sandOnly, bumph.All(b => b.transform.position.z < 100));
        Assert.Equal(candy, Object.FindObjectsOfType<Sugar>().Length);
        Assert.Equal(7, Object.FindObjectsOfType<Shrimp>().Length);
        Assert.Equal(2, Object.FindObjectsOfType<Meat>().Count(m => m.name.StartsWith("Meat1")));
        foreach (var meat in Object.FindObjectsOfType<Meat>()) Object.Destroy(meat.gameObject);
        GameLoop.Run(3f);
        // Both Meat1 pieces grow back within 3 s of being destroyed.
        Assert.Equal(2, Object.FindObjectsOfType<Meat>().Count(m => m.name.StartsWith("Meat1")));
        // One child of the manager is not counted among the 20 floating foods.
        Assert.Equal(20, Object.FindObjectsOfType<FloatingFoodManager>()[0].transform.childCount - 1);
    }

    [Fact]
    public void AfterDeathTheCameraFollowsTheKillerAndFliesFreeOnRightClick()
    {
        // The fixed step as a fresh start has it: Graphics' static constructor applies the ragdoll setting (off) once a process.
        Graphics.Set(Graphics.Setting.RAGDOLLS, 0);
        var fish = Spawn();
        GameLoop.Run(2f);
        var pike = Object.FindObjectsOfType<LivingEntity>().First(e => e.name == "Pike");
        while (!fish.Dead) fish.TakeDamage(1, pike, LivingEntity.DamageType.Normal);
        GameLoop.Run(3f);
        var camera = InGameCamera.Instance.transform;
        Assert.NotNull(camera.GetComponent<SpectateController>());
        Assert.InRange(Vector3.Distance(camera.position, pike.transform.position), 1, 4);
        Assert.StartsWith("Spectating: Pike", MySpectator.Instance.label.text);

        Input.Press(KeyCode.Mouse1);
        GameLoop.Step();
        Assert.Null(SpectateController.Instance.SpectatingEntity);
        var free = camera.position;
        Input.Hold(KeyCode.W);
        GameLoop.Run(2f);
        // Held W flies the free camera more than 2 m along its own forward axis.
        Assert.True(Vector3.Dot(camera.position - free, camera.forward) > 2);
    }

    [Fact]
    public void CheatKeysAddALevelsExperienceFillTheStomachAndHandTheFishToTheAi()
    {
        PlayerCurrency.CheatsAllowed = true;
        var fish = Spawn();
        // 0.001 experience keeps the fish at level 1, so the cheat's gain shows as exactly one
        // level.
        fish.Experience = 0.001f;
        Input.Hold(KeyCode.L);
        // U counts while L is held; L is released only after the step has read both.
        Input.Press(KeyCode.U);
        GameLoop.Step();
        Input.Release(KeyCode.L);
        Assert.Equal(2, fish.Level);
        Assert.True(PlayerCurrency.UsedCheat);

        Input.Press(KeyCode.F5);
        GameLoop.Step();
        Assert.Equal(1, fish.Stomach);
        Input.Press(KeyCode.F4);
        GameLoop.Step();
        Assert.False(fish.IsMyPlayer);
        // Handed to the AI: the fish is no longer the player's and is not controlled from outside
        // either.
        Assert.False(fish.IsContolledExternaly);
    }

    [Fact]
    public void DifficultyGrowsWhilePlayingAndPredatorsNearThePlayerStartHuntingIt()
    {
        PlayerPrefs.SetInt("Difficulty", (int)Gameplay.Difficult.Hard);
        var fish = Spawn();
        GameLoop.Run(2f);
        // On Hard after 2 s, the difficulty is expected at 0.3 × 2.2 = 0.66 ± 0.1.
        Assert.InRange(Gameplay.Instance.DynamicDifficulty, 0.3f * 2.2f - 0.1f, 0.3f * 2.2f + 0.1f);
        fish.Experience += fish.GetRequiredExp() + 0.001f;
        // The level-up raises it at once to 10.5–10.8, with no step in between.
        Assert.InRange(Gameplay.Instance.DynamicDifficulty, 10.5f, 10.8f);

        var pike = Object.FindObjectsOfType<Predator>().First();
        pike.transform.position = fish.transform.position + Vector3.forward;
        // Up to 1000 steps for the Pike, placed 1 m from the fish, to choose it as its target.
        for (int i = 0; i < 1000 && pike.TargetToEat as LivingEntity != fish; i++)
            GameLoop.Step();
        Assert.Same(fish, pike.TargetToEat as LivingEntity);
    }

    static LivingEntity Spawn(string fish = "Goldfish")
    {
        Play();
        Choose(fish);
        Input.Press(KeyCode.Space);
        GameLoop.Run(0.2f);
        return PlayerController.Instance.CurrentLivingEntity;
    }

    static void Play(Gameplay.Mode mode = Gameplay.Mode.Deathmatch, string map = "River map")
    {
        // Stored before the load, so the map starts in this mode.
        PlayerPrefs.SetInt("GameMode", (int)mode);
        LoadingScreen.Load(map);
        GameLoop.Run(0.2f);
    }

    static LivingEntity Choose(string fish)
    {
        Click("FishSelect");
        ClickFish(fish);
        Click("Play");
        return FishSelectButton.CurrentlySelectedLivingEntity;
    }

    static void Click(string name)
    {
        // First throws if no UI item has this name.
        Click(Object.FindObjectsOfType<tk2dUIItem>().First(i => i.name == name));
    }

    static void Click(tk2dUIItem item)
    {
        item.SimulateClick();
        GameLoop.Step();
    }
}
