/*
 * Predator with a narrow diet and procedural swim visuals. It eats only other types between half
 * and 0.7 of its own scale, and it spooks at any predator larger than 0.7. Its swim clips are
 * layered over the idle clip and limited to the side fins. Each animation update blends left,
 * right and forward clips by turn direction, drives blend shapes for turning and breathing, and
 * springs turnDelta toward a target.
 */
using Assets.Code.Things;
using DigitalSalmon;
using UnityEngine;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class Bass : Predator
    {
        [SerializeField]
        private SkinnedMeshRenderer _renderer;
        [SerializeField]
        private Transform[] _sideFins;
        private float breathingDelta;

        /// <summary>
        /// Computed once and shared by all instances.
        /// </summary>
        public static HarmonicMotion.DampenedSpringMotionParams Params = HarmonicMotion.CalcDampedSpringMotionParams(
            0.7f,
            30f
        );

        public override bool CanEatThisTing(ActiveThing thing)
        {
            // With Scale 2, prey scale must lie strictly between 1 and 1.4.
            return thing != null && thing.GetType() != GetType() && thing.Scale < Scale * 0.7f && thing.Scale > Scale * 0.5f;
        }

        public override bool ShouldGetScared(LivingEntity other)
        {
            bool flag = base.ShouldGetScared(other);
            return flag || other is Predator && other.Scale > 0.7f;
        }

        protected override void Start()
        {

            base.Start();

            // Putting the swim clips on layer 2 and adding mixing transforms makes them animate
            // only the side fins over the idle pose.
            Animation["SwimForward"].layer = 2;
            Animation["SwimRight"].layer = 2;
            Animation["SwimLeft"].layer = 2;

            for (var i = 0; i < _sideFins.Length; i++)
            {
                Animation["SwimForward"].AddMixingTransform(_sideFins[i]);
                Animation["SwimRight"].AddMixingTransform(_sideFins[i]);
                Animation["SwimLeft"].AddMixingTransform(_sideFins[i]);
            }
        }

        protected override void UpdateSwimAnim()
        {
            Animation.Blend("Idle", 1);

            var direction = TargetRotation * Vector3.forward;
            // dot is +1 when the target heading points fully right. At dot 0.5 the weights are
            // right 1, left -1 and forward 1.
            float dot = Vector3.Dot(direction, transform.right);
            Animation.Blend("SwimRight", dot * 2);
            Animation.Blend("SwimLeft", -dot * 2);
            Animation.Blend("SwimForward", 2 - Mathf.Abs(dot) * 2);

            // turnDelta 1 gives weight 0, and turnDelta 0 gives 100.
            _renderer.SetBlendShapeWeight(0, 100 - turnDelta * 100);
            _renderer.SetBlendShapeWeight(1, Mathf.PingPong(Time.time + breathingDelta, 1) * 100);

            // The breathing phase runs faster when tired: at Energy 0 it gains 5 per second on top
            // of real time.
            breathingDelta += (1 - Energy) * Time.deltaTime * 5;

            // Above Magnitude 2 the spring target is |dot × 15| clamped to 1, so any dot of 1/15
            // or more reaches 1. Below that the target is 1.
            HarmonicMotion.Calculate(
                ref turnDelta,
                ref turnVelocity,
                Magnitude > 2 ? Mathf.Clamp01(Mathf.Abs(dot * 15)) : 1,
                Params
            );
        }

        private float turnDelta;
        private float turnVelocity;
    }
}
