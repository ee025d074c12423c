/*
 * Binds the position of a slider handle to the integer MaxLevel in the pending server settings.
 * Each LateUpdate reads the handle's x, turns it into a level from 0 to 100, snaps the handle back
 * onto the track and updates the label.
 */
using UnityEngine;

namespace Assets.Code.GameLogic.UI.Server
{
    public class MaxLevelSlider : MonoBehaviour
    {
        public tk2dSlicedSprite background;
        public tk2dSlicedSprite Slider;
        public tk2dTextMesh TextMesh;

        public float MinValue = 0;
        public float MaxValue = 100;

        void Start()
        {
            // The track length is width*scale/20; with width 200 and scale 1 that is 10 units, so
            // MaxLevel 50 puts the handle at x=5.
            Slider.transform.localPosition = new Vector3(
            background.dimensions.x * background.scale.x / 20 * CustomNetworkManager.Instance.ChangedServerSettings.MaxLevel / 100f,
            0, 0);

        }

        void LateUpdate()
        {
            // With a 10-unit track, x=4.37 gives 43 (truncated), x=12 clamps to 100 and x=-1
            // clamps to 0.
            CustomNetworkManager.Instance.ChangedServerSettings.MaxLevel = (int) (Mathf.Clamp01(Slider.transform.localPosition.x /
                                            (background.dimensions.x * background.scale.x / 20)) * 100);
            Slider.transform.localPosition = new Vector3(
                background.dimensions.x * background.scale.x / 20 * CustomNetworkManager.Instance.ChangedServerSettings.MaxLevel / 100f,
                0, 0);
            // Only the full value of 100 shows as "Infinite".
            if (CustomNetworkManager.Instance.ChangedServerSettings.MaxLevel > 99)
            {
                TextMesh.text = "Infinite";
            }
            else
            {
                TextMesh.text = "" + CustomNetworkManager.Instance.ChangedServerSettings.MaxLevel + ""; 
            }
        }
    }
}
