/*
 * Digestion buff that ends when the entity's own digestion counter drops below zero rather than on
 * a timer, then turns the stomach contents into health condition or experience.
 */
using Assets.Code.GameLogic.UI;
using Assets.Code.Generic;
using UnityEngine;


namespace Assets.Code.GameLogic.Things.Buffs
{
    public class Digest : ABuff
    {
        public override void Initialize(LivingEntity e)
        {
            e.DigestionDurationLeft = Duration;
        }

        public override void Apply(LivingEntity e, int stack, float delta)
        {
            // Sprinting pauses digestion, swimming halves it, and each speed threshold passed
            // halves it again, so swimming at magnitude 1.5 with delta 0.1 gives 0.0125.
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

            e.DigestionDurationLeft -= delta;
        }

        public override bool HasTime
        {
            get { return false; }
        }

        public override float GetProgress(LivingEntity e)
        {
            // Fraction of digestion left, starting at 1 and falling toward 0.
            return e.DigestionDurationLeft/Duration;
        }

        public override bool NeedsToBeRemoved(LivingEntity e)
        {
            return e.DigestionDurationLeft < 0;
        }

        public override void Deinitialize(LivingEntity e)
        {
           if (e.IsMyPlayer)
                {
                    // With Stomach 1.25 the check adds 0.5 but the update adds 1.0; past the limit
                    // the surplus becomes experience instead.
                    if (MyEnergy.HealthCondition+ (e.Stomach - 0.5f) / 1.5f < 1)
                    {
                        MyEnergy.HealthCondition += (e.Stomach - 0.5f) / 0.75f;
                    }
                    else
                    {
                        e.Experience += (e.Stomach - 0.5f) * e.GetRequiredExp() * 1.5f;
                        PopupAnimation.ShowDigest(0);
                    }
                }
                // Reset for every entity, not only the local player.
                e.Stomach = 0.5f;
        }
    }
}
