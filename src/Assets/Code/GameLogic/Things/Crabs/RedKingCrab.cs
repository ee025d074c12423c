/*
 * Implements a red crab that calls its group to arms. Whenever it deals or takes damage, every
 * eligible group member is set to kill the other party. Ungrouped red crabs it confronts are
 * gathered into a group that it leads.
 */
using UnityEngine;
using UnityEngine.Networking;
using Assets.Code.GameLogic.Things;
using Assets.Code.GameLogic.Things.Actions;
using Assets.Code.GameLogic.Things.Group;
using Assets.Code.GameLogic.Audio;
using Assets.Code.Generic;
using Assets.Code.Things;

namespace Assets.Code.GameLogic.Things.Crabs
{
    public class RedKingCrab : RedCrab
    {
        public override void DealDamage(ActiveThing thing, float damage, DamageType type)
        {
            base.DealDamage(thing, damage, type);
            // Passing the victim means the group also joins attacks that this crab starts.
            HelpFriendsPls(thing);
        }

        public override void TakeDamage(float damage, LivingEntity Attacker, DamageType type)
        {
            base.TakeDamage(damage, Attacker, type);
            HelpFriendsPls(Attacker);
        }

        /// <summary>
        /// Boss attackers are ignored. Members already killing something other than food, and
        /// externally controlled members, are left alone; members chasing food are redirected.
        /// </summary>
        protected override void HelpFriendsPls(IEatable Attacker)
        {
            if (Group != null)
            {
                if (Attacker is LivingEntity)
                {
                    if ((Attacker as LivingEntity).IsBoss)
                        return;
                }
                foreach (var livingEntity in Group.LivingEntityes)
                {
                    var l = livingEntity;

                    if (l == null || ((l.state == State.Killing && !(l.TargetToEat is Food)) || l.IsContolledExternaly))
                        continue;

                    l.state = State.Killing;
                    l.TargetToEat = Attacker;
                }
            }
        }

        public override void Confront(ActiveThing other)
        {
            base.Confront(other);

            if (other is RedCrab)
            {
                var tryGoAway = other as RedCrab;
                // Only red crabs without a group are gathered. With no group of its own, this crab
                // makes one with the other, sets itself as its permanent leader and sets its
                // density to 0.1. Otherwise it adds the other to its existing group.
                if (tryGoAway.Group == null)
                {
                    if (Group == null)
                    {
                        LivingEntityGroup.CreateGroup(tryGoAway, this);
                        Group.PermanentLeader = true;
                        Group.DensityIntensity = 0.1f;
                        Group.Leader = this;
                    }
                    else
                    {
                        Group.AddLivingEntity(tryGoAway);
                    }
                }
            }
        }
    }
}
