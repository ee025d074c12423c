/*
 * Predator is the shared hunting behaviour for predatory fish, built on top of Fish. Targets come
 * from three places: a throttled random sample of the branch's visible objects, a scan of the
 * nearby View, and collisions or confrontations. Taking damage or dealing it to a non-food target
 * makes group members hunt the same target. Casting a Damage action makes nearby fish that fear
 * this one flee. Group members stay near their leader: they refuse new hunts when more than 5
 * units from it, and may drop a hunt beyond 25. Confront and Miss keep Food.PredatorsAround in
 * step with what this predator currently sees.
 */
using System;
using System.Collections.Generic;
using Assets.Code.GameLogic.Things.Actions;
using Assets.Code.GameLogic.Things.Foods;
using Assets.Code.GameLogic.UI.Settings;
using Assets.Code.Things;
using Assets.Code.Things.Foods;
using DigitalSalmon;
using UnityEngine;
using UnityEngine.Networking;
using XInputDotNetPure;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public abstract class Predator : Fish
    {

        /// <summary>
        /// Bumph and SeaUrchin are never edible to any predator that defers to this rule;
        /// everything else is left to Fish.
        /// </summary>
        public override bool CanEatThisTing(ActiveThing thing)
        {
            if(thing is Bumph || thing is SeaUrchin)
            {
                return false;
            }
            return base.CanEatThisTing(thing);
        }

        protected override void SeekFoodLongDistance()
        {
            // The search runs at most once per second, only at medium detail, and only while there
            // is no target and a Branch exists.
            if(_mediumDetail && TargetToEat == null && Branch != null && Time.time - timeLastFarsearched > 1)
            {
                timeLastFarsearched = Time.time;
                float minSqrDist = 99999;
                float maxExpValue = 0;
                List<ActiveThing> objectsVisible = Branch.ObjectsVisible;
                // Picks are random and may repeat. The count is 3 + 5 × Scale, so Scale 1 gives 8
                // picks and Scale 0.5 gives 6.
                for(int i = 0; i < 3 + 5 * Scale && objectsVisible.Count > 0; i++)
                {
                    var thing = objectsVisible[Random.Range(0, objectsVisible.Count)];
                    if(thing == this || thing.Invisible)
                    {
                        continue;
                    }
                    if(CanEatThisTing(thing))
                    {
                        float expValue = thing.GetExpValue();
                        // The test reduces to expValue > 30 × required exp. With a required exp of
                        // 10, a target must be worth more than 300.
                        if(0.005f * expValue > GetRequiredExp() * 0.15f)
                        {
                            float sqrDist = Vector3.SqrMagnitude(thing.Position - Position);
                            // minSqrDist stays at 99999, which limits candidates to about 316
                            // units away; among those, the highest experience value wins.
                            if(sqrDist < minSqrDist && expValue > maxExpValue)
                            {
                                maxExpValue = expValue;
                                TargetToEat = thing;
                            }
                        }
                    }
                }
                if(TargetToEat != null)
                {
                    StartHunting(TargetToEat);
                }
            }
        }

        protected override void Start()
        {
            base.Start();
            // Registered after base.Start. Each Damage cast sends every other fish in View that
            // fears this predator into Escaping, with this as the thing to escape.
            OnCast += delegate(ThingAction.Type type, bool b)
            {
                if(type == ThingAction.Type.Damage)
                {
                    for(int i = 0; i < View.thingsIn.Count; i++)
                    {
                        Fish fish = View.thingsIn[i] as Fish;
                        if(fish != null && fish != this && fish.ShouldGetScared(this))
                        {
                            fish.state = State.Escaping;
                            fish.TargetToEscape = this;
                        }
                    }
                }
            };
        }

        public override void TakeDamage(float damage, LivingEntity Attacker, DamageType type)
        {
            // Damage is applied by the base first. A missing attacker or self-damage then stops
            // here, so neither rallies the group nor starts a hunt.
            base.TakeDamage(damage, Attacker, type);
            if(!Attacker || Attacker == this)
                return;
            HelpFriendsPls(Attacker);

            // The attacker is chased back when it is at most 1.5 times this fish's scale or has
            // less health. For example, at Scale 1 an attacker of scale 2 with more health is not
            // chased, though the group is still called on.
            if(Attacker.Scale <= Scale * 1.5f || Attacker.Health < Health)
            {
                StartHunting(Attacker);
            }
        }

        public override void DealDamage(ActiveThing thing, float damage, DamageType type = DamageType.Normal)
        {
            base.DealDamage(thing, damage, type);
            // Only hits on non-food targets pull the group in, so feeding never rallies friends.
            if(!(thing is Food))
            {
                HelpFriendsPls(thing);
            }
            
        }

        /// <summary>
        /// Does nothing without a group or against a boss. Otherwise each other member starts
        /// hunting the attacker, except that a member already Killing a non-food target keeps its
        /// own prey whenever Chance(30) succeeds.
        /// </summary>
        protected virtual void HelpFriendsPls(ActiveThing Attacker)
        {
            if(Group != null)
            {
                if(Attacker is LivingEntity && (Attacker as LivingEntity).IsBoss)
                {
                    return;
                }

                foreach(var e in Group.LivingEntityes)
                {
                    if(e == null || e == this || (e.state == State.Killing && (!(e.TargetToEat is Food) && Chance(30)) ))
                    {
                        continue;
                    }
                    e.StartHunting(Attacker);
                }
            }
        }

        protected override void FindTargetToEat()
        {
            base.FindTargetToEat();
            // A Bumph chosen by the base search is discarded, so the View scan below can replace
            // it.
            if(TargetToEat is Bumph)
            {
                TargetToEat = null;
            }
            // maxExp starts at 0, so entities worth 0 or less are never picked. On equal values
            // the first one in View wins.
            float maxExp = 0;
            IEatable bestFood = null;
            if(TargetToEat == null)
            {
                for(int i = 0; i < View.thingsIn.Count; i++)
                {
                    LivingEntity ent = View.thingsIn[i] as LivingEntity;
                    if(ent && CanEatThisTing(ent))
                    {
                        float expValue = ent.GetExpValue();
                        if(expValue > maxExp)
                        {
                            bestFood = ent;
                            maxExp = expValue;
                        }
                    }
                }
            }
            if(bestFood != null)
            {
                StartHunting(bestFood);
            }
        }

        public override void Confront(ActiveThing other)
        {
            // While seeking food, an edible living entity is hunted at once and the base Confront
            // is skipped for it.
            if(state == State.SeekingFood)
            {
                LivingEntity entity = other as LivingEntity;
                if(CanEatThisTing(entity))
                {
                    StartHunting(entity);
                    return;
                }
            }

            base.Confront(other);
            if(other is Food)
            {
                Food food = other as Food;
                // Added here and removed in Miss, so the set tracks predators that currently see
                // this food.
                food.PredatorsAround.Add(this);
                if(state == State.SeekingFood && CanEatThisTing(other))
                {
                    if(other is Sardine)
                    {
                        return;
                    }

                    // A predator in the same group as the player's current entity never starts
                    // hunting food through this path.
                    if(PlayerController.Instance != null && PlayerController.Instance.CurrentLivingEntity != null && PlayerController.Instance.CurrentLivingEntity.Group != null && PlayerController.Instance.CurrentLivingEntity.Group == Group)
                    {
                        return;
                    }

                    // This reduces to exp value > 20 × required exp, a lower bar than the 30× used
                    // by the long-distance search.
                    if (0.005f * other.GetExpValue() > GetRequiredExp() * 0.1f)
                    {
                        StartHunting(other);
                    }
                }
            }
        }

        public override void Miss(ActiveThing other)
        {
            base.Miss(other);
            if(other is Food)
            {
                Food food = other as Food;
                food.PredatorsAround.Remove(this);
            }
        }

        public override void StartHunting(IEatable t)
        {
            // A member more than 5 units from its leader ignores every new target; leaders and
            // fish without a group always proceed. The target's OnGotTargeted event fires before
            // the hunt begins.
            if(Group != null && Group.Leader != null && Group.Leader != this && Vector3.Distance(Position, Group.Leader.Position) > 5)
            {
                return;
            }
            if(t is LivingEntity)
            {
                LivingEntity loresOnPoint = (t as LivingEntity);
                if(loresOnPoint.OnGotTargeted != null)
                {
                    loresOnPoint.OnGotTargeted((LivingEntity) this);
                }
            }
            base.StartHunting(t);
        }

        protected override void EatTarget()
        {
            // Outside Halloween mode, a member more than 25 units from its leader drops its target
            // when Chance(10) succeeds. base.EatTarget still runs afterwards.
            if(Gameplay.GM != Gameplay.Mode.Halloween && Chance(10) && Group != null && Group.Leader != null && Group.Leader != this && Vector3.Distance(Position, Group.Leader.Position) > 25)
            {
                StopHunting(TargetToEat);
            }

            base.EatTarget();
        }

        protected override void OnCollisionEnter(Collision collision)
        {
            base.OnCollisionEnter(collision);
            if(collision.rigidbody)
            {
                LivingEntity entity = collision.rigidbody.GetComponent<LivingEntity>();
                if(entity && CanEatThisTing(entity))
                {
                    StartHunting(entity);
                }
            }
        }

        public override bool ShouldGetScared(LivingEntity other)
        {
            if(other == null)
            {
                return false;
            }
            bool f = base.ShouldGetScared(other);
            // By operator precedence this is (a smaller Predator) or (the preferred food type).
            // Either one overrides the base answer with false; a null other is ruled out above.
            if(other is Predator && other.Scale < Scale || other.GetType() == PrefFoodType)
            {
                return false;
            }
            return f;
        }

        /// <summary>
        /// While Killing, a red line is drawn to the current target. OnDrawGizmos below draws the
        /// same line whether or not the object is selected.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            if(state == State.Killing)
            {
                Gizmos.color = Color.red;
                if(TargetToEat != null)
                {
                    Gizmos.DrawLine(Position, TargetToEat.Position);
                }
            }
        }

        protected override void OnDrawGizmos()
        {
            base.OnDrawGizmos();
            if(state == State.Killing)
            {
                Gizmos.color = Color.red;
                if(TargetToEat != null)
                {
                    Gizmos.DrawLine(Position, TargetToEat.Position);
                }
            }
        }

        #region UNET
        private void UNetVersion() {}

        /// <summary>
        /// No predator-level state is sent, so the result is whatever the base reports.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool flgRet = false;
            bool flg = base.OnSerialize(writer, forceAll);
            return flgRet | flg;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
        }
        #endregion
    }
}
