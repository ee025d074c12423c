/*
 * AnglerFish passive that combines a lure with fading camouflage. Swimming charges PassiveValue
 * and holds the fade at zero. Staying still, once the fade delay has run out, fades the fish in
 * while slowly spending the charge. Once the fade passes 0.5 the fish is marked invisible, and
 * with a charge above 0.3 it pulls the heading of edible visible creatures toward itself. On the
 * first fixed step the detail renderers get camo materials, whose _Fade and _EmissionBoost values
 * are then driven every step.
 */
using Assets.Code.GameLogic.Things.Actions;
using Assets.Code.GameLogic.Things.Extensions;
using Assets.Code.GameLogic.Things.Foods;
using Assets.Code.GameLogic.Things.SpecialFishes;
using Assets.Code.Maps;
using Assets.Code.Generic;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace Assets.Code.GameLogic.Things.Abilities.Extensions.Passives
{
    public class Attraction : Passive {

        public Attraction()
        {
        }

        public override void Apply(LivingEntity e)
        {
            base.Apply(e);

            // The cast throws InvalidCastException for any entity that is not an AnglerFish.
            AnglerFish fish = (AnglerFish)e;

            e.OnDealDamage += delegate (ActiveThing thing, float f, LivingEntity.DamageType dd)
            {
                e.PassiveValue -= 0.3f;
            };

            e.OnTakeDamage += delegate (float f, ActiveThing thing, LivingEntity.DamageType dd) {
                e.PassiveValue -= 0.3f;
            };

            bool materialsCreated = false;
           
            ReadOnlyCollection<DetailRenderer> renderers = e.GetDetailRenderers;

            // Multicast delegates run in subscription order, so these handlers run after the −0.3
            // ones and leave PassiveValue at zero after damage is dealt or taken.
            e.OnDealDamage += delegate (ActiveThing thing, float f, LivingEntity.DamageType dd)
            {
                e.PassiveValue = 0;
            };

            e.OnTakeDamage += delegate (float thing, ActiveThing f, LivingEntity.DamageType dd) {
                e.PassiveValue = 0;
            };

            // Casting hides the lure behind a 5 second fade delay; taking damage below sets 10.
            e.OnCast += delegate (ThingAction.Type type, bool b) {
                fish.Fade = 0;
                fish.FadeDelay = 5;
            };

            e.OnTakeDamage += delegate (float f, ActiveThing thing, LivingEntity.DamageType dd) {
                fish.Fade = 0;
                fish.FadeDelay = 10;
            };

            e.OnFixedUpdate += delegate (float f) {

                // Counts down every step; fading only resumes once it is under 0.1.
                fish.FadeDelay -= f;

                if (fish.PassiveValue > 0.3f && fish.Fade > 0.5f)
                {
                    List<ActiveThing> things = fish.View.thingsIn;

                    for (int i = 0; i < things.Count; i++)
                    {
                        // The float Random.Range over 0 to 2 pulls each creature with probability
                        // PassiveValue/2 per step; e.g. a charge of 0.6 gives a 30% chance.
                        if (UnityEngine.Random.Range(0, 2.0f) < fish.PassiveValue)
                        {
                            var thing = (things[i] as LivingEntity);

                            if (thing != null && fish.CanEatThisTing(thing) && !thing.IsMyPlayer)
                            {
                                // Blends the target's heading toward the fish by 0.5 times the
                                // charge; the added Vector3.forward keeps LookRotation's input
                                // non-zero when the positions coincide.
                                thing.TargetRotation = Quaternion.Lerp(thing.TargetRotation, Quaternion.LookRotation(fish.Position - thing.Position + Vector3.forward), 0.5f * fish.PassiveValue);
                            }
                        }
                    }
                }

                if (e.IsSwimming)
                {
                    e.PassiveValue += f / 10;

                    // After swimming stops, at least 1 second must pass before the fade can
                    // resume.
                    if (fish.FadeDelay < 1)
                    {
                        fish.FadeDelay = 1;
                    }

                    fish.Fade = 0.0f;
                }
                else {
                    if (fish.FadeDelay < 0.1f)
                    {
                        e.PassiveValue -= f / 90f;
                        fish.Fade = Mathf.Lerp(fish.Fade, 1.0f, f);
                    }
                }

                // Runs once, on the first fixed step; the renderer list is read again here before
                // the materials are swapped.
                if (!materialsCreated) {
                    materialsCreated = true;
                    renderers = e.GetDetailRenderers;

                    for (int i = 0; i < renderers.Count; i++)
                    {
                        if (renderers[i].BaseMaterial != null)
                        {
                            renderers[i].Renderer.material = MaterialManager.GetCamoMat(renderers[i].BaseMaterial);
                        }
                    }
                }

                for (int i = 0; i < renderers.Count; i++)
                {
                    if (renderers[i].BaseMaterial != null) {
                        // Shader values are offset and scaled: a Fade of 0.1 maps to 0 and a Fade
                        // of 1 maps to 0.99.
                        renderers[i].Renderer.material.SetFloat("_Fade", (fish.Fade - 0.1f) * 1.1f);
                        renderers[i].Renderer.material.SetFloat("_EmissionBoost", (fish.PassiveValue - 0.1f) * 1.1f);

                    }
                }

                // At exactly 0.5, this test sets Invisible and the next one clears it in the same
                // step, so the fish ends visible.
                if (fish.Fade >= 0.5f && !e.Invisible) {
                    e.Invisible = true;
                }

                if (e.Invisible && fish.Fade <= 0.5f) {
                    e.Invisible = false;
                }
            };
        }
    }
}
