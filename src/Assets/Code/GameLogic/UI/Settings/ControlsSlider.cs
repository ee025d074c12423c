/*
 * Drives a horizontal slider for Controls.MouseIntensity or Controls.CameraDynamics. A value of 1
 * spans background width times scale divided by 20; with width 200 and scale 1 that is 10, so a
 * knob at x 7 means 0.7. Start places the knob from the stored value; each LateUpdate reads the
 * knob's position back, clamps it to 0..1 and snaps the knob into that range.
 */
using Assets.Code.Generic;
using UnityEngine;
using Controls = Assets.Code.UI.Settings.Controls;
using Graphics = Assets.Code.GameLogic.UI.Settings.Graphics;

namespace Assets.Code.GameLogic.UI.Settings
{
    public class ControlsSlider : MonoBehaviour {

        public enum Setting {
            MouseIntensity,
            CameraDynamics
        }

        public tk2dSlicedSprite background;
        public tk2dSlicedSprite Slider;
        public tk2dTextMesh TextMesh;

        public Setting setting;

	    void Start()
	    {
		    var value = setting == Setting.CameraDynamics ? Controls.Instance.CameraDynamics : Controls.Instance.MouseIntensity;
		    Slider.transform.localPosition = new Vector3(background.dimensions.x * background.scale.x / 20f * value, 0, 0);
	    }

        void LateUpdate() {
	        switch (setting) {
		        case Setting.MouseIntensity:
			        Controls.Instance.MouseIntensity = Slider.transform.localPosition.x / (background.dimensions.x * background.scale.x / 20f);
			        Controls.Instance.MouseIntensity = Mathf.Clamp01(Controls.Instance.MouseIntensity);
			        Slider.transform.localPosition = new Vector3(background.dimensions.x*background.scale.x/20f*Controls.Instance.MouseIntensity, 0, 0);
			        // Mouse intensity reads 0–100%.
			        TextMesh.text =  (int)(Controls.Instance.MouseIntensity*100f) + "%";
					break;
                case Setting.CameraDynamics:
					Controls.Instance.CameraDynamics = Slider.transform.localPosition.x / (background.dimensions.x * background.scale.x / 20f);
					Controls.Instance.CameraDynamics = Mathf.Clamp01(Controls.Instance.CameraDynamics);
					Slider.transform.localPosition = new Vector3(background.dimensions.x * background.scale.x / 20f * Controls.Instance.CameraDynamics, 0, 0);
					// Camera dynamics reads 25–75%; a value of 0.5 shows 50%.
					TextMesh.text = (int)(25f+50f*Controls.Instance.CameraDynamics) + "%";
					break;
	        }
        }
    }
}
