/*
 * On start, registers this transform with the OpenMouth animation of the closest Crab above it, if
 * any.
 */
using UnityEngine;
using Assets.Code.GameLogic.Things.Crabs;

public class CrabHand : MonoBehaviour
{
    private void Start()
    {
        var crab = GetComponentInParent<Crab>();
        if (crab != null)
        {
            crab.AddHand(this);
        }
    }
}
