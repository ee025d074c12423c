/*
 * Runs the child sprites as a slideshow: every 7 unscaled seconds the next one fades in while the
 * others fade out. All sprites are tinted toward Dark while the middle panel is open and toward
 * Light otherwise.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Code;
using Assets.Code.UI;

public class MainMenuImage : MonoBehaviour {

	tk2dCameraAnchor anchor;
	List<SpriteRenderer> Sprites;
	public Color Dark;
	public Color Light;
	float time;
	int selected;
	void Start()
	{
		Sprites = new List<SpriteRenderer>();
		anchor = GetComponent<tk2dCameraAnchor>();
		Sprites.AddRange(GetComponentsInChildren<SpriteRenderer>());
	}

	void Update()
	{
		bool drak = Button.MiddlePanelOpened;

		for(int i = 0; i < Sprites.Count; i++)
		{
			Color c = Sprites[i].color;
			
			Color target = Color.Lerp(c, drak ? Dark : Light, Time.unscaledDeltaTime*4);

			// Only RGB is taken from the lerp, so alpha is left to the separate fade below.
			c.r = target.r;
			c.g = target.g;
			c.b = target.b;

			c.a = Mathf.MoveTowards(c.a, i == selected ? 1 : 0, Time.unscaledDeltaTime*4);

			Sprites[i].color = c;
		}

		time += Time.unscaledDeltaTime;
		if(time > 7)
		{
			time = 0;
			selected++;
			if(selected >= Sprites.Count)
				selected = 0;
		}
	}
}
