/*
 * Passive breath meter: PassiveValue drains slowly each fixed step and refills quickly while the
 * nose point is above water level. When it falls under 0.01, the entity takes 0.01 self-damage
 * that step. Unless the entity is controlled externally, the meter is also reset to 1 and a breath
 * effect may spawn.
 */
using Assets.Code.Maps;
using Assets.Code.Generic;
using UnityEngine;

namespace Assets.Code.GameLogic.Things.Abilities.Extensions.Passives
{
    public class AirBreather : Passive
    {
        public float delay = 5.0f;
        public override void Apply(LivingEntity e)
        {
            base.Apply(e);
            // The nose transform is assigned only for a Turtle, from its NeckHigh.
            Transform nose = null;

            if (e is Turtle)
            {
                nose = (e as Turtle).NeckHigh;
            }

            // Counts down each step; the breath effect spawns only when it is at or below zero.
            float _gameplayDelay = 0.0f;

            e.OnFixedUpdate += delegate (float dt) {
                _gameplayDelay -= dt;
                // The drain is 1/300 per second, so a full meter lasts 300 seconds underwater;
                // surfacing adds 2 per second.
                e.PassiveValue -= dt / 300f;

                float heightOffset = nose.position.y;

                if (heightOffset > ActiveThing.WaterLevel)
                {
                    e.PassiveValue += dt * 2;
                }

                if (e.PassiveValue < 0.01f)
                {
                    if (!e.IsContolledExternaly)
                    {
                        if (e.MediumDetail && _gameplayDelay <= 0)
                        {
                            GameObject breath = Monosingleton<GFX>.Instance.Spawn1("BreathEffect0", nose.position, Vector3.up);
                            breath.transform.parent = e.transform;
                        }

                        e.PassiveValue = 1f;
                    }

                    e.DealDamage(e, 0.01f, LivingEntity.DamageType.Normal);
                }
            };
        }
    }
}
