/*
 * Counts pirate coins dropped into a chest trigger. An enabled coin is disabled so it cannot count
 * twice, then a drop sound plays and the player's crab raises CoinsDeposited.
 */
using Assets.Code;
using Assets.Code.GameLogic.Audio;
using Assets.Code.GameLogic.Things.Crabs;
using Assets.Code.Generic;
using UnityEngine;

public class PirateChest : MonoBehaviour {
	void OnTriggerEnter(Collider other) {
		if (other.attachedRigidbody.GetComponent<PirateCoin>() != null && other.attachedRigidbody.GetComponent<PirateCoin>().enabled) {
			other.attachedRigidbody.GetComponent<PirateCoin>().enabled = false;
			if (PlayerController.Instance != null && PlayerController.Instance.CurrentLivingEntity != null) {
				// Integer Range(1, 3) picks suffix 1 or 2.
				Monosingleton<Audiomanager>.Instance.PlaySoundEffectMixer("crab_coin_drop_0" + Random.Range(1, 3), transform.position, 1f, false, "crab_coin_drop", 0);
				(PlayerController.Instance.CurrentLivingEntity as PirateCrab).CoinsDeposited++;
			}
		}
	}
}
