/*
 * Shrinks to zero scale while Button.MiddlePanelOpened is true, and grows back to full size
 * otherwise. It moves 3 units per unscaled second, so it still animates when the game is paused.
 */
using Assets.Code.UI;
using UnityEngine;

public class EarlyAccessPopup : MonoBehaviour
{
	private void Update()
	{
		if (Button.MiddlePanelOpened) {
			transform.localScale = Vector3.MoveTowards (transform.localScale, Vector3.zero, Time.unscaledDeltaTime * 3);
		} else {
			transform.localScale = Vector3.MoveTowards (transform.localScale, Vector3.one, Time.unscaledDeltaTime * 3);
		}
	}
}
