/*
 * Moves a frog in timed hops, both on land and in water, and picks its animations. Movement counts
 * _swimDelay down, eases the body's rotation, and tests for ground. When the delay runs out while
 * swimming, it fires a new hop. UpdateAnimation reads the same _grounded and _swimDelay values to
 * choose a walk or idle clip. Water entry and exit events switch the rigidbody drag.
 */
using System;
using Assets.Code;
using UnityEngine;
using UnityEngine.Networking;
using Random = UnityEngine.Random;

public class Frog : LivingEntity
{
	private bool _grounded;
	private float _swimDelay;

	public Transform Jaw;

	protected override void Start()
	{
		base.Start();

		// Putting OpenMouth on layer 1 and mixing only the Jaw lets the mouth play over the body
		// clips.
		Animation["OpenMouth"].layer = 1;
		Animation["OpenMouth"].AddMixingTransform(Jaw);

		Animation["Walk-Swim"].speed = 3.5f;
		Animation["Walk-Stand"].speed = 3.5f;

		OnEnterWater += () =>
		{

			rigidbody.drag = 1f;
			rigidbody.angularDrag = 3f;
		};

		OnExitWater += () =>
		{

			rigidbody.drag = 0.1f;
			rigidbody.angularDrag = 0.1f;
		};
	}

	protected override void Update()
	{
		base.Update();

		if (MediumDetail)
		{
			UpdateAnimation();
		}
	}

	private void UpdateAnimation()
	{
		var state = _grounded ? "Stand" : "Swim";

		if (_swimDelay > 0f)
		{
			Animation.CrossFade("Walk-" + state, 0.05f);
		}
		else
		{
			Animation.CrossFade("Idle-" + state, 0.05f);
		}

		if (_grounded && _swimDelay < 0f && Random.Range(0f, 100f) > 99.5f && MediumDetail)
		{
		}
	}

	protected virtual void AttackAnimation()
	{
		// While EatDelay is positive the mouth clip plays normally. Otherwise it is frozen at
		// OpenMouthAnim × 0.833 and shown only while an active Action or BittenInto exists.
		if (EatDelay > 0)
		{
			Animation.Blend("OpenMouth");

			Animation["OpenMouth"].speed = 1;
		}
		else
		{
			var any = (Action != null && Action.gameObject.activeSelf) || BittenInto != null;
			Animation.Blend("OpenMouth", any ? 1 : 0);

			Animation["OpenMouth"].speed = 0;
			Animation["OpenMouth"].time = OpenMouthAnim * 0.833f;
		}
	}

	protected override void ApplyGravity()
	{
		base.ApplyGravity();
	}

	protected override void OnCollisionEnter(Collision collision)
	{
		base.OnCollisionEnter(collision);
		if (collision.relativeVelocity.magnitude > 1 && MediumDetail && IsAboveWaterLevel)
		{
		}
	}

	protected override void Movement()
	{
		_swimDelay -= Time.fixedDeltaTime;

		if (Dead || rigidbody == null)
		{
			return;
		}

		if (!Stunned && !RigidControll)
		{
			var angle = TargetRotation.eulerAngles;
			const float minMax = 30;

			// Eases TargetRotation toward a copy with x and z clamped to ±30. It eases more slowly
			// (0.01) when the frog is controlled externally.
			TargetRotation = Quaternion.Lerp(TargetRotation,
				Quaternion.Euler(new Vector3(Mathf.Clamp(angle.x, -minMax, minMax), angle.y,
					Mathf.Clamp(angle.z, -minMax, minMax))), IsContolledExternaly ? 0.01f : 0.02f);

			// The divider weakens turning right after a hop. For example, _swimDelay 0.5 gives 5,
			// and 0.5 when grounded. Once the delay is spent it is 1, or 0.1 on ground, giving
			// torque 20 or 200.
			var divider = Mathf.Clamp(_swimDelay * 10, 1, 99999);

			if (_grounded)
			{
				divider /= 10;
			}

			if (Mathf.Abs(Vector3.Dot(transform.forward, TargetRotation * Vector3.forward)) > 0.05f)
			{
				rigidbody.AddTorque(Vector3.Cross(transform.forward, TargetRotation * Vector3.forward) * 20 / divider, ForceMode.Acceleration);
			}

			if (Mathf.Abs(Vector3.Dot(transform.up, TargetRotation * Vector3.up)) > 0.05f)
			{
				rigidbody.AddTorque(Vector3.Cross(transform.up, TargetRotation * Vector3.up) * 20 / divider, ForceMode.Acceleration);
			}
		}

		// Casts down half the frog's scale against layer 8, counting only when the frog is above
		// water.
		_grounded = IsAboveWaterLevel && Physics.Raycast(Position, transform.up * -1, Scale * 0.5f, 1 << 8);

		if (IsSwimming && _swimDelay < 0)
		{
			if (!IsAboveWaterLevel || _grounded)
			{
				// Starts a new hop cycle: 1.15 s on land, 1.2 s in water. Restarting Walk-Swim
				// lines the stroke up with the push.
				_swimDelay = IsAboveWaterLevel ? 1.15f : 1.2f;

				Animation["Walk-Swim"].time = 0;

				UpdateAnimation();

				rigidbody.AddForce((rigidbody.rotation * Vector3.forward + (_grounded ? Vector3.up : Vector3.zero)) * 100,
					ForceMode.Acceleration);

				// Clearing _grounded here keeps the next steps from treating the frog as on the
				// ground during the hop.
				_grounded = false;
			}
		}

		var v3 = rigidbody.velocity;

		var dot = Vector3.Dot(Forward, v3.normalized);

		// A dot below 0.8 (about 37° off facing) cuts velocity by 20% per step, damping sideways
		// sliding.
		if (dot < 0.8f)
		{
			rigidbody.velocity *= 0.8f;
		}
	}

	void UNetVersion()
	{
	}

	public override bool OnSerialize(NetworkWriter writer, bool forceAll)
	{
		bool dirty = default(bool);

		var baseWriter = base.OnSerialize(writer, forceAll);

		return dirty || baseWriter;
	}

	public override void OnDeserialize(NetworkReader reader, bool initialState)
	{
		base.OnDeserialize(reader, initialState);
	}
}
