/*
 * Wounded buff: on the local player it plays a random wound sound and the camera's wound
 * animation, and each tick it slows the entity and may draw predators.
 */
using Assets.Code.GameLogic.Audio;
using Assets.Code.Generic;
using UnityEngine;

namespace Assets.Code.GameLogic.Things.Buffs
{
    public class Wounded : ABuff
    {
        public override void Initialize(LivingEntity e)
        {
            if (e.IsMyPlayer)
            {
                // Integer Random.Range excludes the upper bound, so the suffix is 1, 2 or 3.
                Monosingleton<Audiomanager>.Instance.PlaySoundEffect("on_player_criticaly_wounded_0" + Random.Range(1, 4), 1);
                Monosingleton<InGameCamera>.Instance.GetComponent<Animation>()["WoundedAnimation"].speed = 2;
                // Rewinds the clip to its start and plays it at double speed, blended in.
                Monosingleton<InGameCamera>.Instance.GetComponent<Animation>()["WoundedAnimation"].time = 0;
                Monosingleton<InGameCamera>.Instance.GetComponent<Animation>().Blend("WoundedAnimation");
            }
        }

        public override void Apply(LivingEntity e, int stack, float delta)
        {
            e.IsWounded = true;
            e.EnergyRegeneration *= 0.5f;
               e.HealthRegeneration *= 0.5f;
            e.SpeedMultiplier *= 0.25f;
            // Values 91 to 99 pass, about a 9% chance per tick.
            if (Random.Range(0, 100) > 90)
                e.BaitNearbyPredators();
        }

        /// <summary>
        /// IsWounded and the multipliers are not restored here.
        /// </summary>
        public override void Deinitialize(LivingEntity e)
        {
        }

     
    }
}
