/*
 * Opens and closes an ichthyosaur's jaw blend shape with a damped spring driven by its current
 * action. While it is deep, it also steers its random roaming back toward Home.
 */
using DigitalSalmon;
using UnityEngine;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class Ichthyosaurus : Predator
    {
        /// <summary>
        /// Computed once and shared by every instance.
        /// </summary>
        public static HarmonicMotion.DampenedSpringMotionParams Params =
            HarmonicMotion.CalcDampedSpringMotionParams(0.25f, 7f);

        private SkinnedMeshRenderer smr;

        private bool hasBlendShapes;

        private float blsWeight;

        private float blsWeightVelocity;

        protected override void Start()
        {
            base.Start();
            smr = GetComponentInChildren<SkinnedMeshRenderer>();
            if (smr != null)
            {
                // Requires more than one blend shape, although only shape 0 is driven.
                hasBlendShapes = smr.sharedMesh.blendShapeCount > 1;
            }
        }

        protected override void LateUpdate()
        {
            if (HighDetail && hasBlendShapes && smr != null)
            {
                // The target is 1 while Action exists and is active or something is bitten into,
                // and 0 otherwise. The spring eases blsWeight toward it.
                HarmonicMotion.Calculate(ref blsWeight, ref blsWeightVelocity,
                    Action == null || (!Action.gameObject.activeSelf && BittenInto == null)
                        ? 0f
                        : 1f, Params);
                // Inverted: target 1 settles at weight 0, and target 0 settles at 100.
                smr.SetBlendShapeWeight(0, 100f - blsWeight * 100f);
            }

            base.LateUpdate();
        }

        protected override void RandomMovement(float ACTION = 1)
        {
            base.RandomMovement(ACTION);
            if (Chance(30f))
            {
                var angle = TargetRotation.eulerAngles;
                // Only below y = -10. The random pitch offset runs from -25 to 2 degrees.
                if (Position.y < -10f)
                    TargetRotation = Quaternion.Lerp(TargetRotation,
                        Quaternion.Lerp(
                            Quaternion.Euler(new Vector3(angle.x + UnityEngine.Random.Range(-25f, 2f),
                                angle.y + UnityEngine.Random.Range(-30f, 30f), angle.z)),
                            Quaternion.LookRotation(Home - Position + Vector3.forward), 0.3f - RoamStrenght), 0.5f);
            }
        }
    }
}
