/*
 * Active ability that toggles whether the entity leads its group. If it already leads, leadership
 * passes to another member; when no other member exists, the group loses its leader and its
 * permanent-leader flag. Otherwise the entity takes leadership permanently. Each branch shows a
 * short notice only when the entity is the player's current creature.
 */
using Assets.Code.GameLogic.Things.Actions;
using Assets.Code.Generic;
using UnityEngine;

namespace Assets.Code.GameLogic.Things.Abilities.Extensions.Passives
{
    public class CallOfBrotherhood : Active {

        public GameObject GoAway;
        public GameObject Come;

        /// <summary>
        /// Fixed one-unit cooldown handed to the Active base.
        /// </summary>
        public override float Cooldown
        {
            get
            {
                return 1f;
            }
        }

        public override void Activate(LivingEntity e)
        {
            base.Activate(e);

            if (e.Group != null)
            {
                if (e.Group.Leader == e)
                {
                    if (e.Group.LivingEntityes.Count > 1)
                    {
                        // The loop does not break, so the last member other than e in enumeration
                        // order becomes leader.
                        foreach (LivingEntity living in e.Group.LivingEntityes)
                        {
                            if (living != e)
                            {
                                e.Group.Leader = living;
                            }
                        }
                    }
                    else
                    {
                        e.Group.Leader = null;
                        e.Group.PermanentLeader = false;
                    }

                    if (PlayerController.Instance != null && PlayerController.Instance.CurrentLivingEntity == e)
                    {
                        NotifyDialogue.ShowNotify("Gang: OFF", 1.5f);
                    }
                }
                else
                {
                    e.Group.Leader = e;
                    e.Group.PermanentLeader = true;

                    if (PlayerController.Instance != null && PlayerController.Instance.CurrentLivingEntity == e)
                    {
                        NotifyDialogue.ShowNotify("Gang: ON", 1.5f);
                    }
                }
            }
            else
            {
                if (PlayerController.Instance != null && PlayerController.Instance.CurrentLivingEntity == e)
                {
                    NotifyDialogue.ShowNotify("You don't have a gang.", 1.5f);
                }
            }
        }

        private void Call(LivingEntity livingEntity, GameObject come)
        {
            Bubble obj = GameObject.Instantiate(come).GetComponent<Bubble>();

            obj.velocity = livingEntity.transform.forward * 5;
            obj.transform.localScale = Vector3.zero;
            obj.transform.position = livingEntity.Position;
            obj.gameObject.SetActive(true);
        }
    }
}
