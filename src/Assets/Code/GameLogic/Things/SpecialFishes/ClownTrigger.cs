/*
 * Declares a catfish variant with no behaviour of its own beyond Catfish.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class ClownTrigger : Catfish
    {

    }
}
