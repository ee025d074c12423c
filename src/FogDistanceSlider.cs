/*
 * Slider for Graphics.FogDistance with the same geometry as ControlsSlider: a value of 1 spans
 * background width times scale over 20. Each LateUpdate reads the knob back, lets the FogDistance
 * setter clamp it to 0..1 and snaps the knob into range.
 */
using UnityEngine;
using Graphics = Assets.Code.GameLogic.UI.Settings.Graphics;

public class FogDistanceSlider : MonoBehaviour {
    public tk2dSlicedSprite background;
	public tk2dSlicedSprite Slider;
	public tk2dTextMesh TextMesh;

	void Start()
	{
		Slider.transform.localPosition = new Vector3(background.dimensions.x * background.scale.x / 20f * Graphics.FogDistance, 0, 0);
	}

	void LateUpdate() {
		Graphics.FogDistance = Slider.transform.localPosition.x / (background.dimensions.x * background.scale.x / 20f);
		Slider.transform.localPosition = new Vector3(background.dimensions.x * background.scale.x / 20f * Graphics.FogDistance, 0, 0);
		// The label runs from 50% at 0 to 100% at 1.
		TextMesh.text =  (int)(100f * (0.5f+0.5f*Graphics.FogDistance)) + "%";
	}
}
