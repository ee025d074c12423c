/*
 * Passive that raises PassiveValue by one per second and turns it into a bite-hold bonus, plus a
 * wiggle bonus for a Fish, each at twice the value. Dealing damage resets the value to zero.
 */
using Assets.Code.Things;
using UnityEngine;

namespace Assets.Code.GameLogic.Things.Abilities.Extensions.Passives
{
    public class Hold : Passive {

        public Hold()
        {
            
        }

        public override void Apply(LivingEntity e)
        {
            base.Apply(e);

            Fish fish = e as Fish;

            e.OnFixedUpdate += delegate (float f) {
                // Uses Time.fixedDeltaTime rather than the passed step; after 3 seconds without a
                // hit, the bonus is 6.
                e.PassiveValue += Time.fixedDeltaTime / 1;

                if (fish != null)
                {
                    fish.BonusWiggle = e.PassiveValue * 2f;
                }

                e.BonusBiteHold = e.PassiveValue * 2f;
            };
            e.OnDealDamage += delegate (ActiveThing thing, float f, LivingEntity.DamageType dd) {
                e.PassiveValue = 0;
            };
        }
    }
}
