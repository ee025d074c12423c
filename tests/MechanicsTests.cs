using Assets.Code;
using Assets.Code.Maps;
using UnityEngine;
using Xunit;

public class MechanicsTests : GameTest
{
    static T Spawn<T>(string prefab, Vector3 pos) where T : LivingEntity
    {
        return (T)NpcGenerator.SpawnFinal(Resources.Load<LivingEntity>("NPCS/" + prefab), pos);
    }

    [Fact]
    public void Probe()
    {
        Load("River map");
        if (Map.Instance == null) Object.Instantiate(Resources.Load("Maps/Map"));
        GameLoop.Step();
        var f = Spawn<LivingEntity>("Fish", new Vector3(100, 20, 100));
        GameLoop.Run(1f);
        Assert.NotNull(f);
    }
}
