/*
 * Electric eel active that discharges repeatedly while charge remains. Activate needs more than
 * 0.2 PassiveValue and a living entity, then starts the Effect coroutine on the eel. Each pass
 * plays a sound, may shock nearby enemies at the cost of 0.2 charge, waits a few hundredths of a
 * second and chains into the next pass until charge falls to 0.05 or below, when the sparks are
 * switched off.
 */
using System.Collections;
using Assets.Code.GameLogic.Audio;
using Assets.Code.GameLogic.Things.SpecialFishes;
using Assets.Code.Generic;
using UnityEngine;

namespace Assets.Code.GameLogic.Things.Abilities.Extensions.Actives
{
    public class ElectricShock : Active
    { 
        public override float Cooldown { get { return 2; } }

        public override void Activate(LivingEntity e)
        {
            if (e.PassiveValue > 0.2f && !e.Dead)
            {
                base.Activate(e);
                e.StartCoroutine(Effect(e as ElectricEel));
            }
        }

        private IEnumerator Effect(ElectricEel e)
        {
            e.ElectirictyParticleSystem.SetActive(true);
            Audiomanager.Instance.PlaySoundEffectMixer("electric_eel_shock_0" + Random.Range(1, 4), e.transform.position, 1, false, "electric_eel_shock");
            e.ElectirictyParticleSystem.GetComponent<AudioSource>().volume = e.PassiveValue;

            // Only about half the passes hit anything; the others just keep the sparks and sound
            // going without spending charge.
            if (Random.Range(0f, 100f) > 50f)
            {
                float damage = LivingEntity.CalculateDamage(e.Scale) * e.PassiveValue;
                foreach (var t in e.View.thingsIn)
                {
                    LivingEntity le = t as LivingEntity;
                    if (le && !le.Dead)
                    {
                        if (e.Group && le.Group == e.Group)
                            continue;
                        if (le is ElectricEel) continue;
                        // Distance is measured in body scales, floored at 1 and squared, so only
                        // targets within about 1.73 scales are hit; at 1.2 scales the divisor is
                        // 1.44, giving damage/1.44 and a stun of about 2.08 seconds.
                        float distance = (Vector3.Distance(e.Position, t.Position) / e.Scale);
                        distance = Mathf.Clamp(distance, 1, 99999);
                        distance *= distance;
                        if (distance < 3)
                        {
                            e.DealDamage(t, damage / distance, LivingEntity.DamageType.Electricity);
                            le.Stun(3 / distance);
                        }
                    }
                }
                e.PassiveValue -= 0.2f;
            }

            yield return new WaitForSeconds(Random.Range(0.025f, 0.05f));

            if (e.PassiveValue > 0.05f)
            {
                yield return e.StartCoroutine(Effect(e));
            }
            else
            {
                e.ElectirictyParticleSystem.gameObject.SetActive(false);
            }
        }
    }
}
