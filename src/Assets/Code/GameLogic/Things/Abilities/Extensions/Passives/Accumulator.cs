/*
 * Passive that grows PassiveValue from a start of 1: each eaten item adds its experience value,
 * and every fixed step adds dt/20, so 20 seconds add 1.
 */
using Assets.Code.Maps;
using Assets.Code.Generic;
using UnityEngine;

namespace Assets.Code.GameLogic.Things.Abilities.Extensions.Passives
{
    public class Accumulator : Passive {

        public override void Apply(LivingEntity e)
        {
            base.Apply(e);

            e.PassiveValue = 1;

            e.OnEat += delegate (IEatable thing) {
                e.PassiveValue += thing.GetExpValue();
            };

            e.OnFixedUpdate += delegate (float dt) {
                e.PassiveValue += dt / 20;
            };
        }
    }
}
