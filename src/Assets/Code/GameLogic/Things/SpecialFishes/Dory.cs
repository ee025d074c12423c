/*
 * Dory is a Blue subclass that adds no members of its own.
 */
using Assets.Code.Things.SpecialFishes;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class Dory : Blue
    {
    }
}
