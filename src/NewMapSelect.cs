/*
 * Map tile for single-player selection. A click writes this tile's scene into
 * NewGameClick.SinglePlayerScenename, fades the sprite to black, swaps in Sprite and fades it to
 * dark grey. Each frame the tile whose name prefixes the current choice grows to unit scale and
 * shows its details, while others shrink back to their starting scale. Escape clears the choice.
 */
using UnityEngine;
using Assets.Code.UI;
using Assets.Code.GameLogic.UI.Extensions;
using Assets.Code.Generic;

public class NewMapSelect : MonoBehaviour {

	public string SceneName;

	Vector3 defaultPosition;
	Vector3 defaultScale;

	public SpriteRenderer SpriteRenderer;
	public Sprite Sprite;

	public GameObject details;
	public GameObject details2;

	public Button Main;

	void OnClick()
	{
		Select();
	}

	/// <summary>
	/// Static, so all tiles share one fade: a new selection stops the previous tile's fade before
	/// starting its own.
	/// </summary>
	static Coroutine _currentCoroutine;
	void Select()
	{
		if(!Monosingleton<RunOnUnity>.Exists)
		{
			Monosingleton<RunOnUnity>.Create();
		}
		NewGameClick.SinglePlayerScenename = SceneName;

		if(_currentCoroutine != null)
		{
			Monosingleton<RunOnUnity>.Instance.StopCoroutine(_currentCoroutine);
		}


		_currentCoroutine = Monosingleton<RunOnUnity>.Instance.StartCoroutine(Ease._Colors(SpriteRenderer.color, Color.black, 0.25f, EaseType.InOut,
		                                                                                   (color) =>
		{
			if(SpriteRenderer != null)
			SpriteRenderer.color = color;
		},
		                                                                                   () =>
		{
			SpriteRenderer.sprite = Sprite;
			_currentCoroutine = Monosingleton<RunOnUnity>.Instance.StartCoroutine(Ease._Colors(SpriteRenderer.color, new Color(0.33f, 0.33f, 0.33f), 0.25f, EaseType.InOut,
			                                                                                   (color) =>
			                                                                                   {
				if(SpriteRenderer != null)
				SpriteRenderer.color = color;
			},
			                                                                                   null));
		}));



		details.gameObject.SetActive(true);
		details2.gameObject.SetActive(false);
	}

	void Unselect()
	{
		NewGameClick.SinglePlayerScenename = string.Empty;
		details.gameObject.SetActive(false);
		details2.gameObject.SetActive(false);
	}
	void Start()
	{
		defaultPosition = transform.localPosition;
		defaultScale = transform.localScale;
	}
	void Update()
	{
		if(Input.GetKey(KeyCode.Escape))
		{
			Unselect();
		}
		// StartsWith lets a "Beta map" tile also match the "Beta map-halloween" choice that
		// NewGameClick may store.
		if(NewGameClick.SinglePlayerScenename.StartsWith(SceneName)) 
		{
			// Lerp approaches fast, and MoveTowards adds a fixed step so the scale lands exactly
			// on the target.
			transform.localScale = Vector3.Lerp(transform.localScale,  Vector3.one, Time.unscaledDeltaTime * 9);
			transform.localScale = Vector3.MoveTowards(transform.localScale, Vector3.one, Time.unscaledDeltaTime );
			if(details.activeSelf && details2.activeSelf)
			{
				details2.SetActive(false);
			}
			details.transform.parent.gameObject.SetActive(true);
		}
		else
		{
			details.transform.parent.gameObject.SetActive(false);
			transform.localScale = Vector3.Lerp(transform.localScale,  defaultScale, Time.unscaledDeltaTime * 9);
			transform.localScale = Vector3.MoveTowards(transform.localScale, defaultScale, Time.unscaledDeltaTime );
		}
	}
}
