/*
 * Passive that drains a bitten living target. While the entity is bitten into a live LivingEntity,
 * PassiveValue grows by the target's Scale/30 per second. On a random 1% of fixed steps, the
 * entity gains experience and the target loses health, each by the target's Scale/500. In those
 * same steps the entity heals by that amount while below max health.
 */
using Assets.Code.GameLogic.Things.Foods;
using Assets.Code.Maps;
using Assets.Code.Generic;
using UnityEngine;

namespace Assets.Code.GameLogic.Things.Abilities.Extensions.Passives
{
    public class Lifesteal : Passive {

        public Lifesteal()
        {
        }

        public override void Apply(LivingEntity e)
        {
            base.Apply(e);

            e.OnFixedUpdate += delegate (float f) {

                if (e.BittenInto != null)
                {
                    var l = (e.BittenInto as LivingEntity);

                    if (l != null && !l.Dead)
                    {
                        e.PassiveValue += Time.fixedDeltaTime / 30 * l.Scale;

                        // Random.Range with int arguments excludes 100, so only a roll of 99
                        // passes: a 1% chance per fixed step.
                        if (UnityEngine.Random.Range(0, 100) > 98)
                        {
                            e.Experience += l.Scale / 500;
                            l.Health -= l.Scale / 500;

                            if (e.Health < e.MaxHealth)
                            {
                                e.Health += l.Scale / 500;                                
                            }
                        }
                    }
                }
            };
        }
    }
}
