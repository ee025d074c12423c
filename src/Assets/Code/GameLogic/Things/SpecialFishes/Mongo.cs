/*
 * Gives a fish up to three companions, picked up when it meets other fish, and steers toward them
 * like a boid during random movement. Confront fills empty slots on coin flips, and Miss clears
 * the matching general slot when that companion is lost. Outside the idle, killing and mating
 * states, RandomMovement sometimes blends the heading toward a companion. When no Parrotfish
 * companion is held, it samples visible objects for one every few seconds. A static offset shared
 * by all instances perturbs every look direction.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Assets.Code.GameLogic.Things.Extensions;
using UnityEngine;
using UnityEngine.Networking;
using Assets.Code.Things;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class Mongo : Dory
    {
        /// <summary>
        /// The two general slots take fish of this exact type or Parrotfish; _carpFriend takes only
        /// Parrotfish.
        /// </summary>
        private Fish _friend;
        private Fish _friend2;
        private Fish _carpFriend;
        /// <summary>
        /// Set once in Start to a value from 0 to 2; it scales how often the general companions are
        /// followed.
        /// </summary>
        float groupIntensity;
        float _lastTimeSearchedForFollowFish;
        /// <summary>
        /// Added to look directions, so the vector stays nonzero when two positions coincide,
        /// provided the offset itself is nonzero.
        /// </summary>
        private static Vector3 co = new Vector3(0.001f, 0, 0);

        public override void Miss(ActiveThing other)
        {
            if (other == _friend)
            {
                _friend = null;
            }
            if (other == _friend2)
            {
                _friend2 = null;
            }
            if (other == _carpFriend)
            {
                // random remove
                if (Random.value > 0.5f)
                {
                    _friend2 = null;
                }
            }
        }

        public override void Confront(ActiveThing other)
        {
            base.Confront(other);

            if (_friend == null)
            {
                // GetType equality matches only the exact runtime type, so subclasses and other
                // Dory kinds are not taken.
                if (other.GetType() == GetType() || other is Parrotfish)
                {
                    if (Random.value > 0.5f)
                    {
                        _friend = other as Fish;
                    }
                }
            }

            // Nothing excludes _friend here, so one fish met once can fill both slots.
            if (_friend2 == null)
            {
                if (other.GetType() == GetType() || other is Parrotfish)
                {
                    if (Random.value > 0.5f)
                    {
                        _friend2 = other as Fish;
                    }
                }
            }

            if (_carpFriend == null)
            {
                if (other is Parrotfish)
                {
                    if (Random.value > 0.5f)
                    {
                        _carpFriend = other as Fish;
                    }
                }
            }
        }
        private void FollowBoidLike(LivingEntity e, float strenght)
        {
            if (e != null)
            {
                // Unnormalized, so the value grows with distance. Below 0.25 the fish stops
                // swimming, which covers a companion that is behind or very close.
                float dot = Vector3.Dot(Forward, (e.Position - Position));
                float distance = Vector3.Distance(Position, e.Position);

                // Bands are in Scale units; with Scale 1, beyond 3.5 with Energy above 0.9 it
                // sprints toward the companion. Between 0.4 and 3.5, or farther with less energy,
                // it swims toward it without sprinting. Under 0.2 it turns away, and between 0.2
                // and 0.4 it keeps its heading.
                if (distance > 3.5f * Scale && Energy > 0.9f)
                {
                    TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.LookRotation(e.Position - Position + co), 0.5f * strenght);
                    IsSprinting = true;
                }
                else if (distance > 0.4f * Scale)
                {
                    TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.LookRotation(e.Position - Position + co), 0.5f * strenght);
                    IsSprinting = false;
                }
                else if (distance < 0.2f * Scale)
                {
                    TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.LookRotation(Position - e.Position + co), 0.5f * strenght); ;
                }

                // The alignment with the companion's facing is applied in every band, after the
                // seek or avoid step.
                TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.LookRotation(e.Forward*0.5f + co), 0.5f * strenght);

                if (dot < 0.25)
                {
                    IsSwimming = false;
                }
                else
                {
                    IsSwimming = true;
                }
            }
        }

        protected void SeekFollowFishLongDistance()
        {
            // Throttled to one search every 5 seconds while a Branch exists.
            if (Branch && Time.time - _lastTimeSearchedForFollowFish > 5)
            {
                _lastTimeSearchedForFollowFish = Time.time;

                var list = Branch.ObjectsVisible;
                // Three random samples, with repeats possible; a later Parrotfish sample
                // overwrites an earlier one.
                for (int i = 0; i < 3; i++)
                {
                    ActiveThing t = list[(Random.Range(0, list.Count))];
                    if (t == this) continue;

                    if (t is Parrotfish)
                    {
                        _carpFriend = t as Parrotfish;
                    }
                }
            }
        }

        protected override void RandomMovement(float ACTION = 1)
        {
            base.RandomMovement(ACTION);

            if (state != State.Idle && state != State.Killing && state != State.Mating)
            {
                if (Chance(20f * groupIntensity) && _friend)
                {
                    FollowBoidLike(_friend, 0.4f);
                }

                if (Chance(20f * groupIntensity) && _friend2)
                {
                    FollowBoidLike(_friend2, 0.4f);
                }

                if (_carpFriend)
                {
                    if (Chance(5))
                    {
                        // Followed on a fixed chance and with more than twice the blend strength
                        // of the general companions.
                        FollowBoidLike(_carpFriend, 0.9f);
                    }
                }
                else
                {
                    SeekFollowFishLongDistance();
                }
            }
            // Changes the static offset, so it affects every Mongo at once.
            if (Chance(0.1f))
                co = Random.insideUnitSphere/10f;
        }

        protected override void Start()
        {
            groupIntensity = Random.value * 2;
            base.Start();
        }
    }
}
