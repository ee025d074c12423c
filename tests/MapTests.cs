using System.Linq;
using Assets.Code;
using Assets.Code.Maps;
using UnityEngine;
using Xunit;

public class MapTests : GameTest
{
    [Fact]
    public void Scratch()
    {
        Load("River map");
        GameLoop.Run(5f);
        foreach (var e in GameLoop.Exceptions.Take(5)) System.Console.WriteLine("EXC " + e);
        System.Console.WriteLine("creatures " + Object.FindObjectsOfType<LivingEntity>().Length);
    }
}
