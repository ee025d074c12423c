/*
 * A predator whose swim animation and body blend shape follow how sharply it is turning. It only
 * eats prey it can swallow whole, chases sardines with its own steering and always flees from
 * sharks. Start puts the three swim clips on animation layer 2, mixed only over the side fins, so
 * UpdateSwimAnim's cross-fades move the fins above the blended Idle clip. turnDelta and
 * turnVelocity carry a spring-smoothed turn amount from one animation update to the next.
 */
using System;
using UnityEngine;
using Assets.Code.GameLogic.Things.Foods;
using static DigitalSalmon.HarmonicMotion;
using UnityEngine.Networking;
using Random = UnityEngine.Random;
namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class Tuna : Predator
    {



        [SerializeField] private SkinnedMeshRenderer _renderer;
        [SerializeField] private Transform[] _sideFins;

        /// <summary>
        /// Spring settings for turnDelta; being static, every tuna shares them.
        /// </summary>
        public static DampenedSpringMotionParams Params = CalcDampedSpringMotionParams(0.5f, 4);

        protected override void Start()
        {
            base.Start();
            Animation["SwimForward"].layer = 2;
            Animation["SwimRight"].layer = 2;
            Animation["SwimLeft"].layer = 2;
            // With the mixing transforms added, the swim clips animate only the fin transforms
            // (and by Unity's default their children), leaving the body to Idle.
            for (var i = 0; i < _sideFins.Length; i++)
            {
                Animation["SwimForward"].AddMixingTransform(_sideFins[i]);
                Animation["SwimRight"].AddMixingTransform(_sideFins[i]);
                Animation["SwimLeft"].AddMixingTransform(_sideFins[i]);
            }
        }

        private float turnDelta, turnVelocity;

		protected override void UpdateSwimAnim()
		{
            Animation.Blend("Idle", 1.0f);
            var tr = TargetRotation*Vector3.forward;
            // The dot of the target heading with the fish's right axis is positive when the target
            // is to the right; a dead zone of 0.02 either side keeps the forward clip.
            var dot = Vector3.Dot(tr, transform.right);
            if (dot > 0.02)
            {
                Animation.CrossFade("SwimRight");
            }
            else if (dot < -0.02)
            {
                Animation.CrossFade("SwimLeft");
            }
            else
            {
                Animation.CrossFade("SwimForward");
            }
            // Weight is 100 at turnDelta 0 and 30 at turnDelta 1.
            _renderer.SetBlendShapeWeight(0, 100-turnDelta*70);
            // When Magnitude exceeds 2, the target is |dot|*15 clamped to 0..1, so dot 0.04 gives
            // 0.6. At lower magnitudes the target is 1, giving weight 30.
            Calculate(ref turnDelta, ref turnVelocity, Magnitude > 2 ? Mathf.Clamp01(Mathf.Abs(dot*15)) : 1.0f, Params);
		}

        public override bool CanEatThisTing(ActiveThing thing)
		{
			return base.CanEatThisTing(thing)
                   && CanBeSwallowedWhole(thing);
		}

		protected override void DecisionEatingBehaviour(float currentAngle, float attackangle, float distance, Vector3 differenceVector)
        {
            
            if (TargetToEat is Sardine)
            {
                var bird = TargetToEat as Sardine;
                GoVector = Vector3.forward;
                // A near-zero distance is skipped before building a look rotation toward the prey.
                if (Math.Abs(distance) < .001f)
                    return;

                // Aims below the sardine by distance/4, capped at 3 units, so at distance 8 it
                // aims 2 units under it.
                TargetRotation = Quaternion.RotateTowards(TargetRotation,
                Quaternion.LookRotation(bird.transform.position - transform.position +Vector3.down*Mathf.Clamp(distance/4,0,3),Vector3.up),RoatationSpeed());
                // When Chance(30) is true, it swims only while the current angle is below the
                // attack angle and stops while it is above.
                if (Chance(30))
                {
                    if (currentAngle > attackangle)
                        IsSwimming = false;
                    if (currentAngle < attackangle)
                        IsSwimming = true;
                }
            }
            else
            {
                base.DecisionEatingBehaviour(currentAngle,attackangle,distance,differenceVector);
            }
            

        }

        public override bool ShouldGetScared(LivingEntity other)
        {
            // Sharks scare a tuna regardless of the base rules.
            if (other is Shark)
                return true;
            return base.ShouldGetScared(other);
        }

        private void UNetVersion()
    {
    }
    override public bool OnSerialize (NetworkWriter writer, bool forceAll)
    {
        bool flag = default(bool);
        bool result = base.OnSerialize(writer, forceAll);

        return flag |result;
    }

    override public void OnDeserialize (NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);

    }
}
}
