/*
 * Crab passive whose PassiveValue starts at 0.5 and decays by 1/120 per second. While the value is
 * above 0.25 and the crab is grounded, a sinusoidal wobble is added to its target rotation. Every
 * step, damage is recomputed from the stat captured at Apply.
 */
using Assets.Code.GameLogic.Things.Actions;
using Assets.Code.GameLogic.Things.Crabs;
using Assets.Code.GameLogic.Things.Foods;
using Assets.Code.Maps;
using Assets.Code.Generic;
using Assets.Code.Things;
using UnityEngine;

namespace Assets.Code.GameLogic.Things.Abilities.Extensions.Passives
{
    public class Alcoholism : Passive {

        public Alcoholism()
        {
        }

        public override void Apply(LivingEntity e)
        {
            base.Apply(e);

            // The cast throws InvalidCastException for any entity that is not a Crab.
            var crab = (Crab)e;

            crab.PassiveValue = 0.5f;

            float defDamageStat = crab.DamageStat;
            
            crab.OnFixedUpdate += delegate (float f) {
                crab.PassiveValue -= f / 120f;

                if (e.PassiveValue > 0.25f && crab.Grounded) {
                    // Wobble weight is clamp((v²−0.25)·2, 0, 2); at v=0.5 it is 0, and at v=1 it
                    // is 1.5.
                    e.TargetRotation *= Quaternion.Euler(new Vector3(0, Mathf.Cos(Time.time * 1.5f) * 3, Mathf.Cos(Time.time * 2.0f) * 0.5f) * Mathf.Clamp((e.PassiveValue * e.PassiveValue - 0.25f) * 2, 0, 2));
                }

                // The multiplier is 2 for a Swing action (else 1) plus 3v; e.g. v=0.5 with Swing
                // gives 3.5 times the base.
                e.DamageStat = defDamageStat * ((e.DamageAction == ThingAction.Type.Swing ? 2 : 1) + e.PassiveValue * 3);
            };
        }
    }
}
