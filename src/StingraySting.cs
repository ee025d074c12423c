/*
 * Poisons solid bodies that touch the owner's sting. It spares its own kind, Bumph, its special
 * baby's kind and a baby's adult kind, makes a victim that was hunting the owner give up, and
 * pushes both bodies lightly apart.
 */
using Assets.Code;
using Assets.Code.GameLogic.Things.Foods;
using Assets.Code.GameLogic.Things.SpecialFishes;
using UnityEngine;

[ExecuteInEditMode]
public class StingraySting : MonoBehaviour {
    public LivingEntity Main;

    private void OnTriggerEnter(Collider other) {
        if (other.isTrigger) return;
        if (Main.rigidbody != null && other.attachedRigidbody != null && other.attachedRigidbody != Main.rigidbody) {
            ActiveThing thing = other.attachedRigidbody.GetComponent<ActiveThing>();
            if (thing != null) {
                if (thing.GetType() != Main.GetType()) {
                    if (thing is Bumph) return;
                    if (Main.SpecialBaby != null) {
                        if (Main.SpecialBaby.GetType() == thing.GetType()) return;
                    }
                    if (Main is Baby) {
                        if ((Main as Baby).AdultFish.GetType() == thing.GetType()) return;
                    }
                    // The damage is a flat twice CalculateDamage for the owner's scale and does
                    // not depend on PassiveValue.
                    Main.DealDamage(thing, LivingEntity.CalculateDamage(Main.Scale) * 2f, LivingEntity.DamageType.Poison);
                    // A hunter that had targeted the owner stops pursuing it once it is stung.
                    if (thing is LivingEntity && (thing as LivingEntity).TargetToEat == Main) {
                        (thing as LivingEntity).StopHunting(Main);
                    }
                    if (!(thing is Assets.Code.Things.Food)) {
                        // The size ratio is clamped to 1..2 and then scaled by 0.1, so the push is
                        // at most a fifth of Main's velocity.
                        other.attachedRigidbody.AddForceAtPosition(Main.rigidbody.velocity * Mathf.Clamp(thing.Scale / Main.Scale, 1f, 2f) * 0.1f, transform.position, ForceMode.VelocityChange);
                        Main.rigidbody.AddForceAtPosition(-Main.rigidbody.velocity * Mathf.Clamp(thing.Scale / Main.Scale, 1f, 2f) * 0.1f, other.transform.position, ForceMode.VelocityChange);
                    }
                }
            }
        }
    }
}
