/*
 * Lets a fast-moving entity cut what it passes through. The Slash passive tracks speed as a 0-to-1
 * value, and SlashSword's trigger uses that value to scale both its damage and its knockback.
 */
using Assets.Code;
using Assets.Code.Generic;
using Assets.Code.GameLogic.Audio;
using Assets.Code.GameLogic.Things.Foods;
using Assets.Code.GameLogic.Things.SpecialFishes;
using UnityEngine;

[ExecuteInEditMode]
public class SlashSword : MonoBehaviour {
    public LivingEntity Main;

    private void OnTriggerEnter(Collider other) {
        // Only solid colliders on a rigidbody other than Main's go on to the checks below.
        if (other.isTrigger) return;
        if (Main.rigidbody != null && other.attachedRigidbody != null && other.attachedRigidbody != Main.rigidbody) {
            ActiveThing thing = other.attachedRigidbody.GetComponent<ActiveThing>();
            if (thing != null) {
                // Things of Main's own kind, Bumph, Main's special baby kind and a baby's adult
                // kind are spared.
                if (thing.GetType() != Main.GetType()) {
                    if (thing is Bumph) return;
                    if (Main.SpecialBaby != null) {
                        if (Main.SpecialBaby.GetType() == thing.GetType()) return;
                    }
                    if (Main is Baby) {
                        if ((Main as Baby).AdultFish.GetType() == thing.GetType()) return;
                    }
                    // Damage scales with PassiveValue, so a still entity deals none and a value of
                    // 1 deals twice the base amount.
                    Main.DealDamage(thing, LivingEntity.CalculateDamage(Main.Scale) * 2f * Main.PassiveValue, LivingEntity.DamageType.Normal);
                    // Random.Range with integer arguments excludes the maximum, so the suffix is
                    // 1, 2 or 3.
                    Audiomanager.Instance.PlaySoundEffectMixer("sailfish_passive_hit_0" + Random.Range(1, 4), transform.position, 1, false, "sailfish_passive_hit");
                    if (!(thing is Assets.Code.Things.Food)) {
                        // Food is not pushed. Anything else is pushed by Main's velocity times the
                        // size ratio clamped to 1..2 and PassiveValue clamped to 0.3..0.6, and
                        // Main gets the opposite push.
                        other.attachedRigidbody.AddForceAtPosition(Main.rigidbody.velocity * Mathf.Clamp(thing.Scale / Main.Scale, 1f, 2f) * Mathf.Clamp(Main.PassiveValue, 0.3f, 0.6f), transform.position, ForceMode.VelocityChange);
                        Main.rigidbody.AddForceAtPosition(-Main.rigidbody.velocity * Mathf.Clamp(thing.Scale / Main.Scale, 1f, 2f) * Mathf.Clamp(Main.PassiveValue, 0.3f, 0.6f), other.transform.position, ForceMode.VelocityChange);
                    }
                }
            }
        }
    }
}

namespace Assets.Code.GameLogic.Things.Abilities.Extensions.Passives {
    public class Slash : Passive {
        public float maxSpeed = 2f;

        public override void Apply(LivingEntity e) {
            base.Apply(e);

            e.OnFixedUpdate += f => {
                // Eases toward speed over maxSpeed, clamped to 0..1; at magnitude 1 and maxSpeed 2
                // the target is 0.5.
                e.PassiveValue = Mathf.Lerp(e.PassiveValue, Mathf.Clamp01(e.Magnitude / maxSpeed), f * 3);
            };
        }
    }
}
