/*
 * Makes the catfish a predator that eats only prey of other types larger than Scale 1, excluding
 * sardines, and that gets scared by more predators. When its Animation has a SwimForward clip, it
 * animates with side-fin swim blends and blend shapes; otherwise it falls back to the base swim
 * animation. Start checks for the clip once and configures the layers and fin mixing.
 */
using Assets.Code.Things;
using UnityEngine;
using UnityEngine.AI;
using DigitalSalmon;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class Catfish : Predator
    {
        [SerializeField]
        SkinnedMeshRenderer _renderer;
        [SerializeField]
        Transform[] _sideFins;

        float breathingDelta;
        float turnDelta, turnVelocity;
        /// <summary>
        /// Spring settings shared by all catfish, used to move turnDelta.
        /// </summary>
        public static HarmonicMotion.DampenedSpringMotionParams Params = HarmonicMotion.CalcDampedSpringMotionParams(0.7f, 3);

        /// <summary>
        /// Set once in Start; it selects the blend-based animation path in UpdateSwimAnim.
        /// </summary>
        bool HasExtendedAnimations;

        public override bool CanEatThisTing(ActiveThing thing)
        {
            if (thing is Assets.Code.GameLogic.Things.Foods.Sardine)
                return false;

            // Rejects null, same-type and Scale 1 or smaller.
            return thing != null && thing.GetType() != GetType() && thing.Scale > 1f;
        }

        public override bool ShouldGetScared(LivingEntity other)
        {
            bool should = base.ShouldGetScared(other);

            // Besides the base rule, it also fears any predator above Scale 0.7.
            return should || (other is Predator && other.Scale > 0.7f);
        }

        protected override void Start()
        {
            base.Start();

            HasExtendedAnimations = Animation.GetClip("SwimForward") != null;

            if (HasExtendedAnimations) {

                Animation["SwimForward"].layer = 2;
                Animation["SwimRight"].layer = 2;
                Animation["SwimLeft"].layer = 2;

                for (int i = 0; i < _sideFins.Length; i++)
                {
                    Animation["SwimForward"].AddMixingTransform(_sideFins[i]);
                    Animation["SwimRight"].AddMixingTransform(_sideFins[i]);
                    Animation["SwimLeft"].AddMixingTransform(_sideFins[i]);
                }

            }
        }

        protected override void UpdateSwimAnim()
        {
            if (HasExtendedAnimations) {

                Animation.Blend("Idle", 1f);
                var forward = TargetRotation * Vector3.forward;
                float dot = Vector3.Dot(forward, transform.right);
                // The weights split by dot; dot 0.25 gives right 0.5, left -0.5 and forward 1.5.
                Animation.Blend("SwimRight", dot * 2);
                Animation.Blend("SwimLeft", -dot * 2);
                Animation.Blend("SwimForward", 2 - Mathf.Abs(dot) * 2);

                _renderer.SetBlendShapeWeight(0, 100 - turnDelta * 100);
                _renderer.SetBlendShapeWeight(1, Mathf.PingPong(Time.time + breathingDelta, 1) * 100);

                // Lower energy speeds up the breathing phase.
                breathingDelta += (1 - Energy) * Time.deltaTime * 5;

                HarmonicMotion.Calculate(
                    ref turnDelta, ref turnVelocity, Magnitude > 5 ? Mathf.Clamp01(Mathf.Abs(dot * 15)) : 1f, Params);
            }
            else {
                base.UpdateSwimAnim();
            }
        }
    }
}
