using System.Linq;
using Assets.Code;
using Assets.Code.Maps;
using Assets.Code.Things;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class CreatureTests : GameTest
{
    readonly ITestOutputHelper _out;
    public CreatureTests(ITestOutputHelper o) { _out = o; }

    [Fact]
    public void Scratch()
    {
        Load("River map");
        if (Map.Instance == null) Object.Instantiate(Resources.Load("Maps/Map"));
        GameLoop.Step();
        _out.WriteLine("map " + (Map.Instance != null));
        Input.Press(KeyCode.Escape); GameLoop.Step();
        _out.WriteLine("state " + Assets.Code.UI.PlaytimeMenu.STATE);
        var prefab = Resources.Load<LivingEntity>("NPCS/Fish");
        var me = (LivingEntity)NpcGenerator.Instance.Spawn(prefab, new Vector3(40, 20, 40));
        me.gameObject.AddComponent<PlayerController>();
        me.transform.rotation = Quaternion.identity;
        GameLoop.Step();
        var meat = (GameObject)Object.Instantiate(Resources.Load("Food/Meat/Meat1"), me.transform.position + Vector3.forward * 0.4f, Quaternion.identity);
        _out.WriteLine($"lvl {me.Level} xp {me.Experience} hp {me.Health}/{me.MaxHealth} scale {me.Scale} pos {me.transform.position} cur {PlayerCurrency.Amount}");
        Input.Hold(KeyCode.Mouse1);
        for (int k = 0; k < 20; k++) { GameLoop.Run(0.1f); _out.WriteLine($"lvl {me.Level} xp {me.Experience} hp {me.Health}/{me.MaxHealth} scale {me.Scale} pos {me.transform.position} meat {(meat ? meat.transform.position.ToString() : "gone")} eater {me._eater.thingsIn.Count} act {me.Action} cur {PlayerCurrency.Amount}"); }
        foreach (var e in GameLoop.Exceptions.Select(x => x.ToString()).Distinct()) _out.WriteLine(e);
        GameLoop.Exceptions.Clear();
    }
}
