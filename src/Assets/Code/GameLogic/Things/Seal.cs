/*
 * Drives a seal that swims in water and walks on land, overriding the Predator movement, animation
 * and physics hooks. FixedUpdate raycasts down while above the water level to set Standing, and
 * resizes the collider and drag only when that state changes. The other overrides read Standing
 * and the cached RaycastHit to pick the animations, the force direction, the drag, the gravity and
 * the torque. RandomMovement also uses the AirBreathing component to steer toward or away from the
 * surface. Network serialization only passes through to the base class.
 */
using UnityEngine;
using Assets.Code.GameLogic;
using Assets.Code.GameLogic.Things.SpecialFishes;
using Assets.Code.Things;
using UnityEngine.Networking;

// Seal logic

namespace Assets.Code.GameLogic.Things
{
    public class Seal : Predator
    {
        /// <summary>
        /// Fetched in Start and read in RandomMovement; the component must be on the same
        /// GameObject, or the Oxygen checks there will fail.
        /// </summary>
        private AirBreathing breathing;

        // Use this for initialization
        protected override void Start()
        {
            base.Start();

            breathing = GetComponent<AirBreathing>();

            // The OpenMouth clip is mixed only onto the bone two levels above _head, so it can
            // play on top of the body animations.
            Animation["OpenMouth"].AddMixingTransform(_head.transform.parent.parent);
        }

        protected override void Update()
        {
            base.Update();

            // While swimming, the yaw target sways with a cosine of time. AI seals get an
            // amplitude of 200 degrees; externally controlled ones get 50.
            if (IsSwimming == true)
            {
                Vector3 euler = TargetRotation.eulerAngles;

                if (IsContolledExternaly == false)
                    euler.y += Mathf.Cos(Time.time*5)*200;
                else
                    euler.y += Mathf.Cos(Time.time*5)*50;

                // The local player's own rotation is left alone, so the sway only shows on seals
                // this client does not steer.
                if (IsMyPlayer == false)
                    TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.Euler(euler), Time.deltaTime);
            }
        }

        /// <summary>
        /// Set only in FixedUpdate, from the ground raycast, and read by every other override to
        /// choose between land and water behaviour.
        /// </summary>
        private bool Standing;
        private float RandomTime;
        /// <summary>
        /// Kept from the last ground raycast so the animation and torque code can use its normal,
        /// point and distance. It is only fresh while Standing is true.
        /// </summary>
        private RaycastHit hit;

        protected override void UpdateSwimAnim()
        {
            RandomTime -= Time.deltaTime;
            float val = IsSwimming == true
                ? 0.25f + Magnitude/MovemSpeed/MovemSpeed + ((IsSprinting == true) ? 0.5f : 0)
                : 0;

            // On land, run or walk plays while moving. The idle clip is only crossfaded once
            // RandomTime has counted below zero.
            if (Standing == true) //Standing on land, did my best
            {
                if (IsSwimming == true)
                {
                    if (IsSprinting == true)
                    {
                        Animation.CrossFade("Run-Stand", 0.3f);
                    }
                    else
                        Animation.CrossFade("Walk-Stand", 0.3f);
                }
                else if (RandomTime < 0)
                {
                    Animation.CrossFade("Idle-Stand", 0.3f);
                }

                //rotating to normals

                Quaternion normalRotationY = Quaternion.AngleAxis(TargetRotation.eulerAngles.y,
                    hit.normal);
                // Turns up toward the ground normal and then applies the target yaw about that
                // normal, so the model lies flat on slopes while facing the heading.
                Quaternion normalRotationZ = Quaternion.FromToRotation(Vector3.up, hit.normal);
                Quaternion normalRotation = normalRotationY*normalRotationZ;

                // Eases the model toward the ground hit point, lifted by 0.3 per unit of Scale, so
                // the body sits on the terrain rather than at the rigidbody centre.
                Animation.transform.localPosition = Vector3.Lerp(Animation.transform.localPosition,
                    transform.InverseTransformPoint(hit.point) + Vector3.up*0.3f*Scale, Time.deltaTime);

                // The model is kept turned 180 degrees about Y from the ground-aligned rotation.
                // OnAttemptToSwim depends on this when it pushes along the model's backward axis.
                Animation.transform.rotation = Quaternion.Lerp(Animation.transform.rotation,
                    normalRotation*
                    Quaternion.Euler(0, 180, 0), Time.deltaTime*3f);
            }
            else //Swimming 
            {
                if (IsSwimming == true)
                {
                    Animation.CrossFade(IsSprinting == true ? "Walk-SwimSprint" : "Walk-Swim", 0.3f);
                }
                else
                {
                    Animation.CrossFade("Idle-Swim", 0.3f);
                }

                // In water the model eases back to the rigidbody's origin and to the same 180
                // degree yaw, undoing the ground offset.
                Animation.transform.localPosition = Vector3.Lerp(Animation.transform.localPosition, Vector3.zero,
                    Time.deltaTime);
                Animation.transform.localRotation = Quaternion.Lerp(Animation.transform.localRotation,
                    Quaternion.Euler(0, 180, 0), Time.deltaTime);
            }

            // Example: swimming and sprinting at Scale 3 gives (1.5 + 2) / (1 + 1) = 1.75, times
            // SwimAnimSpeedModifier. The speed is 0 when not swimming.
            var speed = ((IsSwimming == true ? 1.5f : 0) + (IsSprinting == true ? 2 : 0))/(1 + Scale/3f)*
                        SwimAnimSpeedModifier;
            Animation["Walk-Stand"].speed = speed;
            Animation["Run-Stand"].speed = speed;
            Animation["Walk-Swim"].speed = speed;
        }

        protected override void OnAttemptToSwim()
        {
            if (IsSwimming == true)
            {
                // Sprinting scales speed by 2 * (0.5 + Energy) * _scale clamped to 0.7–1.3. On
                // land the speed is multiplied by 3 * Scale, and in water by 2.
                float speed = DragBoost*Fish.GlobalFishSpeed*CurrentSpeed*
                              (IsSprinting == true
                                  ? 2*(0.5f + Energy)*Mathf.Clamp(_scale, 0.7f, 1.3f)
                                  : 1)*TotalSpeedModfier*
                              (Standing == true ? (3*Scale) : (2));

                // Sprinting spends Energy equal to the computed speed on each call.
                if (IsSprinting == true)
                    Energy -= speed;

                if (Standing == false)
                {
                    rigidbody.AddRelativeForce(GoVector*speed*FixedDeltaTime()*500*(1f - Slow), ForceMode.VelocityChange);
                }

                if (Standing == true)
                {
                    // On land the speed is halved, and cut again to 36 percent when walking.
                    // Example: Scale 1, walking gives 3 * 0.5 * 0.36 = 0.54 of the base, against 2
                    // in water.
                    speed *= 0.5f;

                    if (IsSprinting == false)
                        speed *= 0.36f;

                    // Because the model is yawed 180 degrees from its ground-aligned rotation, its
                    // -forward axis is the ground-aligned heading. The walking push therefore
                    // follows the slope.
                    rigidbody.AddForce(
                        Animation.transform.rotation*-Vector3.forward*speed*FixedDeltaTime()*500*(1f - Slow),
                        ForceMode.VelocityChange);
                }
            }
            else
            {
                // With no input on land, velocity drops to 70 percent per call, so the seal stops
                // quickly unless RigidControll is set.
                if (Standing == true && RigidControll == false)
                    rigidbody.velocity *= 0.7f;
            }
        }

        protected override void SetupDrag()
        {
            // Called from FixedUpdate only when Standing flips. Land uses drag 1 and water uses
            // 0.75, both scaled by DragBoost.
            float drag = Standing == true ? 1f : 0.75f;

            GetComponent<Rigidbody>().drag = drag*DragBoost;
            GetComponent<Rigidbody>().angularDrag = drag*DragBoost;
        }

        protected override void ApplyGravity()
        {
            // Only pushes down when airborne above the water line. Standing seals are held down by
            // FixedUpdate instead, and submerged ones get no gravity here.
            if (Standing == false && IsAboveWaterLevel == true && rigidbody != null)
                rigidbody.AddForce(Vector3.down*0.5f, ForceMode.VelocityChange);
        }

        protected override void SeekFood()
        {
            base.SeekFood();
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();

            // In a networked session only the object with authority runs the ground check below;
            // others keep the Standing value they already had.
            if (CustomNetworkManager.IsClient || CustomNetworkManager.IsServer)
            {
                if (this.hasAuthority == false)
                {
                    return; //jump from net call, if client don't have autority
                }
            }

            bool last = Standing;
            Standing = false;

            if (IsAboveWaterLevel == true)
            {
                // The ray starts one unit above the body and reaches 1.5 * Scale down, limited by
                // layer mask 256. It is only cast above the water level, so a seal under water is
                // never Standing.
                if (Physics.Raycast(transform.position + Vector3.up, Vector3.down, out hit, 1.5f*Scale,
                    256))
                {
                    Standing = true;
                }
            }

            // Once standing, if the ground is more than 1.1 * Scale below the ray origin, the seal
            // is pulled down to keep it in contact.
            if (Standing == true && hit.distance > 1.1f*Scale)
            {
                rigidbody.AddForce(Vector3.down*0.3f, ForceMode.VelocityChange);
            }

            // The collider is halved when landing and doubled when leaving land. Since this only
            // runs on a change, the pair restores the original radius.
            if (last != Standing)
            {
                if (Standing == true)
                    GetComponent<CapsuleCollider>().radius = GetComponent<CapsuleCollider>().radius*0.5f;
                else
                    GetComponent<CapsuleCollider>().radius = GetComponent<CapsuleCollider>().radius*2f;

                SetupDrag();
            }

            // AI seals are regularly forced back into swimming, so they rarely stay idle.
            if (Chance(20) && IsMyPlayer == false)
                IsSwimming = true;
        }

        protected override void DodgeObtacle()
        {
            // Runs on about 70 percent of calls. The probe length grows with Scale and current
            // speed.
            if (UnityEngine.Random.Range(0f, 100f) < 70f)
            {
                RaycastHit hit;

                if (Physics.Raycast(new Ray(Position, Forward + new Vector3((float) UnityEngine.Random.Range(-1, 1), (float) UnityEngine.Random.Range(-1, 1), (float) UnityEngine.Random.Range(-1, 1))), out hit,
                    2.5f*Scale + 1f + Magnitude,
                    256))
                {
                    var rand = hit.normal;

                    // Turns the target by up to 10 degrees toward the hit surface's normal, once
                    // with an up reference and once with a down reference, steering away from the
                    // obstacle.
                    TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(rand, Vector3.up),
                        10f);
                    TargetRotation = Quaternion.RotateTowards(TargetRotation,
                        Quaternion.LookRotation(rand, Vector3.down),
                        10f);
                }
            }
        }

        protected override void RotateToTargetFree()
        {
            if (RigidControll == true)
                return;

            // Angular velocity is cleared so MoveRotation alone decides the turn and leftover
            // torque does not fight it.
            rigidbody.angularVelocity = Vector3.zero;

            var eu = TargetRotation.eulerAngles;
            // Roll is bled off by at most 3 degrees per second, or 2.55 for AI seals, while pitch
            // and yaw are kept.
            TargetRotation =
                Quaternion.RotateTowards(TargetRotation,
                    Quaternion.Euler(new Vector3(eu.x, eu.y, 0)),
                    3f*Time.deltaTime*((IsContolledExternaly == true) ? 1f : 0.85f)); //removing roll to make it cute

            rigidbody.MoveRotation(Quaternion.Lerp(rigidbody.rotation, TargetRotation, Time.deltaTime*5f));
        }

        protected override void TorqueRigid()
        {
            float speed = 1;

            if (Standing == false)
            {
                // The torque strength follows the clip's playback time modulo a period, so turning
                // pulses with the stroke. Example: Walk-Stand time 1.0 gives (1.0 % 0.4) * 3 =
                // 0.6.
                speed *= Animation["Walk-Swim"].time%3f;
            }

            if (Standing == true)
            {
                speed *= Animation["Walk-Stand"].time%0.4f*3f;
            }

            if (Standing == true)
            {
                // On land the target takes pitch and roll from the ground normal and yaw halfway
                // between the current heading and the normal's yaw.
                var eulerTarget = TargetRotation.eulerAngles;

                Quaternion normalRotationZ = Quaternion.FromToRotation(Vector3.up, hit.normal);
                TargetRotation = Quaternion.Euler(new Vector3(normalRotationZ.eulerAngles.x,
                    Mathf.LerpAngle(eulerTarget.y, normalRotationZ.eulerAngles.y, 0.5f), normalRotationZ.eulerAngles.z));
            }
            else
            {
                // In water the target drifts toward the current rotation, which damps the steering
                // over time.
                TargetRotation = Quaternion.Lerp(TargetRotation, transform.rotation, FixedDeltaTime()*2f);
            }

            // Torque is applied only when the forward axes are not close to perpendicular (|dot| >
            // 0.3, about 72 degrees either way). It is divided by Scale, so larger seals turn more
            // slowly.
            if (Mathf.Abs(Vector3.Dot(Forward, TargetRotation*Vector3.forward)) > 0.3f)
            {
                rigidbody.AddTorque(
                    Vector3.Cross(transform.forward, TargetRotation*Vector3.forward)*speed*5f*DragBoost/Scale,
                    ForceMode.VelocityChange
                    );
            }

            if (Mathf.Abs(Vector3.Dot(transform.up, TargetRotation*Vector3.up)) > 0.3f)
            {
                rigidbody.AddTorque(Vector3.Cross(transform.up, TargetRotation*Vector3.up)*speed*5f*DragBoost/Scale,
                    ForceMode.VelocityChange);
            }
        }

        protected override void RandomMovement(float ACTION = 1)
        {
            base.RandomMovement(ACTION);

            if (Standing == false)
            {
                if (Chance(10))
                {
                    var eulerangles = TargetRotation.eulerAngles;

                    // In water, on a Chance(10) roll, a seal below 0.3 oxygen pitches to -80
                    // degrees (nose up) to surface, and one above 0.9 pitches to 80 degrees to
                    // dive.
                    if (breathing.Oxygen < 0.3f)
                    {
                        TargetRotation = Quaternion.Euler(-80, eulerangles.y, 0);
                    }
                    else if (breathing.Oxygen > 0.9f)
                    {
                        TargetRotation = Quaternion.Euler(80, eulerangles.y, 0);
                    }
                }
            }

            if (Standing == true)
            {
                // On land the seal occasionally turns up to 15 degrees toward the fixed point
                // (1024, 1024, 0).
                if (Chance(5)) //Standing
                    TargetRotation = Quaternion.RotateTowards(TargetRotation,
                        Quaternion.LookRotation(new Vector3(1024, 1024, 0) - Position),
                        15f);
            }
        }

        private void UNetVersion()
        {
        }

        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            // Adds no fields of its own; it reports whatever the base class wrote.
            bool wrote = false;

            wrote = base.OnSerialize(writer, forceAll) || wrote;

            return wrote;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            // Reads only what the base class serialized, matching OnSerialize.
            base.OnDeserialize(reader, initialState);
        }
    }
}
