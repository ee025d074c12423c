/*
 * Empty marker component that also runs in edit mode.
 */
using Assets.Code.Things.Extensions;
using UnityEngine;

namespace Assets.Code.GameLogic.Things.Extensions
{
    [ExecuteInEditMode]
    public class RigidPart : MonoBehaviour
    {
    }
}
