/*
 * Jellyfish that picks no food targets and drifts by nudging its TargetRotation at random during
 * fixed steps. Each frame, a locally owned, free jellyfish turns toward that rotation. Movement
 * either applies corrective torque under rigid control or steers back to its group and bends its
 * velocity toward its facing, then adds swim thrust scaled by speed, sprint, energy and size.
 * TargetRotation is written by FixedUpdate, StayWithGroup and Movement, and read by
 * RotateToTargetFree and the torque code. Confront builds groups from touching jellyfish of the
 * exact same type.
 */
using Assets.Code.GameLogic.Things.Group;
using Assets.Code.GameLogic.UI.Settings;
using UnityEngine;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class Jellyfish : LivingEntity
    {
        /// <summary>
        /// Empty on purpose, so the jellyfish never chooses a target to eat.
        /// </summary>
        protected override void FindTargetToEat()
        {
        }

        protected virtual void RotateToTargetFree()
        {
            // Spin is zeroed first so leftover angular velocity does not fight the two-stage turn:
            // a capped step of 5 degrees per second, then a lerp by deltaTime (about 1/60 of the
            // remaining angle at 60 fps).
            this.rigidbody.angularVelocity = Vector3.zero;
            this.rigidbody.MoveRotation(Quaternion.RotateTowards(this.rigidbody.rotation, this.TargetRotation,
                Time.deltaTime * 5f));
            this.rigidbody.MoveRotation(Quaternion.Lerp(this.rigidbody.rotation, this.TargetRotation, Time.deltaTime));
        }

        protected override void Update()
        {
            base.Update();
            // Only a locally owned jellyfish that is alive, not stunned, not being bitten and not
            // under rigid control steers itself.
            if (!IsMyPlayer || Stunned || (Dead || Bitten.Count != 0) || RigidControll)
                return;
            RotateToTargetFree();
        }

        protected override void FixedUpdate()
        {
            // Pitch and roll get a random offset from -33 to 32 and yaw gets the current yaw plus
            // the same range; the target then turns 0 to 44 degrees toward that. This runs before
            // base.FixedUpdate so the base step sees the new target.
            if (Chance(10f))
            {
                var euler = TargetRotation.eulerAngles;
                TargetRotation = Quaternion.RotateTowards(TargetRotation,
                    Quaternion.Euler(new Vector3(UnityEngine.Random.Range(-33, 33),
                        euler.y + UnityEngine.Random.Range(-33, 33), UnityEngine.Random.Range(-33, 33))),
                    UnityEngine.Random.Range(0, 45));
            }

            base.FixedUpdate();
        }

        protected override void Movement()
        {
            base.Movement();
            if (Dead)
                return;
            if (!Stunned && !IsAboveWaterLevel)
            {
                if (RigidControll)
                {
                    // The target relaxes toward the current rotation, so the corrective torque
                    // below fades over time.
                    TargetRotation = Quaternion.Lerp(TargetRotation, transform.rotation, FixedDeltaTime() * 2f);
                    // Torque is applied only when the absolute dot product of the axes is above
                    // 0.3, meaning they are within about 72.5 degrees of each other or their
                    // opposites.
                    if (Mathf.Abs(Vector3.Dot(Forward, TargetRotation * Vector3.forward)) > 0.3
                    )
                        rigidbody.AddTorque(
                            Vector3.Cross(transform.forward, TargetRotation * Vector3.forward) *
                            5f, ForceMode.VelocityChange);
                    if (Mathf.Abs(Vector3.Dot(transform.up, TargetRotation * Vector3.up)) > 0.3)
                        rigidbody.AddTorque(
                            Vector3.Cross(transform.up, TargetRotation * Vector3.up) *
                            5f, ForceMode.VelocityChange);
                }
                else if (!RigidControll)
                {
                    // Group steering is skipped when something else controls the jellyfish.
                    if (Group != null && !IsContolledExternaly)
                        StayWithGroup();
                    // A fraction k = 1.5 * fixed delta of the velocity is turned onto the facing
                    // at the same speed; with a 0.02 step, k = 0.03, so 3% per step.
                    rigidbody.velocity = rigidbody.velocity * (1f - FixedDeltaTime() * 1.5f) +
                                         FixedDeltaTime() * 1.5f * transform.forward * rigidbody.velocity.magnitude;
                }
            }

            if (!IsSwimming || IsAboveWaterLevel)
                return;
            // Thrust is 0.0043 * CurrentSpeed; sprinting multiplies it by 3 * (0.33 + Energy) *
            // clamped scale, for example 3.99 at Energy 1 and scale 1. Sprinting also drains that
            // same amount of Energy each step.
            var num = 0.0043f * CurrentSpeed * (IsSprinting
                          ? 3f * (0.33f + Energy) *
                            Mathf.Clamp(_scale, 0.7f, 1.3f)
                          : 1f);
            if (IsSprinting)
                Energy -= num;
            rigidbody.AddRelativeForce(GoVector * num * FixedDeltaTime() * 500f * (1f - Slow),
                ForceMode.VelocityChange);
        }

        protected virtual void StayWithGroup()
        {
            // Steering happens only if the Chance(20) roll passes, the jellyfish is farther from
            // the centre than Density, and it is nearer the point behind the centre than the point
            // ahead.
            if (!Chance(20f) || Vector3.Distance(Position, Group.Center) <= Group.Density || Vector3.Distance(Position, Group.Center + Group.Direction) <= Vector3.Distance(Position, Group.Center - Group.Direction))
                return;
            // The turn is capped at (10 + Activity) * 9 degrees, which is 90 degrees at Activity
            // 0.
            TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(Group
                .Center + Group.Direction - Position), (10f + Activity) * 9f);
            IsSwimming = true;
        }

        public override void Confront(ActiveThing other)
        {
            // Grouping requires MakeGroups, a mode other than Survival, the exact same runtime
            // type, and no current group. The exact-type check means the cast below is never null.
            if (!MakeGroups || Gameplay.GM == Gameplay.Mode.Survival || (other.GetType() != GetType() || Group !=
                null))
                return;
            var jellyfish = other as Jellyfish;
            if (Group == null)
            {
                // Two ungrouped jellyfish form a new group. Otherwise this one joins the other's
                // group only while that group holds fewer than MAX members.
                if (jellyfish.Group == null)
                    LivingEntityGroup.CreateGroup(this, jellyfish);
                else if (jellyfish.Group.LivingEntityes.Count < LivingEntityGroup.MAX)
                    jellyfish.Group.AddLivingEntity(this);
            }
            else
            {
                if (jellyfish.Group == null ||
                    jellyfish.Group.LivingEntityes.Count + Group.LivingEntityes.Count > LivingEntityGroup.MAX)
                    return;
                LivingEntityGroup.MergeGroups(Group, jellyfish.Group);
            }
        }
    }
}
