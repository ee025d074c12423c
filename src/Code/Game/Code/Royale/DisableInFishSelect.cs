using Assets.Code.Scripts;
using UnityEngine;

namespace Code.Game.Code.Royale
{
    // A part of a creature model that the fish selection preview (under the RotateAndZoomUI root) does not show.
    public class DisableInFishSelect : MonoBehaviour
    {
        void Start()
        {
            if (GetComponentInParent<RotateAndZoomUI>() != null)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
