/*
 * Abstract component whose subclasses report through IsFulfilled whether a condition holds.
 */
using Assets.Code.GameLogic.Things.Referencing;
using UnityEngine;

public abstract class Requirement : MonoBehaviour
{
    public abstract bool IsFulfilled();
}
