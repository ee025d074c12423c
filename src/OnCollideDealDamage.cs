/*
 * Applies contact damage in two modes. With Main set, it acts as part of that creature: it hits
 * any ActiveThing of another type for damage scaled by Main's size and pushes non-food targets
 * away. Without Main, a collision poisons any Predator for a flat amount. When OnTrigger is set, a
 * trigger contact poisons a Predator for a share of its MaxHealth.
 */
using UnityEngine;
using Assets.Code;
using Assets.Code.Things;
using Assets.Code.GameLogic.Things.SpecialFishes;
using Assets.Code.Generic;
using Assets.Code.GameLogic.Audio;

/// <summary>
/// The component's callbacks also run in the editor.
/// </summary>
[ExecuteInEditMode]
public class OnCollideDealDamage : MonoBehaviour
{
    public LivingEntity Main;
    public float DamageMultiplier = 1;
    public float ForceMultiplier = 1;
    public bool DoAmenameSFX;
    public bool OnTrigger;

    private void OnCollisionEnter(Collision collision)
    {
        Collider collider = collision.collider;
        if (Main)
        {
            if (collider.attachedRigidbody != null)
            {
                // Skips the owner's own rigidbody and, below, targets of Main's exact runtime
                // type, so a creature never hits itself or others of its class.
                if (collider.attachedRigidbody != Main.rigidbody)
                {
                    ActiveThing thing = collider.attachedRigidbody.GetComponent<ActiveThing>();
                    if (thing != null && thing.GetType() != Main.GetType())
                    {
                        // Plate skin takes neither damage nor a push.
                        if (thing.Skin != ActiveThing.SkinType.Plate)
                        {
                            Main.DealDamage(thing, LivingEntity.CalculateDamage(Main.Scale) * DamageMultiplier, LivingEntity.DamageType.Normal);
                            // Food is damaged but not shoved.
                            if (!(thing is Food))
                            {
                                collider.attachedRigidbody.AddForceAtPosition((collider.transform.position - Main.transform.position).normalized * ForceMultiplier, transform.position, ForceMode.VelocityChange);
                            }
                        }
                    }
                }
            }
        }
        else
        {
            Predator predator = collider.attachedRigidbody != null ? collider.attachedRigidbody.GetComponent<Predator>() : null;
            if (predator != null)
            {
                predator.TakeDamage(DamageMultiplier, null, LivingEntity.DamageType.Poison);
                collider.attachedRigidbody.AddForceAtPosition((collider.transform.position - transform.position).normalized * ForceMultiplier, transform.position, ForceMode.VelocityChange);
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!OnTrigger || other.attachedRigidbody == null)
        {
            return;
        }
        Predator predator = other.attachedRigidbody.GetComponent<Predator>();
        if (predator != null)
        {
            // A predator in the middle of a kill drops its target first.
            if (predator.state == LivingEntity.State.Killing)
            {
                predator.StopHunting(predator.TargetToEat);
            }
            if (DoAmenameSFX)
            {
                // Integer Random.Range(1, 4) picks clip suffix 1, 2 or 3.
                Monosingleton<Audiomanager>.Instance.PlaySoundEffectMixer("sea_amename_hit_0" + UnityEngine.Random.Range(1, 4), transform.position, 1f, false, "sea_amename_hit", 0);
            }
            // DamageMultiplier 0.25 removes a quarter of full health per contact.
            predator.TakeDamage(DamageMultiplier * predator.MaxHealth, null, LivingEntity.DamageType.Poison);
            other.attachedRigidbody.AddForceAtPosition((other.transform.position - transform.position).normalized * ForceMultiplier, transform.position, ForceMode.VelocityChange);
        }
    }
}
