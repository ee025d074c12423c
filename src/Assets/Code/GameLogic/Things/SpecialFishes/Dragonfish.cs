/*
 * Dragonfish is a Predator subclass that adds no members of its own.
 */
using Assets.Code.GameLogic.Things.Foods;
using Assets.Code.GameLogic.Things.SpecialFishes;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class Dragonfish : Predator
    {
    }
}
