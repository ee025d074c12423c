/*
 * Makes an entity's outgoing damage scale with its speed. PassiveValue holds speed over a fifth of
 * top speed, clamped to 0..1, refreshed each fixed update and just before each hit.
 */
using Assets.Code.GameLogic.Things.Actions;
using Assets.Code.GameLogic.Things.Extensions;
using Assets.Code.GameLogic.Things.Foods;
using Assets.Code.Maps;
using Assets.Code.Generic;
using Assets.Code.Things;
using UnityEngine;

namespace Assets.Code.GameLogic.Things.Abilities.Extensions.Passives
{
    public class Ambush : Passive
    {    
        public Ambush()
        { 
        }

        public override void Apply(LivingEntity e)
        {
            base.Apply(e);

            Sail sail = e.GetComponent<Sail>();

            // Captured once here, so this passive's own writes to DamageStat never feed back into
            // the multiplier.
            float baseDamage = e.DamageStat;

            e.BeforeDealDamage += delegate (ActiveThing thing, float f, LivingEntity.DamageType dd)
            {
                if (sail != null)
                {
                    e.PassiveValue = Mathf.Clamp01(e.Magnitude / (sail.MaxSpeed / 5f));
                }
                else
                {
                    e.PassiveValue = Mathf.Clamp01(e.Magnitude / (e.MovemSpeed * 0.2f));
                }

                // Damage reaches at most three times base. For example, a ratio of 0.5 with base
                // 10 gives 15, and any ratio under one third clamps up to 10.
                e.DamageStat = Mathf.Clamp(baseDamage * e.PassiveValue * 3f, baseDamage, 999999);
            };

            e.OnFixedUpdate += delegate (float f) {
                if (sail != null)
                {
                    e.PassiveValue = Mathf.Clamp01(e.Magnitude / (sail.MaxSpeed / 5f));
                }
                else
                {
                    e.PassiveValue = Mathf.Clamp01(e.Magnitude / (e.MovemSpeed * 0.2f));
                }
            };
        }
    }
}
