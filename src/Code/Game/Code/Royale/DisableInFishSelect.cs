using UnityEngine;

namespace Code.Game.Code.Royale
{
    // Marks a part of a creature model that the fish selection preview hides.
    public class DisableInFishSelect : MonoBehaviour
    {
    }
}
