using System.Linq;
using Assets.Code;
using Assets.Code.GameLogic.UI.Settings;
using Assets.Code.Maps;
using Assets.Code.UI;
using DRAVOVIA.Adaptos;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class MusicTests : GameTest
{
    /// <summary>
    /// Unity's bool conversion is false for a null or destroyed clip, so the name reads null then.
    /// </summary>
    static string Song => Adaptos.Instance.playingSong ? Adaptos.Instance.playingSong.name : null;

    static string[] Playing => Adaptos.Instance.GetComponentsInChildren<AudioSource>().Where(s => s.isPlaying).Select(s => s.clip.name).ToArray();

    static LivingEntity Spawn(string prefab, float z) =>
        (LivingEntity)NpcGenerator.Instance.Spawn(Resources.Load<LivingEntity>("NPCS/" + prefab), new Vector3(20, -20, z));

    [Fact]
    public void TheMusicFollowsTheMenuTheMapAndThePlayersDanger()
    {
        // The mode is read from PlayerPrefs when the menu loads, so it is set before loading.
        PlayerPrefs.SetInt("GameMode", (int)Gameplay.Mode.Deathmatch);
        Load("MainMenu");
        GameLoop.Run(3f);
        Assert.Equal("Menu", Song);

        LoadingScreen.Load("River map");
        GameLoop.Run(1f);
        // Only the pike below comes to the player: the map's other creatures are taken away.
        Map.Instance.GetComponent<NpcGenerator>().StopAllCoroutines();
        foreach (var other in Object.FindObjectsOfType<LivingEntity>())
            Object.Destroy(other.gameObject);
        Input.Press(KeyCode.Escape);
        GameLoop.Run(0.1f);
        var me = Spawn("Fish", 20);
        me.gameObject.AddComponent<PlayerController>();
        GameLoop.Run(3f);
        Assert.Equal("Explore 1", Song);

        // A tiny hit from a pike raises the danger. The music switches through a transition clip
        // and plays a stinger.
        me.TakeDamage(0.01f, Spawn("Pike", 60), LivingEntity.DamageType.Normal);
        GameLoop.Run(0.5f);
        Assert.Equal("Action 1", Song);
        Assert.Contains("Explore1_to_Action1", Playing);
        Assert.Contains("Action1_stinger", Playing);

        GameLoop.Run(25f);
        // With no further attack, 25 seconds bring the danger under 5 and the exploration music
        // back.
        Assert.True(PlayerController.Instance.danger < 5);
        Assert.Equal("Explore 1", Song);
    }

    [Fact]
    public void TheHalloweenModeSilencesIt()
    {
        Load("MainMenu");
        GameLoop.Run(3f);
        Assert.Equal("Menu", Song);
        Object.FindObjectsOfType<tk2dUIItem>().First(i => i.name == "Halloween").SimulateClick();
        GameLoop.Run(1f);
        Assert.Null(Song);
        Assert.Empty(Playing);
    }
}
