/*
 * Swordfish predator: it chases sardines from below and otherwise uses the base predator rules.
 * Start confines the three swim clips to the side fins. UpdateSwimAnim picks a left, right or
 * forward clip from where TargetRotation points. It then sets two blend shapes, one from a
 * spring-smoothed turn value and one from a breathing cycle that quickens as Energy drops.
 */
using UnityEngine;
using DigitalSalmon;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
	public class Swordfish : Predator
	{
		public static HarmonicMotion.DampenedSpringMotionParams Params = DigitalSalmon.HarmonicMotion.CalcDampedSpringMotionParams(0.5f, 4.000f);

		[SerializeField]
		private SkinnedMeshRenderer _renderer;

		[SerializeField]
		private Transform[] _sideFins;

		private float breathingDelta;
		private float turnDelta;
		private float turnVelocity;

		protected override void Start()
		{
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

			// Positive when TargetRotation points to the fish's right; the ±0.05 band keeps small
			// wobbles on SwimForward.
			Vector3 dir = this.TargetRotation * Vector3.forward;
			var dot = Vector3.Dot(dir, this.transform.right);
			if (dot > 0.05)
				Animation.CrossFade("SwimRight");
			else if (dot < -0.05)
				Animation.CrossFade("SwimLeft");
			else
				Animation.CrossFade("SwimForward");

			// Weight is 100 at turnDelta 0 and 30 at turnDelta 1.
			_renderer.SetBlendShapeWeight(0, 100 - this.turnDelta * 70);
			_renderer.SetBlendShapeWeight(1, (Mathf.PingPong(Time.time + breathingDelta, 1)*100));
			// At Energy 0.2 the offset gains 4 per second, so the breathing phase runs 5 times
			// faster than Time.time alone.
			breathingDelta+= (1-Energy) * Time.deltaTime * 5;
			// Target is 1 at Magnitude 2 or less; otherwise |dot|×15 clamped to 0–1, so dot 0.03
			// gives 0.45.
			HarmonicMotion.Calculate(ref this.turnDelta, ref this.turnVelocity, (Magnitude > 2)? Mathf.Clamp01(Mathf.Abs(dot * 15)):1,Params);
		}

		protected override void FindFoodDM()
		{
			
		}

		public override bool CanEatThisTing(ActiveThing thing)
		{
			if(thing is Assets.Code.GameLogic.Things.Foods.Sardine) return true;
			
			// At Level 14 or below only sardines are eaten; above it the base rules apply, minus
			// crabs and Bumph.
			if(Level > 14)
			{
				if(thing is Assets.Code.GameLogic.Things.Crabs.Crab     )  return false;
				if(thing is Assets.Code.GameLogic.Things.Foods.Bumph    )  return false;
				
				return base.CanEatThisTing(thing);
			}
			
			return false;
		}

		protected override void EatTarget()
		{
			base.EatTarget();
		}

		protected override void DecisionEatingBehaviour(float currentAngle, float attackangle, float distance, Vector3 differenceVector)
		{
			if(this.TargetToEat is Assets.Code.GameLogic.Things.Foods.Sardine)
			{
				var sardine = this.TargetToEat as Assets.Code.GameLogic.Things.Foods.Sardine;
							
				this.GoVector = Vector3.forward;

				if(System.Math.Abs(distance) < 0.001f) return;

				// Aims distance/4 below the sardine, capped at 3, so at distance 8 the aim point
				// is 2 units under it.
				this.TargetRotation = Quaternion.RotateTowards(this.TargetRotation, Quaternion.LookRotation(sardine.transform.position - transform.position +  Vector3.down*Mathf.Clamp(distance / 4,0,3), Vector3.up), this.RoatationSpeed());
				// When Chance(30) passes, the fish stops swimming if the angle exceeds attackangle
				// and swims if it is below; an equal angle changes nothing.
				if(this.Chance(30))
				{
					if(currentAngle > attackangle)
					{
						this.IsSwimming = false;
					}
					if(currentAngle < attackangle)
					{
						this.IsSwimming = true;
					}
				}
			}
			else
			{
				base.DecisionEatingBehaviour(currentAngle,attackangle,distance,differenceVector);	
			}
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
