/*
 * Declares a placoderm variant that adds nothing to the inherited Placoderm behaviour.
 */
using UnityEngine;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class Cocosteus : Placoderm
    {
    }
}
