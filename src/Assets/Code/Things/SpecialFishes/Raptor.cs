/*
 * Raptor is a predator that keeps followers near their group and hunts by closing in and then
 * lunging. StayWithGroup turns a non-leader toward the group when it drifts more than 2 units from
 * the center or sits nearer the point behind the leader than the one ahead. Outside Halloween
 * mode, EatTarget aims ahead of the target and turns gradually, then commits to a sprinting lunge.
 * A one-second delayed callback ends the lunge and drops the target if no bite landed. EatTarget
 * and that callback share goingIn and stopHuntingRoutine.
 */
using Assets.Code.GameLogic.Things.SpecialFishes;
using Assets.Code.GameLogic.UI.Settings;
using Assets.Code.Things;
using DigitalSalmon.Extensions;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace Assets.Code.Things.SpecialFishes
{
    public class Raptor : Predator
    {
        /// <summary>
        /// Set when a lunge starts and cleared only by the delayed callback, so a new lunge cannot
        /// start while one is running.
        /// </summary>
        private bool goingIn;
        private bool finishing;
        /// <summary>
        /// Holds the pending delayed callback so only one is scheduled at a time.
        /// </summary>
        private Coroutine stopHuntingRoutine;

        protected override void StayWithGroup()
        {
            if(state == State.Killing || state == State.Idle)
            {
                return;
            }
            if(Group.Leader == this || Group.Leader == null)
            {
                return;
            }

            bool right = false;
            float dist = Vector3.Distance(Position, Group.Center);
            if(dist > 2)
            {
                right = true;
                IsSwimming = true;
            }
            else
            {
                IsSwimming = false;
            }
            // Within 2 units, the fish still turns if it is nearer Leader.Position - Forward than
            // Leader.Position + Forward.
            if(!right && Vector3.Distance(Position, Group.Leader.Position + Group.Leader.Forward) > Vector3.Distance(Position, Group.Leader.Position - Group.Leader.Forward))
            {
                right = true;
            }

            if(right)
            {
                // The turn is capped at 30 degrees per call and heads for the group center offset
                // by the group direction.
                TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(Group.Center + Group.Direction - Position), 30);
            }
        }

        protected override void EatTarget()
        {
            if(Gameplay.GM == Gameplay.Mode.Halloween)
            {
                base.EatTarget();
                return;
            }
            if(TargetToEat != null && TargetToEat.GetRigidbody != null)
            {
                if(Chance(3) && !CheckVisibilityRaycast(TargetToEat))
                {
                    StopHunting(TargetToEat);
                    return;
                }
                // Leads the target by half a second of its velocity, so a target moving at (4,0,0)
                // is aimed 2 units ahead.
                Vector3 targetPos = TargetToEat.Position + TargetToEat.GetRigidbody.velocity * 0.5f;
                Vector3 dir = targetPos - Position;
                float magnitude = dir.magnitude;

                // Food, the thing already bitten into, or anything within 2 * Scale is left to the
                // base behaviour.
                if(TargetToEat is Food || BittenInto == (ActiveThing)TargetToEat || magnitude < 2 * Scale)
                {
                    base.EatTarget();
                    return;
                }

                float dirAngle = Vector3.Angle(Forward, dir);

                // Beyond 5 + 3 * Scale (8 at Scale 1) or more than 5 degrees off, the fish drops
                // the sprint and turns at a third of its rotation speed.
                if(magnitude > 5 + 3 * Scale || dirAngle > 5)
                {
                    IsSprinting = false;

                     if(Chance(50))
                    {
                        IsSwimming = magnitude > 5 && dirAngle < 30;
                    }
                    else if(dirAngle > 30)
                    {
                        IsSwimming = false;
                    }

                    if(Chance(50) || dirAngle > 5)
                    {
                        TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(dir, Vector3.up), FixedRoatationSpeed() / 3);
                    }
                }

                // A lunge needs the target in range, energy above 0.9 and the fish aligned within
                // 5 degrees.
                if(magnitude < 5 + 3 * Scale && Energy > 0.9f && !goingIn && dirAngle < 5)
                {
                    goingIn = true;
                    TargetRotation = Quaternion.LookRotation(dir, Vector3.up);
                    if(stopHuntingRoutine == null)
                    {
                        stopHuntingRoutine = RunOnUnity.RunDelayed(1, delegate
                        {
                            // this != null catches a Raptor destroyed during the one-second wait.
                            if(this != null && TargetToEat != null && (object)BittenInto != TargetToEat)
                            {
                                StopHunting(TargetToEat);
                            }
                            stopHuntingRoutine = null;
                            goingIn = false;
                        });
                    }
                }

                if(goingIn)
                {
                    // During the lunge the lead grows with distance, so at 10 units the aim is one
                    // full second of velocity ahead.
                    dir = TargetToEat.Position + TargetToEat.GetRigidbody.velocity / 10 * magnitude - Position;
                    // Because && binds before ||, this casts when Action is null, or when it is
                    // inactive and nothing is bitten into.
                    if(Action == null || !Action.gameObject.activeSelf && BittenInto == null)
                    {
                        Cast(DamageAction, true);
                        Cast(DamageAction, false);
                    }
                    TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(dir, Upward), FixedRoatationSpeed() * 3);
                    IsSprinting = true;
                    IsSwimming = true;
                }


                // Once the target is inside the eater, only the false cast is made.
                if(_eater.thingsIn.Contains(TargetToEat))
                {
                    if(Action != null)
                        Cast(DamageAction, false);
                }
            }
        }

        #region UNET
        private void UNetVersion() {}

        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool flgRet = false;
            // Raptor writes no state of its own, so the dirty flag comes only from the base.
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
