/*
 * Spawns an offspring of PrefabToSpawn at the entity's position, paid for in experience, and
 * gathers parent and offspring into a group that the parent leads permanently.
 */
using Assets.Code.GameLogic.Things.Group;
using Assets.Code.Maps;
using UnityEngine;

namespace Assets.Code.GameLogic.Things.Abilities.Extensions.Actives
{
    public class Pop : Active
    {
        public LivingEntity PrefabToSpawn;

        public override float Cooldown { get { return 0.5f; } }

        public override void Activate(LivingEntity e)
        {
            base.Activate(e);
            bool okay = false;
            // The cost is exp(25) = 0.0125 experience; without that much, a level of 2 or more is
            // traded down and experience is set to 0.0125 below the new level's requirement.
            if (e.Experience > exp(25))
            {
                e.Experience -= exp(25);
                okay = true;
            }
            else if (e.Level >= 2)
            {
                e.Level--;
                e.Experience = e.GetRequiredExp() - exp(25);
                okay = true;
            }

            // Entities not driven externally spawn regardless of the cost check.
            if (!e.IsContolledExternaly) okay = true;

            if (okay)
            {
                LivingEntity l = NpcGenerator.SpawnFinal(PrefabToSpawn, e.transform.position, true);
                if (e.Group == null)
                {
                    LivingEntityGroup.CreateGroup(e, l);
                    e.Group.PermanentLeader = true;
                    e.Group.DensityIntensity = 0.1f;
                    e.Group.Leader = e;
                }
                else
                {
                    e.Group.AddLivingEntity(l);
                    // Density grows by 0.1 per member, so a group of four gets 0.4.
                    e.Group.Density = e.Group.LivingEntityes.Count * (0.1f);
                }

                l.Scale = l.MinSize;
            }
            else
                if (PlayerController.Instance != null && PlayerController.Instance.CurrentLivingEntity == e)
                NotifyDialogue.ShowNotify("You don't have enough experience.",1.5f);
        }

        public static float exp(int i) { return i / 2000f; }
    }
}
