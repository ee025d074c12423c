/*
 * Declares a shark variant that adds nothing to the inherited Shark behaviour.
 */
using UnityEngine;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class BlacktipShark : Shark
    {
    }
}
