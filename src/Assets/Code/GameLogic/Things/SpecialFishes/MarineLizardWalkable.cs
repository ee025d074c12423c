/*
 * Marine lizard that can stand and walk on ground as well as swim. With authority, FixedUpdate
 * raycasts down into hit to set Standing, presses the body toward close ground, and resizes the
 * collider on each change. Every frame, UpdateSwimAnim reads that hit. Above water while standing,
 * it makes the rigidbody kinematic, disables the tail and moves the transform along the ground
 * with stand animations. Otherwise it restores physics and swim animations, tilting the model to
 * the ground normal while standing underwater. Standing also suppresses gravity and free rotation,
 * and changes swim thrust.
 */
using Assets.Code.GameLogic.Things.Extensions;
using UnityEngine;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class MarineLizardWalkable : MarineLizard
    {
        /// <summary>
        /// Countdown until the next idle animation is allowed; it is reset to zero while walking.
        /// </summary>
        private float RandomTime;
        /// <summary>
        /// Ground ray result written by FixedUpdate and read by UpdateSwimAnim; it keeps the last
        /// hit when no ground is found.
        /// </summary>
        private RaycastHit hit;
        /// <summary>
        /// Result of the forward ground probe used while walking on land.
        /// </summary>
        private RaycastHit _helpHit;
        private bool _standing;
        private AutoTailSwim tail;
        /// <summary>
        /// Angle between TargetRotation and the slope-aligned heading, set in UpdateSwimAnim.
        /// FixedUpdate reads it to limit the downward push.
        /// </summary>
        private float standAngle;

        public bool Standing
        {
            get
            {
                return this._standing;
            }
            set
            {
                if (value == this._standing)
                    return;
                this._standing = value;
            }
        }

        protected override void Start()
        {
            base.Start();
            this.tail = this.GetComponentInChildren<AutoTailSwim>();
        }

        protected override void UpdateSwimAnim()
        {
            // Swimming stops while IsWounded and NerfTime both hold.
            if (this.IsWounded && this.NerfTime())
                this.IsSwimming = false;
            // Roll decays toward zero each frame.
            Vector3 eulerAngles = this.TargetRotation.eulerAngles;
            eulerAngles.z = 0.0f;
            this.TargetRotation = Quaternion.Lerp(this.TargetRotation, Quaternion.Euler(eulerAngles), Time.deltaTime);
            // The target is kept within 150 degrees of the current rotation; at 170 degrees it
            // moves 20 degrees back.
            float angleToTarget = Quaternion.Angle(this.TargetRotation, this.transform.rotation);
            if (angleToTarget > 150f)
                this.TargetRotation = Quaternion.RotateTowards(this.TargetRotation, this.transform.rotation, angleToTarget - 150f);
            this.RandomTime -= Time.deltaTime;
            if (this.Standing && this.IsAboveWaterLevel)
            {
                // Kinematic, so the direct transform moves below are not overridden by physics.
                this.rigidbody.isKinematic = true;
                this.GetComponentInChildren<AutoTailSwim>().enabled = false;
                if (this.IsSwimming)
                {
                    this.RandomTime = 0.0f;
                    if (this.IsSprinting)
                        this.Animation.CrossFade("Stand-Walk", 0.3f, PlayMode.StopSameLayer);
                    else
                        this.Animation.CrossFade("Stand-Walk", 0.3f, PlayMode.StopSameLayer);
                }
                else if (this.RandomTime < 0f)
                {
                    // The idle clip gets a "Heated" suffix when PassiveValue is above 0.9.
                    this.Animation.CrossFade("Stand-Idle" + (this.PassiveValue > 0.899999976158142 ? "Heated" : string.Empty), UnityEngine.Random.Range(0.3f, 0.9f), PlayMode.StopSameLayer);
                    // Only a roll of 99 passes, about 1 in 100 per frame. It plays Stand-R0 to R2
                    // and waits 1.4 to 5.2 seconds, or 0.2 times that for variant 2.
                    if (UnityEngine.Random.Range(0, 100) > 98)
                    {
                        int idleVariant = UnityEngine.Random.Range(0, 3);
                        this.RandomTime = UnityEngine.Random.Range(2f, 4f) * UnityEngine.Random.Range(0.7f, 1.3f);
                        if (idleVariant == 2)
                            this.RandomTime *= 0.2f;
                        this.Animation.CrossFade("Stand-R" + idleVariant, UnityEngine.Random.Range(0.3f, 0.9f), PlayMode.StopSameLayer);
                    }
                }
                Vector3 point = this.hit.point;
                Vector3 normal = this.hit.normal;
                // stepPhase ranges from 0.25 to 1.25, following the walk clip's normalized time;
                // sprinting scales it by 1 + Energy.
                float stepPhase = 0.25f + Mathf.Abs(Mathf.Cos((float) (((double) this.Animation["Stand-Walk"].time / (double) this.Animation["Stand-Walk"].length + 0.785398185253143) * 3.14159274101257 * 2.0)));
                float stepSpeed = stepPhase * (this.IsSprinting ? 1f + 1f * this.Energy : 1f);
                if (this.IsSwimming)
                {
                    // The probe starts Scale above the lizard, shifted 0.2 along the heading, and
                    // reaches 2 * Scale down. On a hit the body glides to 0.2 above the ground,
                    // and walk speed is GoVector.z / Scale * 2, which is 2 at z 1 and Scale 1.
                    // With no hit, the body drifts forward toward the old hit point.
                    if (Physics.Raycast(this.transform.position + Vector3.up * this.Scale + (float)(this.IsSwimming ? 1 : 0) * (this.transform.rotation * this.GoVector * 0.2f), Vector3.down, out this._helpHit, 2f * this.Scale, 256))
                    {
                        point = this._helpHit.point;
                        normal = this._helpHit.normal;
                        this.transform.position = Vector3.MoveTowards(this.transform.position, point + Vector3.up * 0.2f, Time.deltaTime * 1.3f * stepSpeed);
                        this.Animation["Stand-Walk"].speed = this.GoVector.z * (this.IsSprinting ? 1f + 1f * this.Energy : 1f) / this.Scale * 2f;
                    }
                    else
                        this.transform.position = Vector3.MoveTowards(this.transform.position, point + Vector3.up * 0.2f + this.Forward * 0.2f, Time.deltaTime * (this.IsSprinting ? 4 : 2) * stepSpeed);
                    // Sprinting on land drains 0.2 Energy per second.
                    if (this.IsSprinting)
                        this.Energy -= Time.deltaTime / 5f;
                    this.transform.rotation = Quaternion.RotateTowards(this.transform.rotation, this.TargetRotation, Time.deltaTime * 45f);
                }

                // The model root eases toward the ground point and tilts to the normal at 8 *
                // stepSpeed per second.
                this.Animation.transform.localPosition = Vector3.Lerp(this.Animation.transform.localPosition,
                    this.transform.InverseTransformPoint(point), Time.deltaTime * 8f * stepSpeed);
                // Yaw is taken around the ground normal, then combined with the tilt from world up
                // to that normal.
                var q1 = Quaternion.AngleAxis(this.transform.eulerAngles.y, normal);
                var q2 = Quaternion.FromToRotation(Vector3.up, normal);
                var quaternion = q1 * q2;
                this.Animation.transform.rotation = Quaternion.Lerp(this.Animation.transform.rotation,
                    quaternion * Quaternion.Euler(0.0f, 0.0f, 0.0f), Time.deltaTime * 8f * stepSpeed);
            }
            else
            {
                // Standing underwater bends the tail 25 degrees; otherwise it relaxes back to
                // straight.
                if (this._standing)
                    this.tail.Bend = Vector3.Lerp(this.tail.Bend, new Vector3(25f, 0.0f, 0.0f), Time.deltaTime * 2f);
                else
                    this.tail.Bend = Vector3.Lerp(this.tail.Bend, new Vector3(0.0f, 0.0f, 0.0f), Time.deltaTime * 2f);
                this.rigidbody.isKinematic = false;
                this.GetComponentInChildren<AutoTailSwim>().enabled = true;
                if (this.IsSwimming)
                {
                    if (this.Standing)
                    {
                        this.Animation.CrossFade("Swim-WalkWalk", 2f, PlayMode.StopSameLayer);
                        this.Animation["Swim-WalkWalk"].speed = this.Magnitude / 1.5f;
                    }
                    else
                        this.Animation.CrossFade("Swim-Walk", 2f, PlayMode.StopSameLayer);
                }
                else
                    this.Animation.CrossFade("Swim-Idle", 2f, PlayMode.StopSameLayer);
                if (this.Standing)
                {
                    Vector3 point = this.hit.point;
                    Vector3 normal = this.hit.normal;
                    // The model sits 0.3 * Scale above the ground along the normal.
                    this.Animation.transform.localPosition = Vector3.Lerp(this.Animation.transform.localPosition,
                        this.transform.InverseTransformPoint(point) + normal * this.Scale * 0.3f,
                        Time.deltaTime);
                    var q1 = Quaternion.AngleAxis(this.transform.eulerAngles.y, normal);
                    var q2 = Quaternion.FromToRotation(Vector3.up, normal);
                    var quaternion = q1 * q2;
                    this.Animation.transform.rotation = Quaternion.Lerp(this.Animation.transform.rotation,
                        quaternion, Time.deltaTime);
                    if (this.IsSwimming && !this.IsSprinting)
                    {
                        // The cross of right and normal gives the heading along the slope. The
                        // local player keeps control when off by more than 20 degrees; otherwise
                        // the target is pulled toward the slope heading at 30 degrees per second
                        // plus a lerp.
                        var q3 = Quaternion.LookRotation(Vector3.Cross(this.transform.right, normal));
                        this.standAngle = Quaternion.Angle(this.TargetRotation, q3);
                        if (this.IsMyPlayer && this.standAngle > 20f)
                            return;
                        this.TargetRotation = Quaternion.RotateTowards(this.TargetRotation, q3,
                            Time.deltaTime * 30f);
                        this.TargetRotation = Quaternion.Lerp(this.TargetRotation, q3,
                            Time.deltaTime * (this.IsMyPlayer ? 2f : 3f));
                    }
                }
                else
                {
                    // When not standing, the model root returns to its local origin and identity
                    // rotation.
                    this.Animation.transform.localPosition = Vector3.Lerp(this.Animation.transform.localPosition,
                        Vector3.zero, Time.deltaTime * 3f);
                    this.Animation.transform.localRotation = Quaternion.Lerp(this.Animation.transform.localRotation,
                        Quaternion.Euler(0.0f, 0.0f, 0.0f), Time.deltaTime * 3f);
                }
            }
        }

        protected override void ApplyGravity()
        {
            // A standing lizard gets no gravity.
            if (this.Standing)
                return;
            base.ApplyGravity();
        }

        protected override void RotateToTargetFree()
        {
            if (this.Standing && this.IsAboveWaterLevel)
                return;
            base.RotateToTargetFree();
        }

        protected override void OnAttemptToSwim()
        {
            // On land the lizard only damps velocity by 10%. Standing underwater, it damps by 20%
            // and applies the base thrust five times; otherwise it applies it once.
            if (this.IsAboveWaterLevel && this.Standing)
            {
                this.rigidbody.velocity *= 0.9f;
            }
            else
            {
                if (this.Standing)
                {
                    this.rigidbody.velocity *= 0.8f;
                    base.OnAttemptToSwim();
                    base.OnAttemptToSwim();
                    base.OnAttemptToSwim();
                    base.OnAttemptToSwim();
                }

                base.OnAttemptToSwim();
            }
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            // Networked copies without authority skip detection; offline play always runs it.
            if ((CustomNetworkManager.IsClient || CustomNetworkManager.IsServer) && !hasAuthority)
            {
                return;
            }

            // Standing is recomputed every step from a fresh ray, and the old value is kept to
            // detect changes.
            var standing = this.Standing;
            this.Standing = false;
            // Standing needs Oxygen above 0.3 and ground within Scale below a point 0.2 * Scale
            // up. On land, the slope must also be under 35 degrees.
            if ((double) this.breathing.Oxygen > 0.300000011920929 && Physics.Raycast(
                this.transform.position + Vector3.up * 0.2f * this.Scale, Vector3.down, out this.hit,
                1f * this.Scale, 256) && (Vector3.Angle(Vector3.up, this.hit.normal) < 35f ||
                                          !this.IsAboveWaterLevel))
                this.Standing = true;
            // Ground more than 0.5 * Scale away pulls the body down along the normal, unless
            // standAngle has reached 20 degrees.
            if (this.Standing && (double) this.hit.distance > 0.5 * (double) this.Scale &&
                this.standAngle < 20f)
                this.rigidbody.AddForce(this.hit.normal * -1f, ForceMode.VelocityChange);
            // The radius halves only on the change to standing and doubles only on leaving, so it
            // returns to its size. Drag is then set up again.
            if (standing != this.Standing)
            {
                if (this.Standing)
                    this.GetComponent<CapsuleCollider>().radius *= 0.5f;
                else
                    this.GetComponent<CapsuleCollider>().radius *= 2f;
                this.SetupDrag();
            }

            // For AI only, one roll can stop swimming and a separate roll can start it. When both
            // pass, swimming wins.
            if (this.Chance(5f * this.Activity) && !this.IsMyPlayer)
                this.IsSwimming = false;
            if (!this.Chance(5f * this.Activity) || this.IsMyPlayer)
                return;
            this.IsSwimming = true;
        }
    }
}
