/*
 * Passive that enlarges the eat modifier as PassiveValue grows by 1/10 per second; eating halves
 * the value and dealing damage zeroes it.
 */
using UnityEngine;

namespace Assets.Code.GameLogic.Things.Abilities.Extensions.Passives
{
    public class Devour : Passive {

        public Devour()
        {
            
        }

        public override void Apply(LivingEntity e)
        {
            base.Apply(e);

            float baseEatSize = e.EatModifier;

            e.OnDealDamage += delegate (ActiveThing thing, float f, LivingEntity.DamageType dd) {
                e.PassiveValue = 0;
            };
            e.OnEat += delegate (IEatable thing)
            {
                e.PassiveValue *= 0.5f;
            };

            e.OnFixedUpdate += delegate (float f) {
                
                e.PassiveValue += f / 10;
                // The modifier is base·(1 + v/2); after 10 undisturbed seconds, v=1 gives 1.5
                // times the base.
                e.EatModifier = baseEatSize  +baseEatSize * e.PassiveValue * 0.5f;
            };
        }
    }
}
