/*
 * Ties an air-breathing entity's movement, attack speed and damage to its oxygen level, and
 * rescales them on each update of the local player's entity.
 */
namespace Assets.Code.GameLogic.Things.Abilities.Extensions.Passives {
    using Assets.Code.GameLogic.Things.SpecialFishes;
    using UnityEngine;

    public class OxygenBuff : Passive {
        public override void Apply(LivingEntity e) {
            base.Apply(e);
            AirBreathing breathing = e.GetComponent<AirBreathing>();
            if (breathing == null) return;
            // These are read once, so each update scales from the same starting stats and changes
            // never build on each other.
            float baseMovem = e.MovemSpeed;
            float baseAttackSpeed = e.AttackSpeed;
            float baseDamage = e.DamageStat;
            e.OnUpdate += (f, entity) => {
                if (!e.IsMyPlayer) return;
                // PassiveValue moves toward the oxygen level by at most one unit per second
                // instead of jumping to it.
                e.PassiveValue = Mathf.MoveTowards(e.PassiveValue, breathing.Oxygen, Time.deltaTime);
                // Lerp clamps oxygen to 0..1; at 0.5 movement is 1.125 times base and damage is
                // 1.625 times base.
                e.MovemSpeed = Mathf.Lerp(baseMovem * 0.75f, baseMovem * 1.5f, breathing.Oxygen);
                e.AttackSpeed = Mathf.Lerp(baseAttackSpeed * 0.75f, baseAttackSpeed * 1.5f, breathing.Oxygen);
                e.DamageStat = Mathf.Lerp(baseDamage * 0.75f, baseDamage * 2.5f, breathing.Oxygen);
            };
        }
    }
}
