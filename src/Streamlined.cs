/*
 * A meter fills while the entity's velocity points where it aims and drains otherwise. When the
 * meter crosses 0.85, speed switches to double or to 0.8 times the speed recorded at Apply. The
 * local player also gets a particle effect whose emission follows the boost.
 */
using Assets.Code.GameLogic.Things.Abilities;
using UnityEngine;

/// <summary>
/// The more the actor moves towards its forward direction, the faster he can go.
/// </summary>
public class Streamlined : Passive {
	public ParticleSystem EffetPrefab;
	private float Boost = 2f;
	private float Nerf = .8f;

	public override void Apply(Assets.Code.LivingEntity e) {
		base.Apply(e);

		float baseSpeed = e.MovemSpeed;

		e.SprintBoost = .5f;

		if (e.IsMyPlayer) {
			GameObject go = Instantiate(EffetPrefab.gameObject) as GameObject;
			go.transform.parent = e.transform;
			// The 180-degree turn about X makes the effect face backward.
			go.transform.localPosition = Vector3.forward;
			go.transform.localEulerAngles = new Vector3(180, 0, 0);
			go.transform.localScale = Vector3.one;
			var em = go.GetComponent<ParticleSystem>().emission;
			e.OnUpdate += (f, entity) => {
				float passiveValue = e.PassiveValue;

				// A dot product below 0.98 means the velocity is about 11.5 degrees or more off
				// the aim. The local player also loses charge below speed 2, and the meter drains
				// ten times faster than it fills.
				if (Vector3.Dot(e.rigidbody.velocity.normalized, e.TargetRotation * Vector3.forward) < .98f || e.Magnitude < 2) {
					e.PassiveValue -= f * 5;
				} else {
					e.PassiveValue += f * .5f;
				}

				// Acts only on the update where the value crosses 0.85, so the stats and the
				// current velocity change once per crossing.
				if (e.PassiveValue > .85f && passiveValue < .85f) {
					e.MovemSpeed = baseSpeed * Boost;
					e.rigidbody.velocity *= Boost;
					if (e.IsMyPlayer) {
						em.enabled = true;
					}
				} else if (e.PassiveValue < .85f && passiveValue > .85f) {
					e.MovemSpeed = baseSpeed * Nerf;
					e.rigidbody.velocity *= Nerf;
					if (e.IsMyPlayer) {
						em.enabled = false;
					}
				}
			};
		} else {
			e.OnUpdate += (f, entity) => {
				// Remote entities skip updates while they have no rigidbody, and their check below
				// has no minimum speed.
				if (e.rigidbody == null) return;
				float passiveValue = e.PassiveValue;

				if (Vector3.Dot(e.rigidbody.velocity.normalized, e.TargetRotation * Vector3.forward) < .98f) {
					e.PassiveValue -= f * 5;
				} else {
					e.PassiveValue += f * .5f;
				}

				if (e.PassiveValue > .85f && passiveValue < .85f) {
					e.MovemSpeed = baseSpeed * Boost;
					e.rigidbody.velocity *= Boost;
				} else if (e.PassiveValue < .85f && passiveValue > .85f) {
					e.MovemSpeed = baseSpeed * Nerf;
					e.rigidbody.velocity *= Nerf;
				}
			};
		}
	}
}
