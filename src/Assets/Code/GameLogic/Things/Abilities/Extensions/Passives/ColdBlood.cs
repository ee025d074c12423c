/*
 * Passive for a MarineLizardWalkable that ties movement speed to a warmth value. Each step, speed
 * is lerped between 0.4 and 1.2 times the base speed captured at Apply. Standing above water level
 * warms the lizard, faster when it is not swimming, and being below water level cools it.
 */
using Assets.Code.GameLogic.Things.SpecialFishes;
using Assets.Code.Maps;
using Assets.Code.Generic;
using UnityEngine;

namespace Assets.Code.GameLogic.Things.Abilities.Extensions.Passives
{
    public class ColdBlood : Passive {

        public ColdBlood()
        {
        }

        public override void Apply(LivingEntity e)
        {
            // Cast before base.Apply, so a non-lizard throws before anything is applied.
            MarineLizardWalkable lizard = (MarineLizardWalkable)e;

            base.Apply(lizard);

            lizard.PassiveValue = 0.5f;

            float baseDamageStat = e.DamageStat;

            float baseMovement = e.MovemSpeed;

            lizard.OnFixedUpdate += delegate (float f) {

                // Mathf.Lerp clamps t to 0..1, so speed stays within 0.4 to 1.2 times the base
                // even if the value leaves that range; e.g. 0.5 gives 0.8 times the base.
                lizard.MovemSpeed = Mathf.Lerp(baseMovement * 0.4f, baseMovement * 1.2f, lizard.PassiveValue);

                if (lizard.Standing && lizard.IsAboveWaterLevel)
                {
                    if (lizard.IsSwimming)
                    {
                        lizard.PassiveValue += f / 90f;
                    }
                    else
                    {
                        lizard.PassiveValue += f / 30f;
                    }
                }

                if (!lizard.IsAboveWaterLevel)
                {
                    lizard.PassiveValue -= f / 200f;
                }
            };
        }
    }
}
