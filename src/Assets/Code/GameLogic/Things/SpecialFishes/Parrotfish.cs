/*
 * Defines a fish that extends the swim animation with steering clips mixed onto its side fins, and
 * drives two blend shapes, one for turning and one for breathing. Start checks whether the model
 * has the extended clips. UpdateSwimAnim then uses them, or falls back to the base animation when
 * they are missing. The fish is always scared of sharks and will not eat living things or meat.
 */
using DigitalSalmon;
using DigitalSalmon.Extensions;
using Assets.Code.Things;
using Assets.Code.Things.Foods;
using UnityEngine;
using UnityEngine.Scripting;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class Parrotfish : Fish
    {
        [SerializeField] private SkinnedMeshRenderer _renderer;
        [SerializeField] Transform[] _sideFins;

        /// <summary>
        /// Spring parameters shared by every instance. They feed HarmonicMotion.Calculate to smooth
        /// the turn value.
        /// </summary>
        public static HarmonicMotion.DampenedSpringMotionParams Params = DigitalSalmon.HarmonicMotion.CalcDampedSpringMotionParams(0.7f, 30f);
        float breathingDelta;
        float turnDelta;
        float turnVelocity;

        bool _extendedAnimations;

        protected override void Start() {
            base.Start();
            // GetClip returns a UnityEngine.Object, which converts to false when the model has no
            // "SwimForward" clip. In that case the side-fin mixing and the extended animation are
            // skipped entirely.
            _extendedAnimations = Animation.GetClip("SwimForward");
            if(_extendedAnimations)
                for(int i = 0;i < _sideFins.Length;i++) {
                    // Mixing transforms limit each swim clip to the listed fin bones, so the swim
                    // clips move only those bones.
                    Animation["SwimForward"].AddMixingTransform(_sideFins[i]);
                    Animation["SwimRight"].AddMixingTransform(_sideFins[i]);
                    Animation["SwimLeft"].AddMixingTransform(_sideFins[i]);
                }
        }

        public override bool ShouldGetScared(LivingEntity other)
        {
            if (other is Shark)
                return true;

            return base.ShouldGetScared(other);
        }

        protected override void UpdateSwimAnim()
        {
            if(_extendedAnimations) {
                var forwardDirection = TargetRotation * Vector3.forward;
                // The dot product of the target heading with this fish's right axis is positive
                // when the target direction lies to the right. The ±0.05 dead zone keeps small
                // deviations on SwimForward.
                var forwardCordinator = Vector3.Dot(forwardDirection, transform.right);

                if(Magnitude < 1 && !IsSwimming)
                    Animation.CrossFade("Idle", 1f);
                else if(forwardCordinator > 0.05f)
                    Animation.CrossFade("SwimRight");
                else if(forwardCordinator < -0.05f)
                    Animation.CrossFade("SwimLeft");
                else
                    Animation.CrossFade("SwimForward", 0.1f);

                // With turnDelta at 0 the turn shape weight is 100, and with turnDelta at 1 it is
                // 0.
                _renderer.SetBlendShapeWeight(0, 100f - turnDelta * 100f);
                _renderer.SetBlendShapeWeight(1, Mathf.PingPong(Time.time + breathingDelta, 1f) * 100f);
                // The breathing phase runs faster as energy falls. At Energy 0.2 it gains 4 extra
                // units per second on top of Time.time.
                breathingDelta += (1 - Energy) * Time.deltaTime * 5f;
                // When Magnitude is above 2, the spring target is |forwardCordinator·15| clamped
                // to 0..1, so 0.03 gives 0.45. At lower speed the target is 1.
                HarmonicMotion.Calculate(ref turnDelta, ref turnVelocity, Magnitude > 2 ? Mathf.Clamp01(Mathf.Abs(forwardCordinator * 15f)) : 1f, Params);
            } else
                base.UpdateSwimAnim();
        }

        public override bool CanEatThisTing(ActiveThing thing)
        {
            if (thing is LivingEntity)
                return false;

            if (thing is Meat)
                return false;


            return base.CanEatThisTing(thing);
        }

        #region Unity / Unet Wrapper Funcs

        public override bool OnSerialize(UnityEngine.Networking.NetworkWriter writer, bool forceAll) {
            bool rtnValue = base.OnSerialize(writer, forceAll);

            return rtnValue;
        }

        public override void OnDeserialize(UnityEngine.Networking.NetworkReader reader, bool initialState) {
            base.OnDeserialize(reader, initialState);
        }

        private void UNetVersion() {
        }

        #endregion
    }
}
