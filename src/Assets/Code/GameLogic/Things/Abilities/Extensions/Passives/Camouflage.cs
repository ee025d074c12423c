/*
 * Passive camouflage: PassiveValue rises while the entity rests close to surfaces on two axes and
 * drains while it swims, and dealing or taking damage zeroes it. Every fixed step, the value
 * drives the _Fade shader value on the detail renderers. Crossing 0.5 toggles Invisible and hides
 * or shows the eyes.
 */
using Assets.Code.Things.Extensions;
using Assets.Code.GameLogic.Things.Extensions;
using System.Collections.ObjectModel;
using UnityEngine;
using Assets.Code.Things;

namespace Assets.Code.GameLogic.Things.Abilities.Extensions.Passives
{
    public class Camouflage : Passive {

        public Camouflage()
        {
        }

        public override void Apply(LivingEntity e)
        {
            base.Apply(e);

            e.OnDealDamage += delegate (ActiveThing thing, float f, LivingEntity.DamageType dd)
            {
                e.PassiveValue -= 0.3f;
            };

            e.OnTakeDamage += delegate (float f, ActiveThing thing, LivingEntity.DamageType dd)
            {
                e.PassiveValue -= 0.3f;
            };

            bool materialsCreated = false;

            ReadOnlyCollection<DetailRenderer> renderers = e.GetDetailRenderers;

            // Subscribed after the −0.3 handlers and run in subscription order, so damage leaves
            // PassiveValue at zero.
            e.OnDealDamage += delegate (ActiveThing thing, float f, LivingEntity.DamageType dd)
            {
                e.PassiveValue = 0;
            };

            e.OnTakeDamage += delegate (float thing, ActiveThing f, LivingEntity.DamageType dd)
            {
                e.PassiveValue = 0;
            };

            e.OnFixedUpdate += delegate (float dt) {

                if (e.IsSwimming)
                {
                    // Drains by 1/2 per second while swimming, so a value of 1 reaches 0 in 2
                    // seconds.
                    e.PassiveValue -= dt / 2f;
                }
                else
                {
                    // Needs a hit within 1 unit along up or down and along right or left, each
                    // against layer mask 256, so surfaces must be close on two perpendicular axes;
                    // when they are, the value charges by 1 per second.
                    if ((Physics.Raycast(e.Position, e.transform.up, 1, 256) || Physics.Raycast(e.Position, -e.transform.up, 1, 256)) && (Physics.Raycast(e.Position, e.transform.right, 1, 256) || Physics.Raycast(e.Position, -e.transform.right, 1, 256)))
                    {
                        e.PassiveValue += dt;
                    }
                }

                if (!materialsCreated)
                {
                    materialsCreated = true;
                    // The renderer list is read once more on the first step and then kept.
                    renderers = e.GetDetailRenderers;
                }

                for (int i = 0; i < renderers.Count; i++)
                {
                    // Particle renderers and renderers with no base material are left untouched.
                    if (renderers[i].Renderer is ParticleSystemRenderer || renderers[i].BaseMaterial == null)
                    {
                        continue;
                    }

                    if (renderers[i].BaseMaterial != null)
                    {
                        // (v − 0.1)·1.1: a value of 0.5 gives 0.44 and 1 gives 0.99; PassiveValue
                        // is not clamped in this file.
                        renderers[i].Renderer.material.SetFloat("_Fade", (e.PassiveValue - 0.1f) * 1.1f);
                    }
                }

                // At exactly 0.5, this block hides the eyes and the next block shows them again in
                // the same step.
                if (e.PassiveValue >= 0.5f && !e.Invisible)
                {
                    e.Invisible = true;

                    ReadOnlyCollection<Eye> eyes = e.GetEyes;
                    for (int i = 0; i < eyes.Count; i++)
                    {
                        (eyes[i]).gameObject.SetActive(false);
                    }
                }

                if (e.Invisible && e.PassiveValue <= 0.5f)
                {
                    e.Invisible = false;

                    ReadOnlyCollection<Eye> eyes = e.GetEyes;
                    for (int i = 0; i < eyes.Count; i++)
                    {
                        (eyes[i]).gameObject.SetActive(true);
                    }
                }
            };
        }
    }
}
