using System.IO;
using System.Linq;
using Assets.Code;
using Assets.Code.GameLogic.Things.Actions;
using Assets.Code.GameLogic.UI;
using Assets.Code.GameLogic.UI.Dialogues;
using Assets.Code.GameLogic.UI.Dialogues.Chat;
using Assets.Code.GameLogic.UI.Dialogues.ServerSelect;
using Assets.Code.GameLogic.UI.Server;
using Assets.Code.Maps;
using Assets.Code.UI.Extensions;
using Steamworks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using PlayerController = Assets.Code.PlayerController;
using Object = UnityEngine.Object;
using Xunit;
using Ach = SteamStatsAndAchievements.Achievement;

public class NetTests : GameTest
{
    public NetTests()
    {
        SteamUserStats.Achievements.Clear();
        PlayerCurrency.UsedCheat = PlayerCurrency.CheatsAllowed = false;
        FishSelectButton.SkinId = -1;
        // The LOD distance as a fresh start reads it (the launch's first-run patch lowers it, and it stays for the process).
        Assets.Code.GameLogic.UI.Settings.Graphics.LODDistance = 1;
        // No connection is left from an earlier server (the game keeps the first one it meets for the process).
        typeof(CustomNetworkManager).GetProperty("ServerToLocalClientConnection").SetValue(null, null);
        typeof(CustomNetworkManager).GetProperty("LocalClientToServerConnection").SetValue(null, null);
    }

    static void Click(string name)
    {
        Object.FindObjectsOfType<tk2dUIItem>().First(i => i.gameObject.name == name).SimulateClick();
        GameLoop.Step();
    }

    static T[] All<T>() where T : Object => Object.FindObjectsOfType<T>();

    static string[] Dialogs => All<Dialogue>().Select(d => d.label.text).ToArray();

    // The main menu's multiplayer panel creates a server on the default map through the create dialog, with the password if one is given.
    static void Host(string password = null)
    {
        Load("MainMenu");
        // Any free port: the tests of other checkouts on this machine may be hosting at the same time.
        NetworkManager.singleton.networkPort = 0;
        Click("MultiplayerButton");
        Click("CreateServerButton");
        GameLoop.Run(0.5f);
        if (password != null)
        {
            Click("Password");
            Input.Type(password);
            GameLoop.Step();
        }
        Click("CreateButton");
        GameLoop.Run(2f);
    }

    // A client finds the server in the server list, joins it over a loopback socket and spawns as a goldfish; returns
    // its own fish. The list is shown over the host's map, as one process can't be in its main menu while it hosts.
    static LivingEntity JoinAndSpawn()
    {
        Dialogue.ShowServerList();
        GameLoop.Run(0.5f);
        Click(All<ServerSelectItem>().Single(i => i.gameObject.activeSelf).name);
        Click("JoinButton");
        GameLoop.Run(1f);
        FishSelectButton.CurrentlySelectedLivingEntity = Resources.Load<LivingEntity>("NPCS/Goldfish");
        Input.Press(KeyCode.Escape);
        GameLoop.Run(1f);
        Input.Press(KeyCode.Space);
        GameLoop.Run(0.5f);
        return PlayerController.Instance.CurrentLivingEntity;
    }

    [Fact]
    public void AHostedServerIsJoinedFromTheListAndSpawnsTheJoinersFish()
    {
        Host();
        Assert.Equal("Alpha map", SceneManager.GetActiveScene().name);
        Assert.True(NetworkServer.active);
        Dialogue.ShowServerList();
        GameLoop.Run(0.5f);
        var item = All<ServerSelectItem>().Single(i => i.gameObject.activeSelf);
        Assert.Equal(new[] { "undefined_server_name", "Alpha map", "1/3" }, new[] { item.NAME.text, item.MAP.text, item.PLAYERS.text });
        Dialogue.CloseAll();

        var mine = JoinAndSpawn();
        var players = CustomNetworkManager.Instance.Players.Values;
        Assert.Equal(new[] { SteamFriends.GetPersonaName(), SteamFriends.GetPersonaName() }, players.Select(p => p.Name));
        var served = players.Single(p => p.LivingEntity != null).LivingEntity;
        Assert.True(mine.isLocalPlayer);
        Assert.NotSame(served, mine);
        mine.transform.position += Vector3.up * 3;
        GameLoop.Run(0.1f);
        Assert.True(Vector3.Distance(mine.transform.position, served.transform.position) < 0.5f);

        GameLoop.Run(5f);
        Assert.Equal(new[] { "-", "Goldfish" }, MultiplayerTable.Instance.Packet.Fish);

        CustomNetworkManager.LocalClientToServerConnection.Disconnect();
        GameLoop.Run(0.5f);
        Assert.True(served == null);
        Assert.Contains("Disconnected from server.", Dialogs);
    }

    // A protected match shows its lock but not its password; the matchmaker refuses a wrong password and lets the right one in.
    [Fact]
    public void APasswordProtectedMatchKeepsItsPasswordToTheMatchmaker()
    {
        Host("salmon");
        Dialogue.ShowServerList();
        GameLoop.Run(0.5f);
        var item = All<ServerSelectItem>().Single(i => i.gameObject.activeSelf);
        Assert.DoesNotContain("salmon", item.MatchInfo.name);
        Assert.True(item.PasswordSprite.gameObject.activeSelf);
        foreach (var password in new[] { "trout", "salmon" })
        {
            Click(item.name);
            Click("JoinButton");
            Input.Type(password);
            GameLoop.Step();
            Input.Press(KeyCode.Return);
            GameLoop.Run(1f);
        }
        Assert.Contains("Wrong password", Dialogs);
        Assert.Equal(2, CustomNetworkManager.Instance.Players.Count);
    }

    [Fact]
    public void SavedSpawnRulesResetTheEcosystemAndReachTheSpawner()
    {
        Host();
        var items = All<ServerSettingsCreatureListItem>().ToDictionary(i => i.Name.text);
        Assert.Equal(Map.Instance.ActiveSpawns.Keys.Select(k => k.name).OrderBy(n => n), items.Keys.OrderBy(n => n));
        var carp = items["Carp"];
        Assert.Equal(new[] { "/", "3", "50" }, new[] { carp.MinCount.text, carp.MaxCount.text, carp.Price.text });
        Assert.False(carp.AllowBots.Value);
        carp.AllowBots.GetComponent<tk2dUIItem>().SimulateClick();
        carp.MinPlus.SimulatePress(true);
        GameLoop.Run(0.3f);
        carp.MinPlus.SimulatePress(false);
        Assert.True(int.Parse(carp.MinCount.text) > 0);
        items["Goldfish"].AllowBots.GetComponent<tk2dUIItem>().SimulateClick();
        var slider = All<MaxLevelSlider>().Single();
        slider.Slider.transform.localPosition = Vector3.right * 100;
        GameLoop.Step();
        Assert.Equal("Infinite", slider.TextMesh.text);

        var pike = NpcGenerator.Instance.Spawn(Resources.Load<LivingEntity>("NPCS/Pike"), new Vector3(50, -20, 50));
        Click("SaveButton");
        Assert.Contains("Server host has changed the rules.\nEcosystem will be reset in 10 seconds.", Dialogs);
        Assert.True(CustomNetworkManager.Instance.LoadedServerSettings.FishSpawnsEnabled["Carp"].AllowBotSpawn);
        GameLoop.Run(9.5f);
        Assert.True(pike == null);
        GameLoop.Run(1f);
        Assert.Contains("Ecosystem has been reset.", Dialogs);
        GameLoop.Run(5f);
        Assert.Equal(new[] { "Carp" }, All<LivingEntity>().Select(l => l.name).Distinct());
    }

    [Fact]
    public void AChatLineShowsAsABubbleOverTheSpeakersFishOnEveryPeer()
    {
        Host();
        var mine = JoinAndSpawn();
        Input.Press(KeyCode.Return);
        GameLoop.Step();
        Assert.True(ChatInterfaces.Active);
        Input.Type("hello");
        GameLoop.Step();
        Input.Press(KeyCode.Return);
        GameLoop.Run(0.2f);

        Assert.False(ChatInterfaces.Active);
        var served = CustomNetworkManager.Instance.Players.Values.Single(p => p.LivingEntity != null).LivingEntity;
        var bubbles = All<Bubble>();
        Assert.Equal(new[] { "hello", "hello" }, bubbles.Select(b => b.Text));
        Assert.Contains(bubbles, b => Vector3.Distance(b.transform.position, mine.transform.position) < 2);
        Assert.Contains(bubbles, b => Vector3.Distance(b.transform.position, served.transform.position) < 2);
    }

    [Fact]
    public void AnAchievementIsStoredShownAndListedAsAchieved()
    {
        Load("MainMenu");
        SteamUserStats.Achievements["ACH_CRAB_LV5"] = false;
        SteamUserStats.Achievements["ACH_ARAPAIMA"] = true;
        Assert.NotNull(SteamStatsAndAchievements.Instance);
        GameLoop.Run(0.1f);
        Assert.True(SteamStatsAndAchievements.IsAchieved(Ach.ACH_ARAPAIMA));

        SteamStatsAndAchievements.Achieve(Ach.ACH_MOSA);
        GameLoop.Run(0.1f);
        Assert.True(SteamUserStats.Achievements["ACH_MOSA"]);
        Assert.Equal("Cretaceous reptile", Object.FindObjectsOfType<ArchievementDialogue>().FirstOrDefault().NameLabel.text);

        Click("Achievements");
        GameLoop.Run(0.2f);
        var rows = Object.FindObjectsOfType<AchievementsList>().FirstOrDefault().GetComponentsInChildren<Animation>().Where(a => a.gameObject.activeSelf).ToArray();
        Assert.Equal(new[] { false, true }, rows.Select(a => a.IsPlaying("Unlocked")));
        Assert.Equal("Giant crab", rows[0].transform.GetChild(1).GetComponent<Assets.Code.GameLogic.UI.Questionmark>().title);
    }

    [Theory]
    [InlineData(true, false)]
    [InlineData(false, true)]
    public void NoAchievementIsStoredWhenCheatsWereUsedOrAllowed(bool used, bool allowed)
    {
        PlayerCurrency.UsedCheat = used;
        PlayerCurrency.CheatsAllowed = allowed;
        SteamStatsAndAchievements.Achieve(Ach.ACH_MOSA);
        GameLoop.Run(0.1f);
        Assert.Empty(SteamUserStats.Achievements);
        Assert.Null(Object.FindObjectsOfType<ArchievementDialogue>().FirstOrDefault());
    }

    [Fact]
    public void AnAssetBundleLoadsTheBundlesItsManifestNamesAndFillsTheScenes()
    {
        var dir = Path.Combine(DataPath, "ugc");
        Directory.CreateDirectory(Path.Combine(dir, "maps"));
        File.WriteAllText(Path.Combine(dir, "content"), "{\"assets\":[\"Reef\"],\"manifest\":[\"maps/gone\",\"maps/scenes\"]}");
        File.WriteAllText(Path.Combine(dir, "maps/scenes"), "{\"scenes\":[\"Assets/Maps/Reef.unity\",\"Assets/Maps/Cave.unity\"]}");
        File.WriteAllBytes(Path.Combine(dir, "PreviewImage.png"), new byte[] { 137, 80, 78, 71 });

        var data = new UGCContentData(true, 100, dir, 0);
        UGCUtils.LoadAssetbundle(dir, "content", data);

        Assert.NotNull(data.PreviewImage);
        Assert.Equal(new[] { "Assets/Maps/Reef.unity", "Assets/Maps/Cave.unity" }, data.Scenes);
    }
}
