/*
 * Shows a prompt dialogue built from the InputDialogue prefab. Popup stores the callback, writes
 * the prompt into the inherited label and focuses the text input. Pressing Return hands the text
 * of inputLabel to the callback and closes the dialogue.
 */
using System;
using UnityEngine;

namespace Assets.Code.GameLogic.UI.Dialogues
{
	public class InputDialogue : Dialogue
	{
		[SerializeField]
		private tk2dTextMesh inputLabel;
		public tk2dUITextInput input;

		private event Action<string> OnFinish;

		private void Finish()
		{
			OnFinish (inputLabel.text);
			Close ();
		}

		private void Update()
		{
			// GetKeyDown is true only on the frame the key goes down, so one press finishes the
			// dialogue once.
			if (Input.GetKeyDown (KeyCode.Return)) {
				Finish ();
			}
		}

		public static InputDialogue Popup(string label, Action<string> onfinish)
		{
			InputDialogue dialogue = ((GameObject)Instantiate (Resources.Load ("UI/Dialogues/InputDialogue"))).GetComponent<InputDialogue> ();
			// Assigned directly, so this replaces any handler on the instance rather than adding
			// to it.
			dialogue.OnFinish = onfinish;
			dialogue.label.text = label;
			dialogue.input.SetFocus ();
			return dialogue;
		}
	}
}
