/*
 * Drives the bluegill's swim animation and mesh blend shapes from its turning and energy. Start
 * puts the three swim clips on layer 2 and limits them to the side fin transforms. UpdateSwimAnim
 * can then cross-fade between them by how far the target heading points right or left, with Idle
 * blended in underneath. A damped spring value sets the turn shape weight, and an accumulating
 * offset sets the breathing weight.
 */
using UnityEngine;
using DigitalSalmon;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class Bluegills : Assets.Code.Things.Fish
    {
        [SerializeField]
        SkinnedMeshRenderer _renderer;
        [SerializeField]
        Transform[] _sideFins;

        float breathingDelta;
        float turnDelta, turnVelocity;
        /// <summary>
        /// Spring settings shared by every instance; UpdateSwimAnim uses them to move turnDelta
        /// toward its target.
        /// </summary>
        public static HarmonicMotion.DampenedSpringMotionParams Params = HarmonicMotion.CalcDampedSpringMotionParams(0.7f, 30);


        protected override void Start()
        {
            base.Start();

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

        protected override void UpdateSwimAnim()
        {
            Animation.Blend("Idle", 1f);
            var forward = TargetRotation * Vector3.forward;
            // Positive when the target heading lies to the fish's right; the ±0.05 dead band keeps
            // small deviations on SwimForward.
            float dot = Vector3.Dot(forward, transform.right);
            if (dot > 0.05)
            {
                Animation.CrossFade("SwimRight");
            }
            else if (dot < -0.05)
            {
                Animation.CrossFade("SwimLeft");
            }
            else
            {
                Animation.CrossFade("SwimForward");
            }

            _renderer.SetBlendShapeWeight(0, 100 - turnDelta * 100);
            _renderer.SetBlendShapeWeight(1, Mathf.PingPong(Time.time + breathingDelta, 1) * 100);
            // Lower energy advances the breathing offset faster, so a tired fish breathes faster;
            // at Energy 1 the offset stops growing.
            breathingDelta += (1 - Energy) * Time.deltaTime * 5;

            // When moving faster than 2, the target is |dot|*15 clamped to 0..1, so dot 0.03 gives
            // 0.45; otherwise the target is 1, which drives shape 0 toward weight 0.
            HarmonicMotion.Calculate(
                ref turnDelta, ref turnVelocity, Magnitude > 2 ? Mathf.Clamp01(Mathf.Abs(dot * 15)) : 1f, Params);
        }
    }
}
