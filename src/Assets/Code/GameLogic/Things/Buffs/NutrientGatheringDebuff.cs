/*
 * For the local player only, this debuff turns off normal experience gain and egg laying. It then
 * adds up the experience reported through the entity's OnExperience event until the total passes
 * twice the current requirement. Progress is the ratio of gathered to required experience. The
 * counters are static, so every instance shares them.
 */
using Assets.Code.Generic;
using UnityEngine;

using Assets.Code.GameLogic.UI;

namespace Assets.Code.GameLogic.Things.Buffs
{
    public class NutrientGatheringDebuff : ABuff
    {
        private static float ExperienceRequired;
        private static float ExperienceGathered;
        
        public override bool CanStack { get { return false; } }
        public override bool HasTime {get { return false; }}

        public override void Initialize(LivingEntity e)
        {
            if (e.IsMyPlayer)
            {
                PlayerController.Instance.CurrentLivingEntity.CanGainExperience = false;
                ExperienceGathered = 0;
                MyQuest.Instance.canLayEggs = false;
                // Example: GetRequiredExp returning 100 gives a target of 200.
                ExperienceRequired = PlayerController.Instance.CurrentLivingEntity.GetRequiredExp()*2;
                PlayerController.Instance.CurrentLivingEntity.OnExperience += OnExp;
            }
        }

        public override void Apply(LivingEntity e, int stack, float delta)
        {
        }

        public override void Deinitialize(LivingEntity e)
        {
            if (e.IsMyPlayer)
            {
                ExperienceGathered = 0;
                // Setting this to 1 makes GetProgress return 0/1 = 0 after the reset.
                ExperienceRequired = 1;
                PlayerController.Instance.CurrentLivingEntity.CanGainExperience = true;
                PlayerController.Instance.CurrentLivingEntity.OnExperience -= OnExp;
                
            }
        }

        public static void OnExp(float f)
        {
            ExperienceGathered += f;
        }

        public override float GetProgress(LivingEntity livingEntity)
        {
            return ExperienceGathered / ExperienceRequired;
        }

        public override bool NeedsToBeRemoved(LivingEntity e)
        {
            // The comparison is strict, so gathered experience equal to the target keeps the
            // debuff.
            return ExperienceGathered > ExperienceRequired;
        }
    }
}
