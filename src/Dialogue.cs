/*
 * Base dialogue component. Static factories instantiate dialogue prefabs from Resources and set
 * the message text. Every live dialogue registers itself in a static list so that CloseAll can
 * remove them all. Each one survives scene loads and eases its scale up on Start. When destroyed,
 * it unregisters and invokes OnClose, which lets subclasses and callers react to closing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Dialogue : MonoBehaviour
{
	/// <summary>
	/// Entries are added in Awake and removed in OnDestroy.
	/// </summary>
	private static List<Dialogue> _dialogues = new List<Dialogue> ();
	[SerializeField]
	public tk2dTextMesh label;
	public Action OnClose;

	public static Dialogue ShowWait(string text)
	{
		Dialogue dialogue = ((GameObject)Instantiate (Resources.Load ("UI/Dialogues/WaitDialogue"))).GetComponent<Dialogue> ();
		dialogue.label.text = text;
		return dialogue;
	}

	public static void ShowFatal(string s)
	{
		// Resets the time scale before loading, so a paused game does not stall the loading screen
		// or the dialogue.
		Time.timeScale = 1;
		Debug.Log ("fatal error: " + s);
		// The fatal dialogue is created in the load callback, after the switch to the "Empty"
		// scene.
		Assets.Code.UI.LoadingScreen.Load ("Empty", delegate
		{
			Dialogue dialogue = ((GameObject)Instantiate (Resources.Load ("UI/Dialogues/FatalDialogue"))).GetComponent<Dialogue> ();
			dialogue.label.text = s;
		});
	}

	public static Dialogue ShowOk(string text)
	{
		Dialogue dialogue = ((GameObject)Instantiate (Resources.Load ("UI/Dialogues/OkDialogue"))).GetComponent<Dialogue> ();
		dialogue.label.text = text;
		// Unlocks and shows the cursor so the player can click OK.
		Cursor.visible = true;
		Cursor.lockState = CursorLockMode.None;
		return dialogue;
	}

	public static Dialogue ShowServerList()
	{
		Dialogue dialogue = ((GameObject)Instantiate (Resources.Load ("UI/Dialogues/ServerlistDialogue"))).GetComponent<Dialogue> ();
		return dialogue;
	}

	public static Dialogue ShowCreateDialogue()
	{
		Dialogue dialogue = ((GameObject)Instantiate (Resources.Load ("UI/Dialogues/ServerCreateDialogue"))).GetComponent<Dialogue> ();
		return dialogue;
	}

	public static Dialogue ShowServerSettings()
	{
		Dialogue dialogue = ((GameObject)Instantiate (Resources.Load ("UI/Dialogues/ServerSettingDialogue"))).GetComponent<Dialogue> ();
		return dialogue;
	}

	private void Awake()
	{
		_dialogues.Add (this);
		// Dialogues persist across scene loads, so they must be closed explicitly or through
		// CloseAll.
		DontDestroyOnLoad (gameObject);
	}

	protected virtual void OnDestroy()
	{
		_dialogues.Remove (this);
		// Invoked on every destruction, whether from Close, CloseAll or a scene change.
		if (OnClose != null) {
			OnClose ();
		}
	}

	protected virtual void Start()
	{
		// Starts at half size and eases to full size over 0.3 seconds. Subclasses that override
		// Start without calling base skip this.
		transform.localScale = Vector3.one / 2;
		StartCoroutine (Ease._Vector3 (transform.localScale, Vector3.one, 0.3f, EaseType.InOut, delegate(Vector3 vector3)
		{
			transform.localScale = vector3;
		}, null));
	}

	public virtual void Close()
	{
		Destroy (gameObject);
	}

	public static void CloseAll()
	{
		// Destroy is deferred to the end of the frame, so the Remove calls in OnDestroy do not
		// change the list during this loop. The null check skips entries whose objects are already
		// destroyed.
		foreach (Dialogue dialogue in _dialogues) {
			if (dialogue != null) {
				Destroy (dialogue.gameObject);
			}
		}
	}
}
