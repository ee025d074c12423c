/*
 * Drives a meat-type insect that hovers around the point where it started. Amount counts live
 * instances through Awake and OnDestroy. Each physics step it returns early when networked without
 * authority or while being bitten. It then switches between Idle and Fly, blending the matching
 * animation and applying forces.
 */
using Assets.Code.Things.Foods;
using UnityEngine;
using UnityEngine.Networking;
using Random = UnityEngine.Random;

namespace Assets.Code.GameLogic.Things.Insects
{
	public class Insect : Meat
	{
		/// <summary>
		/// Shared count of live insects, raised in Awake and lowered in OnDestroy.
		/// </summary>
		public static int Amount = 0;

		public enum Act
		{
			Fly, Idle
		}

		public Act act;
		private Animation _animation;

		public Vector3 spawn;

		protected override void Awake()
		{
			base.Awake();

			Amount++;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			Amount--;
		}

		protected override void Start()
		{
			base.Start();

			// Records the start position as the point the insect keeps circling while flying.
			spawn = transform.position;
			_animation = GetComponent<Animation>();
		}

		protected override void FixedUpdate()
		{
			base.FixedUpdate();

			if (CustomNetworkManager.IsClient || CustomNetworkManager.IsServer)
			{
				if (!hasAuthority)
				{
					return;
				}
			}

			if (Bitten.Count > 0)
			{
				return;
			}

			IsAboveWaterLevel = transform.position.y > ActiveThing.WaterLevel + 0.1f;

			if (!IsAboveWaterLevel)
			{
				// Below the water line the insect is held still.
				rigidbody.velocity = Vector3.zero;
			}

			switch (act)
			{
				case Act.Idle:
					_animation.Blend("Fly", 0);
					_animation.Blend("Idle", 1);

					if (IsAboveWaterLevel && rigidbody != null)
					{
						rigidbody.AddForce(Vector3.down / 8, ForceMode.VelocityChange);
					}

					// Random.Range with ints excludes 100, so only 99 passes: a 1% chance per step
					// to start flying.
					if (Random.Range(0, 100) > 98)
					{
						act = Act.Fly;
					}

					break;
				case Act.Fly:
					_animation.Blend("Idle", 0);
					_animation.Blend("Fly", 1);

					// Aims toward the spawn point plus a sideways push of 0.3, so the insect
					// drifts around the spawn point instead of flying straight in.
					var dir = (spawn - transform.position).normalized + transform.right * 0.3f;

					rigidbody.AddForce(dir * Time.fixedDeltaTime * 2f, ForceMode.VelocityChange);

					// Values 91–99 pass, so there is a 9% chance per step of a random yaw kick.
					if (Random.Range(0, 100) > 90)
					{
						rigidbody.AddTorque(Vector3.up * Random.Range(-1f, 1f), ForceMode.VelocityChange);
					}

					if (Random.Range(0, 100) > 98)
					{
						act = Act.Idle;
					}

					break;
			}
		}

		/// <summary>
		/// Replaces the base gravity step with an empty body, so only the forces above act.
		/// </summary>
		protected override void ApplyGravity()
		{
		}

		void UNetVersion()
		{
		}

		public override bool OnSerialize(NetworkWriter writer, bool forceAll)
		{
			var dirty = default(bool);

			var baseWriter = base.OnSerialize(writer, forceAll);

			return dirty || baseWriter;
		}

		public override void OnDeserialize(NetworkReader reader, bool initialState)
		{
			base.OnDeserialize(reader, initialState);
		}	
	}
}
