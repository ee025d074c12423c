/*
 * Scene-wide access point for bonus feedback: it clones a label template or one of three
 * screen-effect templates, sets them up, and activates the clones. It also owns a full-screen
 * black overlay. Darken and Lighten fade the overlay in or out through one tracked coroutine, so a
 * new fade cancels the one still running.
 */
using UnityEngine;
using Assets.Code.Generic;
using Assets.Code.UI;

public class BonusROOT : MonoBehaviour
{
	[SerializeField]
	tk2dSlicedSprite _darken;
	[SerializeField]
	BonusLabel Label;
	[SerializeField]
	BonusScreenEffect Blood;
	[SerializeField]
	BonusScreenEffect Danger;
	[SerializeField]
	BonusScreenEffect Electricity;

	Coroutine currentDarkenCoroutine;

	void Awake()
	{
		Instance = this;
		// The overlay starts hidden, so IsDarken reads false until Darken is first called.
		_darken.gameObject.SetActive(false);
	}

	public static BonusROOT Instance { get; private set; }

	public void Show(Color color, string Text)
	{
		// This overload leaves Time at zero and Target at the origin, so the label travels toward
		// the origin over 0.75.
		var l = ((GameObject)Instantiate(Label.gameObject, Label.transform.position, Quaternion.identity)).GetComponent<BonusLabel>();
		l.Color = color;
		l.Text = Text;
		l.gameObject.SetActive(true);
	}

	public void ShowBlood()
	{
		var l = ((GameObject)Instantiate(Blood.gameObject)).GetComponent<BonusScreenEffect>();
		l.transform.parent = Blood.transform.parent;
		l.transform.position = Blood.transform.position;
		l.gameObject.SetActive(true);
	}

	public void ShowElectricity()
	{
		var l = ((GameObject)Instantiate(Electricity.gameObject)).GetComponent<BonusScreenEffect>();
		l.transform.parent = Blood.transform.parent;
		l.transform.position = Blood.transform.position;
		l.gameObject.SetActive(true);
	}

	public void ShowDanger(float alpha)
	{
		var l = ((GameObject)Instantiate(Danger.gameObject)).GetComponent<BonusScreenEffect>();
		l.transform.parent = Blood.transform.parent;
		l.transform.position = Blood.transform.position;
		// Alpha sets the starting opacity; the clone then fades from it to zero.
		l.sprite.color = new Color(1, 1, 1, alpha);
		l.gameObject.SetActive(true);
	}

	public void Show(Color color, string Text, Vector3 pos, float time, float scale)
	{
		// Time and Target are set before the clone's Start runs, so its eases use them.
		var l = ((GameObject)Instantiate(Label.gameObject)).GetComponent<BonusLabel>();
		l.Color = color;
		l.Time = time;
		l.Text = Text;
		l.Scale = scale;
		l.Target = pos;
		l.gameObject.SetActive(true);
	}

	public bool IsDarken
	{
		get
		{
			return _darken.gameObject.activeSelf;
		}
	}

	public void Show(Color color, string text, MonoBehaviour mb, bool outwards = false, float scale = 1)
	{
		if (Camera.main != null && Monosingleton<UICamera>.Exists && mb != null)
		{
			// Projects the object through the main camera to screen space, then back into the UI
			// camera's world to place the label over it on screen.
			var pos = (Vector2)Monosingleton<UICamera>.Instance.Camera.ScreenToWorldPoint(Camera.main.WorldToScreenPoint(mb.transform.position));
			// In the outwards case the label spawns at the origin and flies to the object's screen
			// point; otherwise it spawns at that point.
			var l = ((GameObject)Instantiate(Label.gameObject, (outwards ? Vector3.zero : new Vector3(pos.x, pos.y, Label.transform.position.z)), Quaternion.identity)).GetComponent<BonusLabel>();
			l.Scale = scale;
			l.Color = color;
			l.Text = text;
			l.gameObject.SetActive(true);

			if (outwards)
			{
				// Assigned after activation but still used, because Start runs later, before the
				// clone's first update.
				l.Target = (Vector3)pos;
			}
		}
		else
		{
			Show(color, text);
		}
	}


	public void Darken(float time)
	{
		// Stops a running fade so that two coroutines don't write the overlay colour at once.
		if (currentDarkenCoroutine != null)
		{
			StopCoroutine(currentDarkenCoroutine);
		}



		_darken.gameObject.SetActive(true);
		currentDarkenCoroutine = StartCoroutine(Ease._Colors(new Color(0, 0, 0, 0), new Color(0, 0, 0, 1), time, EaseType.InOut, (Color color) =>
			{
				_darken.color = color;
				// The sliced sprite's mesh is rebuilt every step so each new alpha shows at once.
				_darken.ForceBuild();
				
			}, null));
	}

	public void Lighten(float time)
	{
		if (currentDarkenCoroutine != null)
		{
			StopCoroutine(currentDarkenCoroutine);
		}
		// The fade always begins from fully black, whatever alpha a cut-off Darken had reached.
		currentDarkenCoroutine = StartCoroutine(Ease._Colors(new Color(0, 0, 0, 1), new Color(0, 0, 0, 0), time, EaseType.InOut, (Color color) =>
			{
				_darken.color = color;
				_darken.ForceBuild();

				
			}, () =>
			{
				// The overlay is hidden only when the fade ends, so IsDarken stays true during it.
				_darken.gameObject.SetActive(false);
				
			}));
	}

	private void _SetColor(Color color)
	{
		_darken.color = color;
		_darken.ForceBuild();
	}
}
