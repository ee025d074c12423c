/*
 * Drives a crawling, swimming creature by steering toward TargetRotation with torque and forces,
 * blending its Idle, Swim, Walk, OpenMouth and Sting animations, and fading the follow-rotation
 * intensity of its claws and tail. The AI overrides (RandomMovement, DodgeObtacle, EatTarget,
 * Escape, StayWithGroup) write TargetRotation, GoVector, IsSwimming and IsSprinting. FixedUpdate
 * and Movement turn those into physics, and Update reads them for animation. Movement sets
 * _grounded for ApplyGravity. OnActiveCast plays a sting, pauses Update's blending through
 * UpdateAnimationDelay, and schedules a delayed stun and poison ticks on the bitten entity through
 * coroutines on Map.Instance.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Maps;
using UnityEngine;
using UnityEngine.Networking;
using Random = UnityEngine.Random;

namespace Assets.Code.GameLogic.Things
{
    public class Megalograptus : LivingEntity
    {
        private string RandomAnim = "Idle0";
        /// <summary>
        /// Set by the short downward raycast in Movement and read by ApplyGravity, so gravity uses
        /// the result of the last Movement call.
        /// </summary>
        private bool _grounded;
        /// <summary>
        /// Accumulates frame time so the locomotion blend and the tail relaxing run only once more
        /// than 0.03 s has built up.
        /// </summary>
        private float updateTime;
        /// <summary>
        /// Smoothed locomotion blend weight that eases toward the per-frame "swimness" target and
        /// also scales the clip speed.
        /// </summary>
        private float SwimSpeed;
        /// <summary>
        /// Countdown set by OnActiveCast; while it stays positive, Update returns at once and
        /// leaves the sting blend untouched.
        /// </summary>
        private float UpdateAnimationDelay;
        public Transform Head;
        public Game.Code.Entities.Display.FollowTargetRotationDodge ClawL, ClawR, Tail0, Tail1, Tail2;

        protected override void Start()
        {
            base.Start();
            // Restricts OpenMouth to the Head bone and its children, and puts it on layer 2 so it
            // plays over the body's locomotion clips.
            Animation["OpenMouth"].AddMixingTransform(Head, true);
            Animation["OpenMouth"].layer = 2;
            SprintRender.transform.localRotation = Quaternion.Euler(0f,-90f,0f);
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            // In a networked session only the instance with authority applies steering torque;
            // offline, every instance does.
            if (CustomNetworkManager.IsClient || CustomNetworkManager.IsServer)
                if (!hasAuthority)
                    return;
            if (!Stunned && !Dead && Bitten.Count == 0)
            {
                // The cross product of the current and target forward axes gives the turn axis,
                // with a length that grows with the misalignment, so the torque fades as the axes
                // line up.
                if (Mathf.Abs(Vector3.Dot(transform.forward, TargetRotation * Vector3.forward)) > 0.01f)
                    rigidbody.AddTorque(Vector3.Cross(transform.forward, TargetRotation * Vector3.forward) * 60f, ForceMode.Acceleration);
                // The same correction for the up axis with a weaker gain, which levels pitch and
                // roll toward TargetRotation.
                if (Mathf.Abs(Vector3.Dot(transform.up, TargetRotation * Vector3.up)) > 0.01f)
                    rigidbody.AddTorque(Vector3.Cross(transform.up, TargetRotation * Vector3.up) * 40f, ForceMode.Acceleration);
            }
        }

        protected override void Update()
        {
            base.Update();
            updateTime += Time.deltaTime;
            UpdateAnimationDelay -= Time.deltaTime;
            if (UpdateAnimationDelay > 0)
                return;
            if (updateTime > 0.03f)
            {
                // Tails ease back toward full intensity after OnActiveCast zeroes them; at 60 fps
                // t is 0.05, so each pass closes 5% of the remaining gap.
                Tail0.Intensity = Mathf.Lerp(Tail0.Intensity, 1, Time.deltaTime * 3);
                Tail1.Intensity = Mathf.Lerp(Tail1.Intensity, 1, Time.deltaTime * 3);
                Tail2.Intensity = Mathf.Lerp(Tail2.Intensity, 1, Time.deltaTime * 3);
                // This returns before updateTime is reset and before the claw logic, so a dead or
                // stunned creature repeats the Stop on every frame.
                if (Dead || Stunned)
                {
                    Animation.Stop();
                    return;
                }

                if (MediumDetail)
                {
                    if (IsSprinting)
                    {
                        // Example: swimming at Magnitude equal to MovemSpeed while sprinting gives
                        // 0.5 + 1/3 + 0.2 ≈ 1.03; not swimming gives 0, which blends back to Idle.
                        var swimness = IsSwimming ? (0.5f + Magnitude / MovemSpeed / 3f + (IsSprinting ? 0.2f : 0)) : 0f;
                        SwimSpeed = SwimSpeed + (swimness - SwimSpeed) * Time.deltaTime * 5f;
                        Animation.Blend("Idle", 1f - SwimSpeed);
                        Animation.Blend("Swim", SwimSpeed);
                        Animation.Blend("Walk", 0f);
                        // Example: SwimSpeed 1 and Scale 1 give 1 + 1/8 + 0.8 = 1.925; in this
                        // branch IsSprinting is true, so the sprint bonus always applies.
                        Animation["Swim"].speed = 1f + (SwimSpeed / (3f + Scale * 5f)) + (IsSprinting ? 0.8f : 0f);
                    }
                    else
                    {
                        // In this branch IsSprinting is false, so the sprint terms add nothing and
                        // Walk takes the blend in place of Swim.
                        var swimness = IsSwimming ? (0.5f + Magnitude / MovemSpeed / 3f + (IsSprinting ? 0.2f : 0)) : 0f;
                        SwimSpeed = SwimSpeed + (swimness - SwimSpeed) * Time.deltaTime * 5f;
                        Animation.Blend("Idle", 1f - SwimSpeed);
                        Animation.Blend("Walk", SwimSpeed);
                        Animation.Blend("Swim", 0f);
                        Animation["Walk"].speed = 1f + (SwimSpeed / (3f + Scale * 5f)) + (IsSprinting ? 0.8f : 0f);
                    }
                }
                updateTime = 0f;
            }
            if (MediumDetail)
            {
                var casting = Action != null && Action.gameObject.activeSelf;
                // While holding a bitten entity, the mouth is frozen open at 0.7 s into the clip
                // and the claws fade out.
                if (BittenInto != null)
                {
                    Animation.Blend("OpenMouth", 1f);
                    Animation["OpenMouth"].speed = 0;
                    Animation["OpenMouth"].time = 0.7f;

                    ClawL.Intensity = Mathf.Lerp(ClawL.Intensity, 0, Time.deltaTime * 3);
                    ClawR.Intensity = Mathf.Lerp(ClawR.Intensity, 0, Time.deltaTime * 3);

                }
                else if (!casting)
                {
                    ClawL.Intensity = Mathf.Lerp(ClawL.Intensity, 1, Time.deltaTime * 3);
                    ClawR.Intensity = Mathf.Lerp(ClawR.Intensity, 1, Time.deltaTime * 3);
                }
                else
                {
                    ClawL.Intensity = Mathf.Lerp(ClawL.Intensity, 0, Time.deltaTime * 3);
                    ClawR.Intensity = Mathf.Lerp(ClawR.Intensity, 0, Time.deltaTime * 3);
                    // Here casting is true, so the mouth is blended in fully and frozen at half of
                    // OpenMouthAnim.
                    Animation.Blend("OpenMouth", casting ? 1 : 0);
                    Animation["OpenMouth"].speed = casting ? 0 : 1;
                    if (casting)
                        Animation["OpenMouth"].time = OpenMouthAnim / 2f;
                }

            }

        }

        protected override void Movement()
        {
            if (Dead)
                return;
            // Only the local player's unstunned instance writes steering; the ground checks and
            // the forces below run for every living instance.
            if (IsMyPlayer && !Stunned)
            {
                if (RigidControll)
                {
                    if (Mathf.Abs(Vector3.Dot(transform.forward, TargetRotation * Vector3.forward)) > 2f)
                        rigidbody.AddTorque(Vector3.Cross(transform.forward, TargetRotation * Vector3.forward) * 40f, ForceMode.VelocityChange);
                    if (Mathf.Abs(Vector3.Dot(transform.up, TargetRotation * Vector3.up)) > 2f)
                        rigidbody.AddTorque(Vector3.Cross(transform.up, TargetRotation * Vector3.up) * 10f, ForceMode.VelocityChange);
                }
                else
                {

                    if (Group != null && !IsContolledExternaly)
                        StayWithGroup();

                    // Eases roll toward zero by at most 0.85° per call, or 0.1° when the creature
                    // is controlled externally.
                    var eu = TargetRotation.eulerAngles;
                    TargetRotation = Quaternion.RotateTowards(TargetRotation,
                        Quaternion.Euler(new Vector3(eu.x, eu.y, 0)), IsContolledExternaly ? 0.1f : 0.85f);
                    var ve = transform.InverseTransformDirection(rigidbody.velocity);
                    // Cancels a tenth of the sideways and vertical local velocity and adds the
                    // same amount forward. Example: local velocity (2, 1, 0) adds (-0.2, -0.1,
                    // 0.3).
                    rigidbody.AddRelativeForce(new Vector3(-ve.x, -ve.y, Mathf.Abs(ve.y) + Mathf.Abs(ve.x)) * 0.1f, ForceMode.VelocityChange);
                }
            }
            RaycastHit hitgrounded;
            // Grounded means a hit within Scale × 0.35 along the body's own down axis, on layer
            // mask 256.
            _grounded = Physics.Raycast(Position, transform.up * -1f, out hitgrounded, Scale * 0.35f, 256);
            if (IsSprinting && IsSwimming)
            {
                // Example: CurrentSpeed 1 drains 0.008 Energy per call and pushes GoVector × 2.
                var sprintPower = 4f * CurrentSpeed;
                Energy -= sprintPower / 500f;
                rigidbody.AddRelativeForce(GoVector * sprintPower / 2f, ForceMode.VelocityChange);
            }
            if (_grounded)
            {
                if (IsSwimming)
                {
                    var swimPower = 2f * CurrentSpeed;
                    rigidbody.AddRelativeForce(GoVector * swimPower / 2f, ForceMode.VelocityChange);
                }
            }

            else if (Physics.Raycast(Position, transform.up * -1f, out hitgrounded, Scale * 1.5f, 256))
                rigidbody.AddForce(-hitgrounded.normal * (0.6f), ForceMode.VelocityChange);
            else
            {
                // Nothing lies within Scale × 1.5 below, so the x component of the target
                // quaternion is negated and the creature is pulled down.
                if (!IsContolledExternaly)
                    TargetRotation.x *= -1f;
                rigidbody.AddForce(Vector3.down * 9f, ForceMode.Acceleration);
            }

            // Runs last, so the base movement sees this call's _grounded and forces.
            base.Movement();
        }

        /// <summary>
        /// Once the creature is farther than Group.Density from Center(), it turns up to 3° per
        /// call toward Center() + Group.Direction, keeps swimming and copies the leader's
        /// sprinting.
        /// </summary>
        protected virtual void StayWithGroup()
        {
            if (Vector3.Distance(Position, Center()) > Group.Density)
            {
                TargetRotation = Quaternion.RotateTowards(TargetRotation,
                    Quaternion.LookRotation(Center() + Group.Direction - Position, transform.up), 3f);

                IsSwimming = true;
                IsSprinting = Group.Leader.IsSprinting;
            }
        }

        /// <summary>
        /// Three independent rolls can start swimming forward, turn the heading with a ground
        /// reflection and ±25° of pitch and yaw jitter, or stop swimming.
        /// </summary>
        protected override void RandomMovement(float ACTION = 1)
        {
            if (Chance(5f * Activity))
            {
                IsSwimming = true;
                GoVector = Vector3.forward;

            }
            if (Chance(10f * Activity))
            {
                RaycastHit hit;
                // With ground below within Scale × 0.75, the heading is nudged 10% toward its
                // reflection off the ground normal.
                if (!IsContolledExternaly && Physics.Raycast(Position, Vector3.down, out hit, Scale * 0.75f, 256))
                    TargetRotation = Quaternion.Lerp(TargetRotation,
                        Quaternion.LookRotation(Vector3.Reflect((TargetRotation * Vector3.forward), hit.normal)),
                        0.1f);
                var eu = TargetRotation.eulerAngles;
                TargetRotation = Quaternion.Lerp(TargetRotation,
                    Quaternion.Euler(new Vector3(eu.x + Random.Range(-25f, 25f), eu.y + Random.Range(-25f, 25f),
                        eu.z)), 0.5f);
            }

            if (IsSwimming && Chance(10f))
                IsSwimming = false;
        }

        protected override void DodgeObtacle()
        {
            if (Chance(10))
            {
                RaycastHit hit;
                // Casts along a random blend between Forward and the body's down axis. Its reach
                // grows with Scale and speed, e.g. Scale 1 and Magnitude 2 give 4.5.
                if (Physics.Raycast((new Ray(Position, Vector3.LerpUnclamped(Forward, -transform.up, Random.Range(0, 1f))))
                    , out hit, 1.5f * Scale + 1 + Magnitude, 256))
                {
                    var ze = hit.normal;
                    // The two turns of 2° each point the heading along the hit normal, one using
                    // world up and one using world down as the up reference.
                    TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(ze, Vector3.up), 2f);
                    TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(ze, Vector3.down), 2f);

                }
            }
        }

        protected override void ApplyGravity()
        {
            // && binds tighter than ||, so gravity applies whenever the creature is above water
            // level; below water it applies only off the ground and when not sprinting with at
            // least 0.05 Energy.
            if (!_grounded && (!IsSprinting || Energy < 0.05f) || IsAboveWaterLevel)
            {
                rigidbody.AddForce(Vector3.down * 9f, ForceMode.Acceleration);
            }
        }

        protected override void EatTarget()
        {
            if (Group != null)
            {
                // A group member drops any target more than 5 units from the group center and
                // stops swimming.
                var dist = Vector3.Distance(TargetToEat.Position, Center());
                if (dist > 5f)
                {
                    IsSwimming = false;
                    TargetToEat = null;
                    return;
                }
            }

            // A Predator more than 1.5× this creature's scale within 1 unit makes it back away
            // while facing the threat, randomly toggling swimming.
            if (TargetToEat is GameLogic.Things.SpecialFishes.Predator && TargetToEat.GetScale > Scale * 1.5 && Vector3.Distance(TargetToEat.Position, Position) < 1f)
            {
                GoVector = Vector3.back;
                if (Chance(10f))
                    IsSwimming = true;

                if (Chance(10f))
                    IsSwimming = false;

                TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(TargetToEat.Position - Position, transform.up), 8f);

                // A higher Skill × Activity makes the ±90° evasive jitter more likely.
                if (Chance(15f + 10f * Skill * Activity))
                {
                    var eu = TargetRotation.eulerAngles;
                    TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.Euler(new Vector3(eu.x + Random.Range(-90f, 90f), eu.y + Random.Range(-90f, 90f), eu.z)), 0.5f);
                }
            }
            else
            {
                GoVector = Vector3.forward;
                base.EatTarget();
            }
        }

        protected override void Escape()
        {
            // A threat under 1.5× this creature's scale is faced while backing off, with
            // occasional DamageAction casts; larger threats fall back to the base escape.
            if (TargetToEscape.Scale < Scale * 1.5)
            {
                GoVector = Vector3.back;
                IsSwimming = true;
                if (Chance(25))
                {
                    // Random.Range(0, 100) with ints excludes 100, so the flag is true for 51–99,
                    // which is 49 of 100 values.
                    Cast(DamageAction, Random.Range(0, 100) > 50);
                }

                TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(TargetToEscape.Position - Position, transform.up), 3f);

                if (Chance(15f + 10f * Skill * Activity))
                {
                    var eu = TargetRotation.eulerAngles;
                    TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.Euler(new Vector3(eu.x + Random.Range(-90f, 90f), eu.y + Random.Range(-90f, 90f), eu.z)), 0.5f);
                }
            }
            else
            {
                GoVector = Vector3.forward;
                base.Escape();
            }

        }

        protected override void FindTargetToEat()
        {
            base.FindTargetToEat();
            // Fallback target: the first LivingEntity in view under 1.5× this scale that is not
            // another Megalograptus, so list order decides ties.
            if (TargetToEat == null && View != null)
                for (var i1 = 0; i1 < View.thingsIn.Count; i1++)
                {
                    var thingsIn = View.thingsIn[i1];
                    if (thingsIn is LivingEntity && thingsIn.Scale < Scale * 1.5f && !(thingsIn is Megalograptus))
                    {
                        TargetToEat = thingsIn;
                        break;
                    }
                }
        }

        public void OnActiveCast()
        {
            // Sting speed is the inverse of the delay, e.g. 0.5 s gives speed 2, and Update stays
            // paused for that same delay.
            UpdateAnimationDelay = Random.Range(0.5f, 1.5f);
            Animation["Sting"].speed = 1f / UpdateAnimationDelay;
            Animation.Blend("Sting", 1f, 0.3f);
            Animation.Blend("Idle", 0f);
            Animation.Blend("Swim", 0f);
            Animation.Blend("Walk", 0f);

            Tail0.Intensity = 0;
            Tail1.Intensity = 0;
            Tail2.Intensity = 0;

            if (BittenInto is LivingEntity)
            {
                LivingEntity enemy = (LivingEntity)BittenInto;
                // The coroutines run on Map.Instance, so they go on whatever happens to this
                // component; the enemy != null checks catch a destroyed target.
                Map.Instance.StartCoroutine(DelayedAction(5, () =>
                {
                    if (enemy != null)
                    {
                        enemy.Stun(10);

                        // After 5 s the enemy is stunned, then takes 20 poison ticks at 0, 0.5 …
                        // 9.5 s, each using CalculateDamage(Scale × 0.5).
                        for (int i = 0; i < 20; i++)
                        {
                            Map.Instance.StartCoroutine(DelayedAction(i * .5f, () =>
                            {
                                if (enemy != null)
                                {
                                    DealDamage(enemy, CalculateDamage(Scale * 0.5f), DamageType.Poison);
                                }
                            }));
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// Waits t seconds of scaled time, then invokes the action if it is not null.
        /// </summary>
        private System.Collections.IEnumerator DelayedAction(float t, Action a)
        {
            yield return new WaitForSeconds(t);
            if (a != null)
                a();
        }

    }
}
