/*
 * Active ability that plays a sonar sound and effect on the caster, then after a 2.8 second delay
 * sweeps a sphere forward from it and stuns smaller things in the path. The delayed callback reads
 * the caster's position and facing when it fires, not at activation, so the sweep follows wherever
 * the caster has turned. The sound and effect objects are parented to the caster, so they travel
 * with it during the windup.
 */
using UnityEngine;
using Assets.Code.GameLogic.Audio;
using Assets.Code.Generic;
using Assets.Code.GameLogic.Things.Foods;
using Assets.Code.Things;
using Assets.Code.GameLogic.Things.SpecialFishes;

namespace Assets.Code.GameLogic.Things.Abilities.Extensions.Actives
{
    public class UltrasoundStun : Active
    {
        /// <summary>
        /// Fixed cooldown handed to the Active base; it does not scale with the caster's size.
        /// </summary>
        public override float Cooldown
        {
            get
            {
                return 12;
            }
        }

        public LayerMask Layer;

        /// <summary>
        /// Sweep length and radius multipliers, scaled by the caster's Scale when the sweep fires;
        /// e.g. Scale 2 gives a cast 6 long with radius 1.
        /// </summary>
        public float len = 3f;
        public float s = 0.5f;
        /// <summary>
        /// A target is stunned when its Scale is below the caster's Scale times this; at 0.5, a
        /// caster of Scale 2 stuns things under 1.
        /// </summary>
        public float ScaleToStun = 0.5f;

        public override void Activate(LivingEntity e)
        {
            base.Activate(e);

            // Random.Range with int arguments excludes the upper bound, so one of variants 1 to 3
            // is picked.
            AudioSoundEffect sound = Monosingleton<Audiomanager>.Instance.PlaySoundEffect("dolphinSonarAttack" + Random.Range(1, 4), e.transform.position);
            GameObject gfx = Monosingleton<GFX>.Instance.Spawn("SonarAttackGFX", e.transform.position, e.transform.rotation);
            gfx.transform.parent = e.transform;
            gfx.transform.localEulerAngles = new Vector3(90, 0, 0);
            gfx.transform.localScale = Vector3.one;

            sound.transform.parent = e.transform;

            RunOnUnity.RunDelayed(2.8f, delegate
            {
                // The caster may be destroyed or die during the delay; Unity's overloaded ==
                // treats a destroyed object as null.
                if (e == null || e.Dead)
                {
                    return;
                }

                Vector3 ePos = e.transform.position;
                Vector3 eFor = e.transform.forward;

                float length = e.Scale * len;

                float scale = e.Scale * s; // sphere cast radius

                var hits = Physics.SphereCastAll(e.transform.position, scale, eFor, length, Layer, QueryTriggerInteraction.Ignore);

                for (int i = 0; i < hits.Length; i++)
                {
                    Rigidbody hit = hits[i].rigidbody;

                    if (hit)
                    {
                        ActiveThing thing = hit.GetComponent<ActiveThing>();

                        if (thing == null) {
                            continue;
                        }

                        // The size test runs first, then Food is always excluded and Sardine
                        // always included whatever its size; Dolphins are skipped below regardless
                        // of the result.
                        bool st = thing.Scale < e.Scale * ScaleToStun;
                        if (thing is Food) st = false;
                        if (thing is Sardine) st = true;

                        if (!st || thing is Dolphin) continue;

                        GameObject gfx2 = Monosingleton<GFX>.Instance.Spawn("StunGFX", thing.transform.position, thing.transform.rotation);
                        gfx2.transform.parent = thing.transform;
                        gfx2.transform.localEulerAngles = new Vector3(90, 0, 0);
                        gfx2.transform.localScale = Vector3.one;

                        // LivingEntity targets get Stun(4); otherwise a Sardine is flagged IsDead;
                        // any other eligible thing gets only the stun effect.
                        if (thing is LivingEntity)
                        {
                            (thing as LivingEntity).Stun(4);
                        }
                        else if (thing is Sardine)
                        {
                            (thing as Sardine).IsDead = true;
                        }
                    }
                }
            });
        }
    }
}
