/*
 * Turns on the single-player content at start. Each frame it shrinks to zero while the middle
 * panel is active and grows back to full size otherwise.
 */
using Assets.Code.UI;
using UnityEngine;

namespace Assets.Code.GameLogic.UI.Extensions
{
	public class DefaultContent : MonoBehaviour
	{
		public GameObject SinglePlayer;

		private void Start()
		{
			SinglePlayer.SetActive (true);
		}

		private void Update()
		{
			if (Button.MiddlePanel != null && Button.MiddlePanel.gameObject.activeSelf) {
				// The speed uses unscaled time, so the animation still runs when Time.timeScale is
				// 0. Moving from 1 to 0 takes about a third of a second.
				transform.localScale = Vector3.MoveTowards (transform.localScale, Vector3.zero, Time.unscaledDeltaTime * 3);
			} else {
				transform.localScale = Vector3.MoveTowards (transform.localScale, Vector3.one, Time.unscaledDeltaTime * 3);
			}
		}
	}
}
