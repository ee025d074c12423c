/*
 * Floating food that slowly grows: FixedUpdate raises Scale, and an OnScale handler resizes the
 * particle budget or removes the floater when it becomes too small.
 */
using Assets.Code.Things;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Code
{
    public class PassiveFloater : Food
    {
        public ParticleSystem mainSystem;
        public float value = 1;

        public override float GetExpValue()
        {
            // Scale 0.5 yields value, and Scale 3 yields 1.5 times value.
            return Mathf.Clamp(Scale, 1, 1.5f) * value;
        }
        protected override void Start()
        {
            base.Start();
            Position = transform.position;
            OnScale += (float f) =>
            {
                // Below 0.11 the floater is removed. Otherwise the particle cap follows Scale, so
                // Scale 1 allows 90 particles.
                if (f < 0.11f)
                {
                    Remove();
                }
                mainSystem.maxParticles = (int)(100f * (Scale - 0.1f));
            };
        }

        /// <summary>
        /// These empty overrides make no base calls, so the inherited per-frame work is skipped.
        /// </summary>
        protected override void LateUpdate()
        {

        }
        protected override void Update()
        {
        }

        protected override void FixedUpdate()
        {

            if (Scale < 2f && Random.Range(0f, 100f) > 99.4f)
            {
                Scale += 0.05f;
            }
        }
    }
}
