/*
 * GreatWhite is a Shark subclass that adds no members of its own.
 */
using Assets.Code.GameLogic.Audio;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class GreatWhite : Shark
    {
    }
}
