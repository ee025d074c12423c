/*
 * Shows a tutorial dialogue with a title and body text. Space closes it. When destroyed, it
 * restores the Time.timeScale that was in effect when it started.
 */
using UnityEngine;

namespace Assets.Code.GameLogic.UI.Dialogues
{
	public class TutorialDialogue : Dialogue
	{
		public tk2dTextMesh Title;
		private float OriginalTime;

		public static Dialogue ShowTutorial(string title, string text)
		{
			TutorialDialogue tutorialDialogue = ((GameObject)Instantiate (Resources.Load ("UI/Dialogues/TutorialDialogue"))).GetComponent<TutorialDialogue> ();
			tutorialDialogue.Title.text = title;
			tutorialDialogue.label.text = text;
			return tutorialDialogue;
		}

		/// <summary>
		/// Overrides the base Start without calling it, so there is no scale-up ease. The time
		/// scale is recorded on the first frame, after Instantiate.
		/// </summary>
		protected override void Start()
		{
			OriginalTime = Time.timeScale;
		}

		private void Update()
		{
			if (Input.GetKeyDown (KeyCode.Space)) {
				Close ();
			}
		}

		protected override void OnDestroy()
		{
			// The base call unregisters the dialogue and fires OnClose. The saved time scale is
			// then restored.
			base.OnDestroy ();
			Time.timeScale = OriginalTime;
		}
	}
}
