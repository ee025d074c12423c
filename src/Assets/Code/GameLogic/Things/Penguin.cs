/*
 * Penguin is a Fish that switches between swimming and standing on ground. FixedUpdate finds the
 * ground with a downward raycast and stores the result in Standing and hit. The other overrides
 * read those two fields: animation and model alignment to the surface, thrust direction, drag,
 * gravity and torque targets all depend on them. AirBreathing oxygen steers the random pitch up or
 * down while not standing.
 */
using Assets.Code;
using Assets.Code.GameLogic.Things.SpecialFishes;
using Assets.Code.Things;
using UnityEngine;

namespace Assets.Code.GameLogic.Things
{
    public class Penguin : Fish
    {
        /// <summary>
        /// Set in Start and read in RandomMovement, so an AirBreathing component must sit on the
        /// same object.
        /// </summary>
        AirBreathing breathing;

        protected override void Start()
        {
            base.Start();
            breathing = GetComponent<AirBreathing>();
            // Limits OpenMouth to the head's grandparent transform and its children, so it can
            // blend over the body animations.
            Animation["OpenMouth"].AddMixingTransform(_head.transform.parent.parent);
        }

        /// <summary>
        /// Written only in FixedUpdate when the owner has authority or there is no network.
        /// Otherwise they keep their last values.
        /// </summary>
        bool Standing;
        float RandomTime;
        RaycastHit hit;

        protected override void Update()
        {
            base.Update();
            if (IsSwimming)
            {
                Vector3 euler = TargetRotation.eulerAngles;
                if (!IsContolledExternaly)
                {
                    // For AI the yaw target swings by cos(time*5)*200 degrees, and by 50 degrees
                    // under external control. The lerp by deltaTime applies only a fraction each
                    // frame.
                    euler.y += Mathf.Cos(Time.time * 5f) * 200f;
                }
                else
                {
                    euler.y += Mathf.Cos(Time.time * 5f) * 50f;
                }
                if (!IsMyPlayer)
                {
                    TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.Euler(euler), Time.deltaTime);
                }
            }
        }

        protected override void UpdateSwimAnim()
        {
            // While RandomTime is positive, the idle branch does not restart Idle-Stand, so a
            // Random clip can finish playing.
            RandomTime -= Time.deltaTime;
            if (Standing)
            {

                if (IsSwimming)
                {
                    if (IsSprinting)
                    {
                        Animation.CrossFade("Run-Stand", 0.3f);
                    }
                    else
                    {
                        Animation.CrossFade("Walk-Stand", 0.3f);
                    }
                }
                else if (RandomTime < 0f)
                {
                    Animation.CrossFade("Idle-Stand", 0.3f);
                    // The integer Range gives 0 to 99, so values 96 to 99 pass: a 4% chance per
                    // check. The clip index is 0, 1 or 2.
                    if (UnityEngine.Random.Range(0, 100) > 95)
                    {
                        RandomTime = Random.Range(0.5f, 3f) * Random.Range(0.1f, 1f);
                        Animation.CrossFade("Random" + UnityEngine.Random.Range(0, 3) + "-Stand", 0.3f);
                    }
                }

                // The model's yaw is rotated about the ground normal and tilted from up to that
                // normal. The extra 90° yaw matches the Euler(0,90,0) rest rotation used when
                // swimming.
                Quaternion rotation = Quaternion.AngleAxis(TargetRotation.eulerAngles.y, hit.normal);
                Quaternion quaternion = Quaternion.FromToRotation(Vector3.up, hit.normal);
                Quaternion targetQ = rotation * quaternion;
                Animation.transform.localPosition = Vector3.Lerp(Animation.transform.localPosition, transform.InverseTransformPoint(hit.point), Time.deltaTime);
                Animation.transform.rotation = Quaternion.Lerp(Animation.transform.rotation, targetQ * Quaternion.Euler(0f, 90f, 0f), Time.deltaTime * 3f);
            }
            else
            {
                if (IsSwimming)
                {
                    Animation.CrossFade("Walk-Swim", 0.3f);
                }
                else
                {
                    Animation.CrossFade("Idle-Swim", 0.3f);
                }
                Animation.transform.localPosition = Vector3.Lerp(Animation.transform.localPosition, Vector3.zero, Time.deltaTime);
                Animation.transform.localRotation = Quaternion.Lerp(Animation.transform.localRotation, Quaternion.Euler(0f, 90f, 0f), Time.deltaTime);
            }
            // Example: swimming and sprinting with Scale 3 gives (1.5+2)/(1+3/3)=1.75 before the
            // modifier. Idle and not sprinting gives 0, which freezes these clips.
            float animSpeed = ((IsSwimming ? 1.5f : 0) + (IsSprinting ? 2f : 0)) / (1 + Scale / 3);
            animSpeed *= SwimAnimSpeedModifier;
            Animation["Walk-Stand"].speed = animSpeed;
            Animation["Run-Stand"].speed = animSpeed;
            Animation["Walk-Swim"].speed = animSpeed;
        }

        protected override void OnAttemptToSwim()
        {
            if (IsSwimming)
            {
                // The sprint factor is 2*(0.5+Energy)*clamp(_scale,0.7,1.3): with Energy 0.5 and
                // _scale 1 it is 2. The final factor is 3*Scale when standing and 2 when swimming.
                // Sprinting drains Energy by the same thrust.
                float thrust = DragBoost * GlobalFishSpeed * CurrentSpeed * (IsSprinting ? (2f * (0.5f + Energy) * Mathf.Clamp(_scale, 0.7f, 1.3f)) : 1) * TotalSpeedModfier * (Standing ? 3 * Scale : 2);
                if (IsSprinting)
                {
                    Energy -= thrust;
                }

                if (!Standing)
                {
                    rigidbody.AddRelativeForce(GoVector * thrust * FixedDeltaTime() * 500 * (1 -Slow), ForceMode.VelocityChange);
                }
                if (Standing)
                {
                    thrust *= 1;
                    if (!IsSprinting) {
                        thrust *= 1.5f;
                    }
                    // On ground the push follows the ground-aligned animated model's negative X
                    // axis instead of the body's GoVector. Walking gets 1.5 times the thrust.
                    rigidbody.AddForce(Animation.transform.rotation * -Vector3.right * thrust * FixedDeltaTime() * 500 * (1 - Slow), ForceMode.VelocityChange);
                }
            }
            else
            {
                if (Standing && !RigidControll)
                {
                    // Standing without input damps velocity by 10% per call unless RigidControll
                    // is set.
                    rigidbody.velocity *= 0.9f;
                }
            }
        }

        protected override void SetupDrag()
        {
            // Standing uses the full DragBoost and swimming uses 75% of it. FixedUpdate calls this
            // again whenever Standing changes.
            float dragMP = Standing ? 1f : 0.75f;
            GetComponent<Rigidbody>().drag = dragMP * DragBoost;
            GetComponent<Rigidbody>().angularDrag = dragMP * DragBoost;
        }

        protected override void ApplyGravity()
        {
            // The extra downward velocity of 1 per call applies only when airborne above the
            // water. Standing or submerged bodies get none here.
            if (!Standing && IsAboveWaterLevel)
            {
                if (rigidbody != null)
                {
                    rigidbody.AddForce(Vector3.down, ForceMode.VelocityChange);
                }
            }
        }

        protected override void SeekFood()
        {
            base.SeekFood();
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            if (CustomNetworkManager.IsClient || CustomNetworkManager.IsServer)
            {
                if (!hasAuthority)
                {
                    return;
                }
            }
            bool wasStanding = Standing;
            Standing = false;
            // The ray starts 1 unit above Position and reaches 1.5*Scale. With Scale 1, a hit more
            // than 1.1 away means the ground is over 0.1 below Position, so the next check pulls
            // the body down by 0.3.
            if (IsAboveWaterLevel && Physics.Raycast(Position + Vector3.up, Vector3.down, out hit, 1.5f * Scale, 256))
            {
                Standing = true;
            }

            if (Standing && hit.distance > 1.1f * Scale)
            {
                rigidbody.AddForce(Vector3.down * 0.3f, ForceMode.VelocityChange);
            }

            if (wasStanding != Standing)
            {
                if (Standing)
                {
                    // Halving on landing and doubling on leaving restores the radius, because each
                    // runs only on a transition.
                    GetComponent<CapsuleCollider>().radius *= 0.5f;
                }
                else
                {
                    GetComponent<CapsuleCollider>().radius *= 2f;
                }
                SetupDrag();
            }
            // Non-player penguins are forced into swimming at random through Chance(20).
            if(Chance(20) && !IsMyPlayer)
            {
                IsSwimming = true;
            }
        }

        protected override void DodgeObtacle()
        {
            // 70% of calls cast a ray. The integer Range(-1,1) yields -1 or 0, so the ray
            // direction is nudged by -1 or 0 on each axis.
            if (Random.Range(0f, 100f) < 70f && Physics.Raycast(new Ray(Position, Forward + new Vector3(Random.Range(-1, 1), Random.Range(-1, 1), Random.Range(-1, 1))), out RaycastHit hit, 2.5f * Scale + 1f + Magnitude, 256))
            {
                Vector3 normal = hit.normal;
                // Two steps of up to 10° each turn the target toward the surface normal, first
                // with world up and then with world down as the up hint.
                TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(normal, Vector3.up), 10);
                TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(normal, Vector3.down), 10);
            }
        }

        protected override void RotateToTargetFree()
        {
            if (RigidControll) return;
            rigidbody.angularVelocity = Vector3.zero;
            Vector3 euler = TargetRotation.eulerAngles;
            // Roll is removed gradually: with the RotateTowards step of 3*deltaTime degrees, AI
            // turns at 85% of that rate.
            TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.Euler(new Vector3(euler.x, euler.y, 0)), 3f * Time.deltaTime * (IsContolledExternaly ? 1 : 0.85f));
            rigidbody.MoveRotation(Quaternion.Lerp(rigidbody.rotation, TargetRotation, Time.deltaTime * 5f));
        }

        protected override void TorqueRigid()
        {

            float torqueBoost = 1f;
            if (!Standing)
            {
                // The boost follows the animation clock: 0 to 3 while swimming, 0 to 1.2 while
                // standing, so torque pulses with the stride.
                torqueBoost *= (Animation["Walk-Swim"].time % 3);
            }
            if (Standing)
            {
                torqueBoost *= (Animation["Walk-Stand"].time % 0.4f) * 3f;
            }


            if (Standing)
            {
                Vector3 euler = TargetRotation.eulerAngles;
                Quaternion quaternion = Quaternion.FromToRotation(Vector3.up, hit.normal);
                // On ground the target takes pitch and roll from the surface normal, with yaw
                // halfway between the current target and the normal's.
                TargetRotation = Quaternion.Euler(new Vector3(quaternion.eulerAngles.x, Mathf.LerpAngle(euler.y, quaternion.eulerAngles.y, 0.5f), quaternion.eulerAngles.z));
            }
            else
            {
                TargetRotation = Quaternion.Lerp(TargetRotation, transform.rotation, FixedDeltaTime() * 2);
            }
            // Torque is applied only while the axes are not near perpendicular (|dot| > 0.3). The
            // cross product gives the turn axis, scaled by 5*DragBoost/Scale.
            if (Mathf.Abs(Vector3.Dot(Forward, TargetRotation * Vector3.forward)) > 0.3f)
            {
                rigidbody.AddTorque(Vector3.Cross(transform.forward, TargetRotation * Vector3.forward) * torqueBoost * 5 * DragBoost / Scale, ForceMode.VelocityChange);
            }
            if (Mathf.Abs(Vector3.Dot(transform.up, TargetRotation * Vector3.up)) > 0.3f)
            {
                rigidbody.AddTorque(Vector3.Cross(transform.up, TargetRotation * Vector3.up) * torqueBoost * 5 * DragBoost / Scale, ForceMode.VelocityChange);
            }
        }

        protected override void RandomMovement(float ACTION = 1)
        {
            base.RandomMovement(ACTION);
            if (!Standing && Chance(10))
            {
                Vector3 euler = TargetRotation.eulerAngles;
                // Below 0.3 oxygen the target pitches nose-up toward the surface, since negative X
                // pitch faces up in Unity. Above 0.9 it dives.
                if (breathing.Oxygen < 0.3f)
                {
                    TargetRotation = Quaternion.Euler(-80, euler.y, 0);
                }
                else if (breathing.Oxygen > 0.9f)
                {
                    TargetRotation = Quaternion.Euler(80, euler.y, 0);
                }
            }
            if (Standing && Chance(5))
            {
                // A 5% chance turns a standing penguin up to 15° toward the world point
                // (1024,1024,0).
                TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(new Vector3(1024, 1024, 0) - Position), 15);
            }
        }



    }
}
