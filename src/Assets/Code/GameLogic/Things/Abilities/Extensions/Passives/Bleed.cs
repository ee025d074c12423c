/*
 * Passive that charges PassiveValue by 1/5 per second. When the entity deals damage to a
 * LivingEntity while its charge is above 0.95, the charge is spent and a coroutine run on the Map
 * deals extra damage over time.
 */
using Assets.Code.GameLogic.Things.Foods;
using Assets.Code.Generic;
using Assets.Code.Maps;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.GameLogic.Things.Abilities.Extensions.Passives
{
    public class Bleed : Passive {

        public Bleed()
        {
        }

        public override void Apply(LivingEntity e)
        {
            base.Apply(e);

            e.OnDealDamage += delegate (ActiveThing thing, float f, LivingEntity.DamageType dd) {

                if (thing is LivingEntity && e.PassiveValue > 0.95f)
                {
                    float value = e.PassiveValue;
                    e.PassiveValue = 0;

                    // The bleed total is the hit damage times the spent charge, spread over 3
                    // seconds; e.g. a hit of 10 at charge 1.2 gives 12 in total.
                    Map.Instance.StartCoroutine(Poision(thing as LivingEntity, 3, e, f * value));
                }
            };

            e.OnFixedUpdate += delegate (float f) {
                e.PassiveValue +=  f / 5f;
            };
        }

        /// <summary>
        /// Deals the damage in equal ticks, waiting duration/ticks before each one; the defaults
        /// give 5 ticks 0.6 seconds apart. A tick is skipped if either entity is gone or the target
        /// is dead, but the loop keeps waiting.
        /// </summary>
        IEnumerator Poision(LivingEntity thing, float duration, LivingEntity livingEntity, float damage, int ticks = 5)
        {
            for (int i = 0; i < ticks; i++)
            {
                yield return new WaitForSeconds(duration / ticks);
                if (thing != null && livingEntity != null && !thing.Dead)
                {
                    livingEntity.DealDamage(thing, damage / ticks, LivingEntity.DamageType.Normal);
                }
            }
        }
    }
}
