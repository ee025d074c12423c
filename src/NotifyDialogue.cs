using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NotifyDialogue : Dialogue
{
	/// <summary>
	/// The most recent notification, which is closed when a new one is shown.
	/// </summary>
	public static NotifyDialogue last;

	/// <summary>
	/// Only one notification is shown at a time. The new one closes itself after lenght seconds
	/// (1.5 by default).
	/// </summary>
	public static NotifyDialogue ShowNotify(string text, float lenght = 1.5f)
	{
		if (last != null) {
			last.Close ();
		}
		NotifyDialogue notifyDialogue = ((GameObject)Instantiate (Resources.Load ("UI/Dialogues/NotifyDialogue"))).GetComponent<NotifyDialogue> ();
		notifyDialogue.label.text = text;
		last = notifyDialogue;
		// The coroutine runs on the new dialogue, so it stops if that dialogue is destroyed first.
		notifyDialogue.StartCoroutine (notifyDialogue.CloseLater (lenght));
		return notifyDialogue;
	}

	private IEnumerator CloseLater(float time)
	{
		yield return new WaitForSeconds (time);
		Close ();
	}
}
