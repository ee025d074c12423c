/*
 * Shows the survival star unlock banner. Show plays the completion sound, instantiates the prefab
 * and picks the map label and star types from the active scene's name. A scene not matched keeps
 * the prefab's own values. Start plays the opening animation and schedules an automatic close
 * after 6 seconds. Space or Escape closes it sooner. Close cross-fades to the closing animation
 * and destroys the object one second later. A closing flag makes repeated Close calls harmless.
 */
using Assets.Code.GameLogic.Audio;
using Assets.Code.Generic;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Code.GameLogic.UI.Dialogues
{
	public class StarUnlockDialogue : Dialogue
	{
		public tk2dTextMesh FirstLabel;
		public tk2dTextMesh SecondLabel;
		[SerializeField]
		private SurvivalStar star1;
		[SerializeField]
		private SurvivalStar star2;
		[SerializeField]
		private SurvivalStar star3;
		private bool closing;

		public static Dialogue Show()
		{
			// The sound plays before the prefab is instantiated, so it starts even if the dialogue
			// is closed at once.
			Monosingleton<Audiomanager>.Instance.PlaySoundEffectMixer ("survival_star_complete", 1f, false, "survival_star_complete", 0f);
			StarUnlockDialogue starUnlockDialogue = ((GameObject)Instantiate (Resources.Load ("UI/Dialogues/StarUnlockDialogue"))).GetComponent<StarUnlockDialogue> ();
			// The scene names are exact, case-sensitive matches. At most one branch applies,
			// because each compares against a different name.
			if (SceneManager.GetActiveScene ().name == "River map") {
				starUnlockDialogue.FirstLabel.text = "RIVER";
				starUnlockDialogue.SecondLabel.text = "MAP";
				starUnlockDialogue.star1.Type = SurvivalStar.StarType.River_0;
				starUnlockDialogue.star2.Type = SurvivalStar.StarType.River_1;
				starUnlockDialogue.star3.Type = SurvivalStar.StarType.River_2;
			}
			if (SceneManager.GetActiveScene ().name == "Beta map") {
				starUnlockDialogue.FirstLabel.text = "SWAMP";
				starUnlockDialogue.SecondLabel.text = "MAP";
				starUnlockDialogue.star1.Type = SurvivalStar.StarType.Swamp_0;
				starUnlockDialogue.star2.Type = SurvivalStar.StarType.Swamp_1;
				starUnlockDialogue.star3.Type = SurvivalStar.StarType.Swamp_2;
			}
			if (SceneManager.GetActiveScene ().name == "Coralreef map") {
				starUnlockDialogue.FirstLabel.text = "REEF";
				starUnlockDialogue.SecondLabel.text = "MAP";
				starUnlockDialogue.star1.Type = SurvivalStar.StarType.Ocean_0;
				starUnlockDialogue.star2.Type = SurvivalStar.StarType.Ocean_1;
				starUnlockDialogue.star3.Type = SurvivalStar.StarType.Ocean_2;
			}
			if (SceneManager.GetActiveScene ().name == "Great Map") {
				starUnlockDialogue.FirstLabel.text = "GREAT";
				starUnlockDialogue.SecondLabel.text = "MAP";
				starUnlockDialogue.star1.Type = SurvivalStar.StarType.GRMap_0;
				starUnlockDialogue.star2.Type = SurvivalStar.StarType.GRMap_1;
				starUnlockDialogue.star3.Type = SurvivalStar.StarType.GRMap_2;
			}
			return starUnlockDialogue;
		}

		/// <summary>
		/// Overrides Dialogue.Start without calling base, so the base scale-up ease does not run.
		/// The animation drives the appearance instead.
		/// </summary>
		protected override void Start()
		{
			GetComponent<Animation> ().Play ("StarUnlockDialogueAnimation");
			StartCoroutine (CloseLater (6f));
		}

		private void Update()
		{
			// GetKey is true on every frame the key is held, so Close can be called many times.
			// The closing flag below absorbs the repeats.
			if (Input.GetKey (KeyCode.Space) || Input.GetKey (KeyCode.Escape)) {
				Close ();
			}
		}

		public override void Close()
		{
			// Close is reached from the key poll and from the 6-second timer. The flag makes sure
			// the close animation and the destroy coroutine start only once.
			if (!closing) {
				closing = true;
				GetComponent<Animation> ().CrossFade ("StarUnlockDialogueAnimationClose");
				// The one-second delay leaves time for the close cross-fade to play before the
				// object is removed.
				StartCoroutine (DestroyGO (1f));
			}
		}

		private IEnumerator DestroyGO(float time)
		{
			yield return new WaitForSeconds (time);
			Destroy (gameObject);
		}

		private IEnumerator CloseLater(float time)
		{
			yield return new WaitForSeconds (time);
			Close ();
		}
	}
}
