/*
 * Piranha is a Predator that changes how it gets scared, how it schools and how it hunts. It also
 * takes fright when the other entity could swallow it whole. Followers steer back toward the group
 * when they drift or sit behind the leader. Hunting stalks the target with slow turns, then starts
 * a sprinting lunge when close, aligned and full of energy. A delayed callback ends the lunge and
 * drops the hunt if no bite landed.
 */
using Assets.Code.Things;
using Assets.Code.Things.Foods;
using DigitalSalmon;
using DigitalSalmon.Extensions;
using UnityEngine;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class Piranha : Predator
    {
        /// <summary>
        /// True while a lunge is under way, which blocks a new lunge until the delayed callback
        /// clears it.
        /// </summary>
        private bool goingIn;
        private bool finishing;
        /// <summary>
        /// Holds the pending delayed callback, or null when none is pending, so only one is queued
        /// at a time.
        /// </summary>
        private Coroutine c;

        public override bool ShouldGetScared(LivingEntity other)
        {
            return base.ShouldGetScared(other) || other.CanBeSwallowedWhole(this);
        }

        protected override void StayWithGroup()
        {
            // No steering while killing or attacking, or for the leader itself or a group without
            // a leader.
            if (state == State.Killing || state == State.Attacking)
                return;
            if (Group.Leader == this || Group.Leader == null)
                return;

            bool flag = false;
            float num = Vector3.Distance(Position, Group.Center);

            // A fish more than 0.3 units from the group centre swims and steers back; a closer one
            // stops swimming.
            if (num > 0.3f)
            {
                flag = true;
                IsSwimming = true;
            }
            else
            {
                IsSwimming = false;
            }

            // A fish nearer the point one forward vector behind the leader than the point ahead of
            // it also steers.
            if (!flag && Vector3.Distance(Position, Group.Leader.Position + Group.Leader.Forward) > Vector3.Distance(Position, Group.Leader.Position - Group.Leader.Forward))
            {
                flag = true;
            }

            if (flag)
            {
                // Turns at most 30 degrees per call toward a point one group direction ahead of
                // the centre.
                TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(Group.Center + Group.Direction - Position), 30f);
            }
        }

        protected override void EatTarget()
        {
            if (TargetToEat != null && TargetToEat.GetRigidbody != null)
            {
                if (Chance(3) && !CheckVisibilityRaycast(TargetToEat))
                {
                    StopHunting(TargetToEat);
                    return;
                }     

                // Aims where the target will be after half its velocity is added, leading a moving
                // target.
                var dirToEat = TargetToEat.Position + TargetToEat.GetRigidbody.velocity * 0.5f - Position;
                var distanceToEat = dirToEat.magnitude;

                // Food, a target already bitten into, or one within 2*Scale (2 units at Scale 1)
                // goes to the base behaviour.
                if (TargetToEat is Food || (TargetToEat is ActiveThing && BittenInto == TargetToEat as ActiveThing) || distanceToEat < 2 * Scale)
                {
                    base.EatTarget();
                    return;
                }

                var ang = Vector3.Angle(Forward, dirToEat);

                // Stalking: beyond 5+3*Scale (8 units at Scale 1) or more than 5 degrees off,
                // sprinting stops and turning runs at a third of the fixed rotation speed.
                if (distanceToEat > 5 + 3 * Scale || ang > 5)
                {
                    IsSprinting = false;
                    if (Chance(50))
                        IsSwimming = distanceToEat > 5 && ang < 30;
                    else if (ang > 30)
                        IsSwimming = false;

                    if (Chance(50) || ang > 5)
                        TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(dirToEat, Vector3.up), FixedRoatationSpeed() / 3f);
                }

                // The lunge starts only inside stalking range, with energy above 0.9, within 5
                // degrees and none already running; the heading snaps straight at the target.
                if (distanceToEat < 5 + 3 * Scale && Energy > 0.9f && !goingIn && ang < 5)
                {
                    goingIn = true;
                    TargetRotation = Quaternion.LookRotation(dirToEat, Vector3.up);

                    if (c == null)
                        c = RunOnUnity.RunDelayed(1, () =>
                        {
                            // this != null is Unity's destroyed-object check, needed because the
                            // callback runs later.
                            if (this != null && TargetToEat != null && BittenInto != TargetToEat)
                                StopHunting(TargetToEat);
                            goingIn = false;
                            c = null;
                        });
                }

                if (goingIn)
                {
                    // While lunging, the lead grows with distance: velocity/10*distance, so at 5
                    // units it leads by half the velocity.
                    dirToEat = TargetToEat.Position + TargetToEat.GetRigidbody.velocity / 10 * distanceToEat - Position;

                    if (Action == null || (!Action.gameObject.activeSelf && BittenInto == null))
                    {
                        Cast(DamageAction, true);
                        Cast(DamageAction, false);
                    }

                    // Turns at three times the fixed rotation speed while lunging.
                    TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(dirToEat, Upward), FixedRoatationSpeed() * 3);
                    IsSprinting = true;
                    IsSwimming = true;
                }

                if (_eater.thingsIn.Contains(TargetToEat) && Action != null)
                    Cast(DamageAction, false);
            }
        }

        #region Unity / Unet Wrapper Funcs

        /// <summary>
        /// Only the base state is written; goingIn and c stay local.
        /// </summary>
        public override bool OnSerialize(UnityEngine.Networking.NetworkWriter writer, bool forceAll) {
            bool rtnValue = base.OnSerialize(writer, forceAll);

            return rtnValue;
        }

        public override void OnDeserialize(UnityEngine.Networking.NetworkReader reader, bool initialState) {
            base.OnDeserialize(reader, initialState);
        }

        private void UNetVersion() {
        }

        #endregion
    }
}
