/*
 * Makes the carp a filter feeder that only eats what it can swallow whole. Unless it is near
 * terrain or fighting, RandomMovement pitches it toward 10 degrees. FindFoodDM picks the first
 * suitable Food in view. Food is approached gently through EatTargetChilling and
 * FinalEatingBehaviour, while other prey gets a slow approach and then a charge. goingIn marks the
 * charge and StartHunting clears it; one delayed callback held in c drops the hunt two seconds
 * later unless the target was bitten. DealDamage on a SwampHiddenFood sets IsFiltering, which
 * UpdateSwimAnim turns into the ground-eating animation and particles until a random roll clears
 * it.
 */
using Assets.Code.Things;
using Assets.Code.Things.Foods;
using DigitalSalmon.Extensions;
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;
using System;
using Assets.Code.GameLogic.Things.Foods;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
	

    public class Carp : Assets.Code.Things.Fish
    {
        /// <summary>
        /// True once the carp commits to charging its current target; cleared by StartHunting.
        /// </summary>
        bool goingIn;
        bool finishing;
        /// <summary>
        /// Holds the pending two-second give-up callback, so only one is scheduled at a time.
        /// </summary>
        Coroutine c;

       

        public List<ParticleSystem> FilteringParticleSystems;
        /// <summary>
        /// When true, RandomMovement leaves the carp's pitch alone.
        /// </summary>
        public bool IsCloseToTerrain;
        /// <summary>
        /// Set by DealDamage on swamp food and cleared at random in UpdateSwimAnim; drives the
        /// filtering animation and particles.
        /// </summary>
        public bool IsFiltering;

        protected override void Start()
        {
            base.Start();

            // Restricts EatGround to the mouth's parent transform and puts it on layer 1, so it
            // plays over the body's swimming.
            Animation["EatGround"].AddMixingTransform(_eater.transform.parent);
            Animation["EatGround"].layer = 1;
        }

        public override void StartHunting(IEatable t)
        {
            base.StartHunting(t);

            // Each new hunt starts with the slow approach rather than a charge.
            goingIn = false;
        }
        public override bool CanEatThisTing(ActiveThing thing)
        {
            // Both the whole-swallow test and the base rule must pass.
            return CanBeSwallowedWhole(thing) && base.CanEatThisTing(thing);
        }

        protected override void RandomMovement(float ACTION = 1)
        {
            base.RandomMovement(ACTION);

            // Idle carp occasionally switch to seeking food on their own.
            if (Chance(5) && state == State.Idle)
            {
                state = State.SeekingFood;
            }

            if(state != State.Attacking && state != State.Killing && !IsCloseToTerrain)
            {
                var euler = TargetRotation.eulerAngles;

                // Moves halfway toward a 10 degree pitch with the same yaw on each call, so
                // repeated calls converge on it.
                TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.Euler(10, euler.y, euler.z), 0.5f);
            }
        }

        protected override void DoIdle()
        {
            IsSprinting = false;
            // The checks below run in order and the last matching roll wins: low energy stops
            // swimming, an Activity-scaled roll can restart it, and a final roll can stop it
            // again.
            RandomMovement(1);

            if (Energy < 0.5f)
                IsSwimming = false;

            if (Chance(2 * Activity))
            {
                IsSwimming = true;
            }

            if (Chance(5))
            {
                IsSwimming = false;
            }
        }

        protected override void UpdateSwimAnim()
        {
            base.UpdateSwimAnim();

            if (IsFiltering && MediumDetail)
            {
                // Filtering ends on about 1 percent of updates, so it lasts roughly 100 updates on
                // average.
                if(UnityEngine.Random.value < 0.01f)
                {
                    IsFiltering = false;
                }

                Animation.Blend("EatGround", 1f);

                for (int i = 0; i < FilteringParticleSystems.Count; i++)
                {
                    // Particles start only at high detail, but the else branch stops them whenever
                    // filtering is off or detail drops below medium.
                    if (FilteringParticleSystems[i].isStopped && HighDetail)
                    {
                        FilteringParticleSystems[i].Play();
                    }
                }
            }
            else
            {
                Animation.Blend("EatGround", 0f);

                for (int i = 0; i < FilteringParticleSystems.Count; i++)
                {
                    if (FilteringParticleSystems[i].isPlaying)
                    {
                        FilteringParticleSystems[i].Stop();
                    }
                }
            }
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();

            if (CustomNetworkManager.IsClient || CustomNetworkManager.IsServer)
            {
                if (!hasAuthority)
                    return;
            }

            if (Dead)
                return;
        }

        protected override void DodgeObtacle()
        {
            // Attacking raises these to 40 and 65 degrees; killing lowers them to 2 and 20.
            float chance = 10;
            float angle = 40;

            if (state == State.Attacking)
            {
                chance += 30;
                angle += 25;
            }
            else if (state == State.Killing)
            {
                chance -= 8;
                angle -= 20;
            }

            if (Chance(chance))
            {
                RaycastHit hit;
                // The probe length grows with size and speed; for example, Scale 2 and Magnitude 1
                // give 1.5*2 + 1 + 1 = 5 units.
                float distance = 1.5f * Scale + 1 + Magnitude;

                if (state == State.Killing && TargetToEat != null)
                {
                    // While killing, the probe ends at 90 percent of the distance to the target,
                    // so it stops short of the target.
                    distance = Vector3.Distance(Position, TargetToEat.Position) * 0.9f;
                }

                if (Physics.Raycast(new Ray(Position, Forward + Upward * 0.3f), out hit, distance, 256))
                {
                    var hitNormal = hit.normal;
                    // Two turns of up to angle degrees each toward facing along the hit normal,
                    // away from the surface, first with up and then with down as the up hint.
                    TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(hitNormal, Vector3.up), angle);
                    TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(hitNormal, Vector3.down), angle);
                }
            }
        }

        /// <summary>
        /// Scans the view in order and hunts the first Food that qualifies. The preferred food type
        /// is taken at once, before the sardine, armour and line-of-sight checks.
        /// </summary>
        protected override void FindFoodDM()
        {
            for (int i = 0; i < View.thingsIn.Count; i++)
            {
                var food = View.thingsIn[i] as Assets.Code.Things.Food;

                if (food == null)
                    continue;

                if(food.GetType() == PrefFoodType)
                {
                    StartHunting(food);
                    break;
                }

                // Live sardines are ignored; dead ones remain eligible.
                if (food is Sardine && !food.Dead)
                    continue;

                // Plate-skinned food is skipped unless the mouth is a beak.
                if(food.Skin == ActiveThing.SkinType.Plate && Mouth != MouthType.Beak)
                {
                    continue;
                }

                var dir = food.Position - Position;

                var d = dir.magnitude;

                RaycastHit hit;
                // Food is skipped when a vision-blocking collider lies within 80 percent of the
                // distance to it.
                if (Physics.Raycast(new Ray(Position, dir.normalized), out hit, d * 0.8f, (int)GameConfig.Asset.BlockVisionLayerMask))
                    continue;

                StartHunting(food);
                break;
            }
        }

        /// <summary>
        /// Left empty, so the carp does no long-range food search.
        /// </summary>
        protected override void SeekFoodLongDistance()
        {
        }

        protected override void EatTarget()
        {
            if (TargetToEat != null && TargetToEat.GetRigidbody != null)
            {
                // Food-type targets, and anything already bitten, take the gentle approach instead
                // of the charge below.
                if (TargetToEat is SimpleFood || TargetToEat is Assets.Code.Things.Food || BittenInto == TargetToEat)
                {
                    EatTargetChilling();
                    return;
                }

                var dir = TargetToEat.Position - Position;
                float d = dir.magnitude;
                float currentAngle = Vector3.Angle(Forward, TargetToEat.Position - Position);


                // Until within 3 units and 30 degrees, the carp drifts: no sprint, swimming on a
                // roll, and on half the calls a turn at a fifth of its rotation speed.
                if (d > 3 || currentAngle > 30)
                {
                    IsSprinting = false;
                    IsSwimming = Chance(60);

                    if (Chance(50))
                    {
                        TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(dir, Vector3.up), FixedRoatationSpeed() / 5);
                    }
                }


                // The charge starts only when close and nearly full of energy, and it schedules
                // the give-up callback at most once.
                if (d < 3 && Energy > 0.9f && !goingIn)
                {
                    goingIn = true;

                    if (c == null)
                    {
                        // After two seconds, drop the hunt unless the target is what was bitten;
                        // the this != null check skips a component Unity has destroyed.
                        c = RunOnUnity.RunDelayed(2, () =>
                        {
                            if (this != null)
                            {
                                if (TargetToEat != null)
                                {
                                    if (BittenInto != TargetToEat)
                                    {
                                        StopHunting(TargetToEat);
                                    }
                                }
                            }

                            // Clearing c lets a later charge schedule another callback.
                            c = null;
                        });
                    }
                    

                }

                if (goingIn)
                {
                    // Starts the consume action if there is none, or if it is inactive and nothing
                    // is bitten.
                    if (Action == null || (!Action.gameObject.activeSelf && BittenInto == null))
                    {
                        Cast(ConsumeAction);
                    }


                    // Leads the target by its velocity times d / 15; a target moving 5 units per
                    // second at distance 3 is led by 1 unit.
                    TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(dir + TargetToEat.GetRigidbody.velocity * d / 15, Upward), FixedRoatationSpeed());

                    IsSprinting = true;
                    IsSwimming = true;
                }


                if (_eater.thingsIn.Contains(TargetToEat))
                {
                    if(Action != null)
                    Cast(ConsumeAction, false);
                }
            }
        }

        public override void DealDamage(ActiveThing thing, float damage, DamageType type = DamageType.Normal)
        {
            base.DealDamage(thing, damage, type);

            // Hitting swamp hidden food starts the filtering animation.
            if(thing is SwampHiddenFood)
            {
                IsFiltering = true;
            }
        }

        /// <summary>
        /// Gentle food approach: swim only when facing the food and farther than one Scale, turn
        /// toward it, then hand off to FinalEatingBehaviour with a 35 degree attack angle.
        /// </summary>
        void EatTargetChilling()
        {
            if (TargetToEat == null) return;

            IsSprinting = false;

            var dir = TargetToEat.Position - Position;
            float d = dir.magnitude;

            // dir is not normalised, so this dot product grows with distance and the 0.9 threshold
            // is easier to pass when far away.
            if (Vector3.Dot(Forward, dir) < 0.9f)
            {
                IsSwimming = false;
            }
            else if (d > Scale)
            {
                IsSwimming = true;
            }

            var f2 = (TargetToEat as Assets.Code.Things.Food);

            RaycastHit hit;
            // A rare line-of-sight check abandons food hidden behind vision-blocking geometry.
            if (Chance(1) && Physics.Raycast(new Ray(Position, dir.normalized), out hit, d * 0.8f, (int)GameConfig.Asset.BlockVisionLayerMask))
            {
                StopHunting(TargetToEat);
                return;
            }

            var currentAngle = Vector3.Angle(Forward, dir);

            TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(dir, Vector3.up), RoatationSpeed());
            FinalEatingBehaviour(f2, d, currentAngle, 35);
        }

        protected override void FinalEatingBehaviour(Assets.Code.Things.Food food, float distance, float currentAngle, float attackangle)
        {
            // attack is true while an Action exists and its GameObject is active.
            bool attack = !(Action == null || !Action.gameObject.activeSelf);
            // The target can be sucked in if it is small enough to swallow whole, is simple or
            // floating food, or is flagged for suction in the current game mode.
            bool sucked = CanBeSwallowedWhole(TargetToEat as ActiveThing) || TargetToEat is SimpleFood || TargetToEat is PassiveFloater
                || (food != null && (UI.Settings.Gameplay.GM == UI.Settings.Gameplay.Mode.Survival ? food.CanBeSuckedInSurvival : food.CanBeSuckedIn));

            // For the player's mother, Range(0, 100) yields 0..99, so 91..99 forces the
            // non-suction branch on about 9 percent of calls.
            if(IsMotherOfPlayer && UnityEngine.Random.Range(0, 100) > 90)
            {
                sucked = false;
            }

            float successChance = 100;

            // Because the roll is 0..99, Easy passes 50 of 100 rolls, Normal 66, and other
            // difficulties all 100.
            if (UI.Settings.Gameplay.Diff == UI.Settings.Gameplay.Difficult.Easy)
            {
                successChance *= 0.5f;
            }
            else if (UI.Settings.Gameplay.Diff == UI.Settings.Gameplay.Difficult.Normal)
            {
                successChance *= 0.66f;
            }

            if (UnityEngine.Random.Range(0, 100) < successChance)
            {
                // Acting requires being within 2.3 Scale, and either within twice the attack angle
                // or passing a Chance(10) roll.
                if (distance < 2.3f * Scale)
                {
                    if (currentAngle < attackangle * 2 || Chance(10))
                    {
                        // With no active action, a roll weighted by AttackSpeed and Skill casts
                        // consume or damage depending on sucked; otherwise the false casts run if
                        // the target is in the eater or on a roll.
                        if (!attack && Chance(60 * AttackSpeed * Skill))
                        {
                            if (sucked)
                            {
                                Cast(DamageAction, false);
                                Cast(ConsumeAction);
                            }
                            else
                            {
                                Cast(DamageAction);
                                Cast(ConsumeAction, false);
                            }
                        }
                        else if (_eater.thingsIn.Contains(TargetToEat) || Chance(40))
                        {
                            Cast(DamageAction, false);
                            Cast(ConsumeAction, false);
                        }
                    }
                }

                // An already active action with the target inside the eater also gets both false
                // casts.
                if (attack && _eater.thingsIn.Contains(TargetToEat))
                {
                    Cast(DamageAction, false);
                    Cast(ConsumeAction, false);
                }
            }
        }
    }
}
