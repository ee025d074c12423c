/*
 * Tigerbarb schooling on top of Fish. Confront fills up to two friend slots with tigerbarbs or
 * carps it meets, plus one carp-only slot, and Miss clears them. RandomMovement periodically
 * steers toward those friends through FollowBoidLike, or samples the visible objects for a carp
 * when it has none. UpdateSwimAnim picks turn clips and drives turn and breathing blend shapes.
 */
using UnityEngine;
using UnityEngine.Networking;
using Assets.Code.GameLogic.Things.Foods;
using Assets.Code.GameLogic.Things.Crabs;
using Assets.Code.GameLogic.Things.SpecialFishes;
using DigitalSalmon;
using Assets.Code.Things;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
	public class Tigerbarb : Fish
	{
		public static HarmonicMotion.DampenedSpringMotionParams Params = DigitalSalmon.HarmonicMotion.CalcDampedSpringMotionParams(0.7f, 10.000f);

		[SerializeField]
		private SkinnedMeshRenderer _renderer;

		[SerializeField]
		private Transform[] _sideFins;

		private float breathingDelta;
		private float turnDelta;
		private float turnVelocity;

		/// <summary>
		/// The two friend slots clear as soon as that fish is missed; the carp slot only half the
		/// time, so carp bonds last longer.
		/// </summary>
		public override void Miss(ActiveThing other)
		{
			if(other == this._friend) this._friend = null;
			if(other == this._friend2) this._friend2 = null;
			if(other == this._carpFriend && Random.value > 0.5f) this._carpFriend = null;
		}

		public override void Confront(ActiveThing other)
		{
			// Each empty slot gets its own 50% roll, so one meeting can put the same fish in both
			// friend slots.
			base.Confront(other);
			if(this._friend == null)
			{
				if(other is Tigerbarb || other is Carp)
				{
					if(Random.value > 0.5f)
					{
						this._friend = other as Fish;
					}
				}
			}
			if(this._friend2 == null)
			{
				if(other is Tigerbarb || other is Carp)
				{
					if(Random.value > 0.5f)
					{
						this._friend2 = other as Fish;
					}
				}
			}
			if(this._carpFriend == null && other is Carp && Random.value > 0.5f)
			{
				this._carpFriend = other as Fish;
			}
		}

		private Fish _friend;
		private Fish _friend2;
		private Fish _carpFriend;
		private float groupIntensity;

		/// <summary>
		/// Small offset shared by all tigerbarbs and added to every LookRotation input below;
		/// RandomMovement replaces it with a random vector up to 0.1 long.
		/// </summary>
		private static Vector3 co = new Vector3(0.001f, 0, 0);

		private void FollowBoidLike(LivingEntity e, float strenght)
		{
			if(e != null)
			{
				// A projection of the offset onto Forward, not an angle: below 0.25 the friend is
				// behind or barely ahead, and the fish stops swimming.
				var angle = Vector3.Dot(this.Forward, e.Position - Position);
				var dist = Vector3.Distance(Position, e.Position);
				// Distance bands in Scale units: beyond 3.5 with Energy above 0.9 it closes in
				// sprinting, beyond 0.4 it closes in cruising, under 0.2 it turns away, and
				// between 0.2 and 0.4 it only aligns. With Scale 1, dist 5 and Energy 0.8, the
				// cruising band applies.
				if(dist > 3.5f * Scale && Energy > 0.9f)
                {
					this.TargetRotation = Quaternion.Lerp(this.TargetRotation, Quaternion.LookRotation(e.Position - Position + co), 0.5f * strenght);
					this.IsSprinting = true;
				}
				else if(dist > 0.4f * Scale)
				{
					this.TargetRotation = Quaternion.Lerp(this.TargetRotation, Quaternion.LookRotation(e.Position - Position + co), 0.5f * strenght);
					this.IsSprinting = false;
				}
				else if(dist < 0.2f * Scale)
				{
					this.TargetRotation = Quaternion.Lerp(this.TargetRotation, Quaternion.LookRotation(Position - e.Position + co), 0.5f * strenght);
				}
					
				// Always blends toward the friend's heading as well; strength 0.4 means a 0.2 lerp
				// per call.
				this.TargetRotation = Quaternion.Lerp(this.TargetRotation, Quaternion.LookRotation(e.Forward * 0.5f + co), 0.5f * strenght);
				
				if(angle < 0.25) this.IsSwimming = false;
				else this.IsSwimming = true;
			}
		}

		private float _lastTimeSearchedForCarp;

		protected void SeekCarpLongDistance()
		{
			// Runs at most once every 5 seconds, and only with a Branch.
			if(Branch && Time.time - _lastTimeSearchedForCarp > 5)
			{
				_lastTimeSearchedForCarp = Time.time;

				var nearDist = 99999f;

				var visibleThings = Branch.ObjectsVisible; 

				// Samples three random visible objects instead of scanning them all; the last carp
				// drawn becomes the carp friend.
				for(int i = 0; i < 3; i++)
				{
					var thing = visibleThings[Random.Range(0,visibleThings.Count)];

					if(thing == this)
					{
						continue;
					}
					
					if(thing is Carp)
					{
						_carpFriend = thing as Carp;
					}
				}
			}
		}
		
		protected override void RandomMovement(float ACTION = 1)
		{
			base.RandomMovement(ACTION);
			// Following is skipped in the None, Killing and Mating states.
			if(this.state != LivingEntity.State.None && this.state != LivingEntity.State.Killing && this.state != LivingEntity.State.Mating)
			{
				// groupIntensity in 0–2 gives each fish a follow chance of 0 to 40 per friend
				// slot.
				if(this.Chance(20 * groupIntensity))
				{
					if(_friend)
						FollowBoidLike(_friend, 0.4f);
				}
				if(this.Chance(20 * groupIntensity))
				{
					if(_friend2)
						FollowBoidLike(_friend2, 0.4f);
				}

				if(_carpFriend != null)
				{
					if(this.Chance(5))
					{
						FollowBoidLike(_carpFriend, 0.9f);
					}
				}
				else
				{
					SeekCarpLongDistance();
				}

			}

			if(this.Chance(0.1f))
			{
				co = Random.insideUnitSphere / 10;
			}
		}

		protected override void Start()
		{
			// Random per-fish sociability in 0–2 that scales the follow chances.
			groupIntensity = Random.value * 2;
			base.Start();
			
			this.Animation["SwimForward"].layer = 2;
			this.Animation["SwimRight"]  .layer = 2;
			this.Animation["SwimLeft"]   .layer = 2;

			for(int i = 0; i < _sideFins.Length; i++)
			{
				this.Animation["SwimForward"].AddMixingTransform(_sideFins[i]);
				this.Animation["SwimRight"]  .AddMixingTransform(_sideFins[i]);
				this.Animation["SwimLeft"]   .AddMixingTransform(_sideFins[i]);
			}
			
		}

		protected override void UpdateSwimAnim()
		{
			Animation.Blend("Idle"      , 1.00f);

			Vector3 dir = this.TargetRotation * Vector3.forward;
			var dot = Vector3.Dot(dir, this.transform.right);
			if (dot > 0.05)
				Animation.CrossFade("SwimRight");
			else if (dot < -0.05)
				Animation.CrossFade("SwimLeft");
			else
				Animation.CrossFade("SwimForward");

			_renderer.SetBlendShapeWeight(0, 100 - this.turnDelta * 100);
			_renderer.SetBlendShapeWeight(1, (Mathf.PingPong(Time.time + breathingDelta, 1)*100));
			breathingDelta+= (1-Energy) * Time.deltaTime * 5;
			HarmonicMotion.Calculate(ref this.turnDelta, ref this.turnVelocity, (Magnitude > 2)? Mathf.Clamp01(Mathf.Abs(dot * 15)):1,Params);
		}

		// ======================================================================== //

		private void UNetVersion()
		{
		}

		public override bool OnSerialize(UnityEngine.Networking.NetworkWriter writer, bool forceAll)
		{
			bool wroteSyncVar = false;
			bool baseWritten = base.OnSerialize(writer, forceAll);
			return wroteSyncVar || baseWritten;
		}

		public override void OnDeserialize(UnityEngine.Networking.NetworkReader reader, bool initialState)
		{
			base.OnDeserialize(reader, initialState);
		}
	}
}
