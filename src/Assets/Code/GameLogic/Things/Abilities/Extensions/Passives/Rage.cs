/*
 * Builds rage from dealing and taking hits, and turns it into extra damage and attack speed that
 * fade over time.
 */
namespace Assets.Code.GameLogic.Things.Abilities.Extensions.Passives {
    public class Rage : Passive {
        public override void Apply(LivingEntity e) {
            base.Apply(e);
            float baseDamage = e.DamageStat;
            float baseAttackSpeed = e.AttackSpeed;
            e.OnDealDamage += (f, t, dd) => {
                if (f is LivingEntity) e.PassiveValue += 0.2f;
            };
            e.OnTakeDamage += (f, t, dd) => { e.PassiveValue += 0.2f; };

            e.OnFixedUpdate += f => {
                // At a rage of 0.4, damage is 1.6 times base and attack speed 1.4 times base; the
                // decay comes after the stats are set.
                e.DamageStat = baseDamage + baseDamage * e.PassiveValue * 1.5f;
                e.AttackSpeed = baseAttackSpeed + baseAttackSpeed * e.PassiveValue;
                e.PassiveValue -= f / 10f;
            };
        }
    }
}
