/*
 * Tracks an oxygen level from 0 to 1 for a living entity. Update drains it at Speed/100 per second
 * and, for the local player only, turns an empty tank into damage. A coroutine started on enable
 * checks every half second whether the nose is above the water level. If it is, oxygen is refilled
 * and OnBreathe fires; if not, a breath effect is occasionally spawned. Both paths share the delay
 * countdown, which Update decreases every frame.
 */
using Assets.Code.Generic;
using Assets.Code.GameLogic.Audio;
using Assets.Code.GameLogic.Things.SpecialFishes;
using System;
using System.Collections;
using UnityEngine;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class AirBreathing : MonoBehaviour
    {
        public float Oxygen = 1f;
        public LivingEntity entity;
        public float Speed = 1f;
        public Transform Nose;
        public float delay = 5f;
        public System.Action OnBreathe;

        void OnEnable()
        {
            StartCoroutine(CheckForNose(0.5f));
        }

        IEnumerator CheckForNose(float time)
        {
            while (this != null)
            {                
                yield return new WaitForSeconds(time);
                // Above 0.97 nothing happens, so a nearly full entity neither breathes nor spawns
                // effects.
                if (Oxygen < 0.97f)
                {
                    if (Nose.transform.position.y > ActiveThing.WaterLevel)
                    {
                        if (entity.MediumDetail && delay < 0f )
                        {                            
                            delay = 7f;
                        }
                        if(GetComponent<PlayerController>())
                        {
                            // The integer Range upper bound is exclusive, so the suffix is 1 or 2.
                            Audiomanager.Instance.PlaySoundEffectMixer("breath_out_0" + UnityEngine.Random.Range(1, 3), transform.position, 1f, false, "breath");
                        }
                        // Adding 1 and then clamping always refills to exactly 1.
                        Oxygen += 1f;
                        Oxygen = Mathf.Clamp(Oxygen, 0f, 1f);
                        if(OnBreathe != null)
                        {
                            OnBreathe();
                        }
                    }
                    else
                    {
                        // The effect waits until delay falls past -5 and then resets it to 0–5, so
                        // a reset to 3 gives roughly 8 seconds before the next effect, checked at
                        // half-second steps.
                        if (delay < -5f)
                        {
                            delay = UnityEngine.Random.Range(0f, 5f);

                            var obj = GFX.Instance.Spawn1("BreathEffect1", Nose.position, Vector3.forward);
                            obj.transform.parent = entity.transform;
                            obj.transform.localScale = Vector3.one;
                        }
                    }
                }
            }
        }
        public void Update()
        {
            delay -= Time.deltaTime;

            // Clamping comes before the drain, so Oxygen can sit just below 0 until the next
            // frame, which is what the damage check sees. At Speed 1, full to empty takes 100
            // seconds.
            Oxygen = Mathf.Clamp(Oxygen, 0f, 1f);
            Oxygen -= Time.deltaTime / 100f * Speed;
            if (entity.IsMyPlayer && Oxygen < 0f)
            {
                // Refunding 0.01 means that at Speed 1 oxygen goes negative again after about one
                // second, so the player takes a fifth of MaxHealth roughly once per second.
                Oxygen += 0.01f;
                entity.DealDamage(entity, entity.MaxHealth / 5f, LivingEntity.DamageType.Normal);
            }
        }
    }
}
