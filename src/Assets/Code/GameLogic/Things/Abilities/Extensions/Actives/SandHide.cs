/*
 * Camouflage for entities resting on sand. Activate toggles: it hides only when a short downward
 * raycast hits terrain whose sand amount at that point exceeds 0.3, and otherwise reveals an
 * entity that is already hidden. Hiding swaps each detail renderer to a camouflage material and
 * subscribes IncreaseInvisibility to OnUpdate, which fades the renderers out and reveals the
 * entity if it sprints or leaves the terrain. Show restores the base materials, unsubscribes and
 * plays the hide animation in reverse.
 */
namespace Assets.Code.GameLogic.Things.Abilities.Extensions.Actives
{
    using System;
    using System.Collections.ObjectModel;
    using UnityEngine;
    using UnityEngine.Rendering;

    using Assets.Code.GameLogic.Things.Extensions;
    using Assets.Code.Generic;

    public class SandHide : Active
    {
        public override float Cooldown { get { return 3; } }

        public override void Apply(LivingEntity e)
        {
            base.Apply(e);
            // Any damage taken breaks the disguise.
            e.OnTakeDamage += (f, thing, arg3) =>
            {
                if (e.Invisible) Show(e);
            };
        }

        public override void Activate(LivingEntity e)
        {
            // Uses are ignored while 0.1 seconds or more of cooldown remain, and the cooldown is
            // only restarted after this check passes.
            if (e.ActiveCooldown >= 0.1f)
                return;
            base.Activate(e);

            if (!e.Invisible)
            {
                RaycastHit hit;
                // The ray length is a third of the entity's scale, with mask 256.
                Physics.Raycast(e.Position, e.transform.up * -1, out hit, e.Scale / 3, 256);
                if (hit.collider != null)
                {
                    TerrainUtilities t = hit.collider.GetComponent<TerrainUtilities>();
                    if (t != null)
                    {
                        float s = t.GetSandAmount(hit.point);
                        if (s > 0.3f)
                        {
                            Hide(e);
                        }
                    }
                }
            }
            else
                Show(e);
        }

        private void IncreaseInvisibility(float deltaTime, LivingEntity e)
        {
            ReadOnlyCollection<DetailRenderer> l = e.GetDetailRenderers;
            for (int i = 0; i < l.Count; i++)
            {
                if (l[i].BaseMaterial != null)
                {
                    // Fade rises by a tenth of the frame time; starting from the -0.2 set in Hide,
                    // it passes 0.5 after 7 seconds, and the renderer is then switched off.
                    l[i].Renderer.material.SetFloat("_Fade", l[i].Renderer.material.GetFloat("_Fade") + (deltaTime / 10));
                    if (l[i].Renderer.material.GetFloat("_Fade") > 0.5f)
                    {
                        l[i].Renderer.enabled = false;
                    }
                }
            }


            if (e.IsSprinting) Show(e);
            // Range(0, 100) on ints yields 0 to 99, so roughly 4% of updates recheck the ground
            // and reveal the entity if the collider below has no TerrainUtilities.
            if (UnityEngine.Random.Range(0, 100) > 95)
            {
                RaycastHit hit;
                Physics.Raycast(e.Position, e.transform.up * -1, out hit, e.Scale / 3, 256);
                if (hit.collider != null)
                {

                    TerrainUtilities t = hit.collider.GetComponent<TerrainUtilities>();

                    if (t == null)
                    {
                        Show(e);
                    }
                }
            }
        }

        private void Hide(LivingEntity e)
        {
            ReadOnlyCollection<DetailRenderer> l = e.GetDetailRenderers;
            for (int i = 0; i < l.Count; i++)
            {
                if (l[i].BaseMaterial != null)
                {
                    l[i].Renderer.material = MaterialManager.GetCamoMat(l[i].BaseMaterial);
                    l[i].Renderer.material.SetFloat("_Fade", -0.2f);
                    l[i].Renderer.shadowCastingMode = ShadowCastingMode.Off;
                }
            }

            GFX.Instance.Spawn("Sand", e.transform.position, Quaternion.LookRotation(-e.Forward + Vector3.up));

            e.Invisible = true;
            // Subscribed with the same method group that Show removes, so the handler comes off
            // cleanly.
            e.OnUpdate += IncreaseInvisibility;

            e.Animation["Hide"].time = 0;
            e.Animation["Hide"].speed = 1;
            e.Animation.Blend("Hide");
        }

        private void Show(LivingEntity e)
        {
            ReadOnlyCollection<DetailRenderer> l = e.GetDetailRenderers;
            for (int i = 0; i < l.Count; i++)
            {
                if (l[i].BaseMaterial != null)
                {
                    l[i].Renderer.enabled = true;
                    l[i].Renderer.material = l[i].BaseMaterial;
                    l[i].Renderer.shadowCastingMode = ShadowCastingMode.On;
                }
            }

            e.Invisible = false;
            e.OnUpdate -= IncreaseInvisibility;

            // Playing from 1.15 at speed -1 runs the hide animation backwards; one second later
            // its weight and time are reset, skipping entities destroyed in between.
            e.Animation["Hide"].time = 1.15f;
            e.Animation["Hide"].speed = -1;
            e.Animation.Blend("Hide");
            RunOnUnity.RunDelayed(1,()=>
            {
                if(e != null)
                {
                    e.Animation.Blend("Hide",0);
                    e.Animation["Hide"].time = 0;
                }
            });
        }
    }
}
