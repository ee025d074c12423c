/*
 * Non-stacking healing buff that counts down the entity's healing counter, slowed by movement, and
 * heals once when the counter drops below zero.
 */
using Assets.Code.GameLogic.UI;
using Assets.Code.Generic;
using UnityEngine;

namespace Assets.Code.GameLogic.Things.Buffs
{
    public class Healing : ABuff
    {
        public override bool CanStack
        {
            get { return false; }
        }
        
        public override void Initialize(LivingEntity e)
        {
            e.HealingDurationLeft = Duration;
        }

        public override void Apply(LivingEntity e, int stack, float delta)
        {
            // Same slowdown as digestion: sprinting stops it, swimming and each speed threshold
            // passed halve the step.
            if (e.IsSprinting)
                delta = 0;
            if (e.IsSwimming)
                delta /= 2;
            if (e.Magnitude > 2)
                delta /= 2;
            if (e.Magnitude > 1)
                delta /= 2;
            if (e.Magnitude > 0.5f)
                delta /= 2;

            e.HealingDurationLeft -= delta;
        }

        public override bool HasTime
        {
            get { return false; }
        }

        public override float GetProgress(LivingEntity e)
        {
            return e.HealingDurationLeft / Duration;
        }

        public override bool NeedsToBeRemoved(LivingEntity e)
        {
            return e.HealingDurationLeft < 0;
        }

        public override void Deinitialize(LivingEntity e)
        {
            // Heals 10% of max health scaled by regeneration, so max 100 and regeneration 1 gives
            // 10.
            e.Health += e.MaxHealth * 0.1f * e.HealthRegeneration;
            if (e.IsMyPlayer)
            {
                // For the local player each heal costs 0.1 health condition and permanently lowers
                // regeneration by 1%.
                MyEnergy.HealthCondition -= 0.1f;
                e.HealthRegeneration *= 0.99f;
            }
        }
    }
}
