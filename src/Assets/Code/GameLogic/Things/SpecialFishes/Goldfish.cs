/*
 * Goldfish is a Blue subclass whose only addition is a Gold amount of 10.
 */
using Assets.Code.Things.SpecialFishes;
using UnityEngine;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class Goldfish : Blue
    {
        public int Gold = 10;
    }
}
