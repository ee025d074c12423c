/*
 * Declares an empty component with no fields or methods.
 */
using UnityEngine;
using Assets.Code.GameLogic;
using Assets.Code.GameLogic.Things;

public class Chest : MonoBehaviour
{
}
