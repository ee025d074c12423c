/*
 * Builds bonus damage while the entity holds off attacking; dealing damage resets it to zero.
 */
namespace Assets.Code.GameLogic.Things.Abilities.Extensions.Passives {
    public class Snap : Passive {
        public float MaxBonusDamage = 1f;

        public override void Apply(LivingEntity e) {
            base.Apply(e);
            float baseDamage = e.DamageStat;
            e.OnDealDamage += (thing, f, dd) => { e.PassiveValue = 0; };

            e.OnFixedUpdate += f => {
                e.PassiveValue += f / 10f;
                // With a value of 0.5 and MaxBonusDamage of 1, damage is 1.5 times base.
                e.DamageStat = baseDamage + baseDamage * e.PassiveValue * MaxBonusDamage;
            };
        }
    }
}
