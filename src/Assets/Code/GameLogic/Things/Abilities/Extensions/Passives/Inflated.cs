/*
 * Passive that fires the entity's own active ability when it takes damage while the active's
 * cooldown is under 0.1. While that cooldown is below 4, PassiveValue drains at 1 per second.
 */
using Assets.Code.GameLogic.Things.Actions;
using Assets.Code.GameLogic.Things.Extensions;
using Assets.Code.GameLogic.Things.Foods;
using Assets.Code.Maps;
using Assets.Code.Generic;
using Assets.Code.Things;
using UnityEngine;

namespace Assets.Code.GameLogic.Things.Abilities.Extensions.Passives
{
    public class Inflated : Passive {

        public Inflated()
        {
        }

        public override void Apply(LivingEntity e)
        {
            base.Apply(e);

            e.OnTakeDamage += delegate (float f, ActiveThing thing, LivingEntity.DamageType dd) {

                if (e.ActiveCooldown < 0.1f)
                {
                    e.Active.Activate(e);
                }
            };

            e.OnFixedUpdate += delegate (float f) {

                if (e.ActiveCooldown < 4)
                {
                    e.PassiveValue -= f;
                }
            };
        }
    }
}
