/*
 * Drives a creature that crawls along surfaces on physics layer 8 (mask 256). Its AI methods
 * (RandomMovement, EatTarget, Escape, StayWithGroup, DodgeObtacle) only set TargetRotation,
 * GoVector, IsSwimming and IsSprinting. Movement and ApplyGravity turn those into forces, and
 * FixedUpdate turns them into steering torque. Movement also writes _grounded, which ApplyGravity
 * reads, so gravity uses the last ground check Movement made. Update blends the Idle, Walk, Swim
 * and OpenMouth animations from the same state, on a timer of about 0.03 seconds.
 */
using UnityEngine;
using Assets.Code.GameLogic.Things;
using UnityEngine.Networking;
using Assets.Code.GameLogic.Things.SpecialFishes;
using Assets.Code.GameLogic.UI.Settings;


namespace Assets.Code.GameLogic.Things
{
    public class Leech : LivingEntity
    {
        /// <summary>
        /// True when Movement's short downward raycast hit a surface within half of Scale.
        /// </summary>
        bool _grounded = false;

        //Optimization
        float updateTime = 0;
        /// <summary>
        /// updateTime collects frame time until the animation blend runs, and SwimSpeed is the
        /// smoothed blend weight kept between those runs.
        /// </summary>
        float SwimSpeed = 0;

        protected override void Start()
        {
            base.Start();
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();

            // In a networked session only the instance with authority simulates, while offline
            // play always runs this.
            if ((CustomNetworkManager.IsClient || CustomNetworkManager.IsServer) && !hasAuthority) return;

            if (!Stunned && !Dead)
            {
                // Torque steering pauses while anything is listed in Bitten.
                if(Bitten.Count == 0)
                {
                    //**************************Rotation**************************************//
                    if (Mathf.Abs(Vector3.Dot(transform.forward, TargetRotation * Vector3.forward)) > 0.01f)
                    {
                        // The cross product's length is the sine of the angle between forward and
                        // the target forward, so a 30 degree error gives 0.5 * 60 = 30 rad/s² of
                        // angular acceleration, and this is applied only while the absolute dot
                        // exceeds 0.01.
                        rigidbody.AddTorque(Vector3.Cross(transform.forward, TargetRotation * Vector3.forward) * 60, ForceMode.Acceleration);
                    }

                    if (Mathf.Abs(Vector3.Dot(transform.up, TargetRotation * Vector3.up)) > 0.01f)
                    {
                        // Same steering for the up axis with a weaker gain of 40, which aligns
                        // roll toward TargetRotation.
                        rigidbody.AddTorque(Vector3.Cross(transform.up, TargetRotation * Vector3.up) * 40, ForceMode.Acceleration);
                    }
                }
            }
        }

        //Animation
        protected override void Update()
        {
            base.Update();

            updateTime += Time.deltaTime;

            // The blend runs at most about once per 0.03 seconds, whatever the frame rate.
            if (updateTime > 0.03f)
            {
                if (Dead)
                {
                    // Returning here skips the reset of updateTime, so a dead leech re-enters this
                    // block and stops its animations every frame.
                    Animation.Stop();
                    return;
                }

                if (MediumDetail)
                {
                    //Swim Animation Speed
                    if (IsSprinting)
                    {
                        // The target weight is 0 when not swimming. Otherwise it is 0.5 +
                        // Magnitude / MovemSpeed² + 0.2, and the 0.2 is always added in this
                        // branch, e.g. Magnitude 2 and MovemSpeed 2 give 0.5 + 0.5 + 0.2 = 1.2.
                        float len = IsSwimming ? 0.5f + Magnitude / MovemSpeed / MovemSpeed + (IsSprinting ? 0.2f : 0) : 0;

                        // With t = deltaTime * 5, a 0.02 s frame moves SwimSpeed 10% of the way to
                        // len, and being unclamped, values above 1 pass straight into the blend
                        // weights.
                        SwimSpeed = Mathf.LerpUnclamped(SwimSpeed, len, Time.deltaTime * 5);

                        // Sprinting plays the Swim clip and zeroes Walk.
                        Animation.Blend("Idle", (1 - SwimSpeed));
                        Animation.Blend("Swim", SwimSpeed);
                        Animation.Blend("Walk", 0);

                        // Playback speeds up with SwimSpeed and less so for larger Scale, e.g.
                        // SwimSpeed 1 and Scale 1 give 1 + 1/8 + 0.8 = 1.925.
                        Animation["Swim"].speed = 1f + SwimSpeed / (3f + Scale * 5) + (IsSprinting ? 0.8f : 0f);
                    }
                    else
                    {
                        // Same target formula, but IsSprinting is false here so the 0.2 term is 0.
                        float len = IsSwimming ? 0.5f + Magnitude / MovemSpeed / MovemSpeed + (IsSprinting ? 0.2f : 0) : 0;

                        SwimSpeed = Mathf.LerpUnclamped(SwimSpeed, len, Time.deltaTime * 5);

                        Animation.Blend("Idle", (1 - SwimSpeed));
                        Animation.Blend("Walk", SwimSpeed);
                        Animation.Blend("Swim", 0);

                        // Walk starts from speed 2, e.g. SwimSpeed 0.5 and Scale 0.2 give 2 +
                        // 0.5/4 = 2.125.
                        Animation["Walk"].speed = 2f + SwimSpeed / (3f + Scale * 5) + (IsSprinting ? 0.8f : 0f);
                    }
                }
                
                updateTime = 0;
            }

            // The mouth runs every frame, outside the timer, so it follows Action without delay.
            if (MediumDetail)
            {
                //Action Animations
                bool act = false;

                // The mouth opens whenever an Action object is assigned and active.
                if (Action != null && Action.gameObject.activeSelf)
                {
                    act = true;
                }

                Animation.Blend("OpenMouth", act ? 1 : 0);
                // Speed 0 freezes the clip so its time can be driven directly from OpenMouthAnim /
                // 3.
                Animation["OpenMouth"].speed = act ? 0 : 1;

                if (act)
                {
                    Animation["OpenMouth"].time = OpenMouthAnim / 3f;
                }
            }
        }

        //AI
        protected override void Movement()
        {
            if (Dead) return;

            //Controll for player
            if (IsMyPlayer && !Stunned)
            {
                if (RigidControll)
                {
                    //**************************Rotation**************************************//
                    if (Mathf.Abs(Vector3.Dot(transform.forward, TargetRotation * Vector3.forward)) > 2f)
                    {
                        rigidbody.AddTorque(Vector3.Cross(transform.forward, TargetRotation * Vector3.forward) * 40, ForceMode.VelocityChange);
                    }

                    if (Mathf.Abs(Vector3.Dot(transform.up, TargetRotation * Vector3.up)) > 2f)
                    {
                        rigidbody.AddTorque(Vector3.Cross(transform.up, TargetRotation * Vector3.up) * 10, ForceMode.VelocityChange);
                    }
                }
                else
                {
                    // Group following only applies when nothing external controls the leech.
                    if (Group != null && !IsContolledExternaly) StayWithGroup();

                    Vector3 targetDir = TargetRotation.eulerAngles;

                    // Eases the target toward the same pitch and yaw with zero roll, by 0.85
                    // degrees per call, or 0.1 when externally controlled.
                    TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.Euler(new Vector3(targetDir.x, targetDir.y, 0)), IsContolledExternaly ? 0.1f : 0.85f);

                    //Stability
                    Vector3 V = transform.InverseTransformDirection(rigidbody.velocity);

                    // In local space, 10% of sideways and vertical velocity is removed and the
                    // same amount is added forward, e.g. local velocity (2, -1, 0) gets (-0.2,
                    // 0.1, 0.3).
                    rigidbody.AddRelativeForce(new Vector3(-V.x, -V.y, Mathf.Abs(V.y) + Mathf.Abs(V.x)) * 0.1f, ForceMode.VelocityChange);
                }
            }

            //Ground Movement Simulation
            RaycastHit info;
            // The ray points along local down, so on a wall or ceiling it checks that surface
            // rather than the floor.
            _grounded = Physics.Raycast(Position, transform.up * -1, out info, Scale * 0.5f, 256);

            if (!_grounded)
            {
                // A surface between 0.5 and 1.5 Scale away pulls the leech back against its
                // normal.
                if (Physics.Raycast(Position, transform.up * -1, out info, Scale * 1.5f, 256))
                {
                    rigidbody.AddForce(-info.normal, ForceMode.VelocityChange);
                }
                else
                {
                    // With no surface in reach, this negates the x component of the TargetRotation
                    // quaternion and then falls at 3 m/s².
                    if (!IsContolledExternaly) TargetRotation.x *= -1;

                    rigidbody.AddForce(Vector3.down * 3f, ForceMode.Acceleration);
                }
            }
            else
            {
                if (IsSwimming)
                {
                    //Swim & Walk
                    float vel = 0.8f * CurrentSpeed;

                    // Crawling pushes along GoVector in local space by 0.4 * CurrentSpeed per
                    // call, independent of mass.
                    rigidbody.AddRelativeForce(GoVector * vel / 2f, ForceMode.VelocityChange);

                    //Sprint
                    if (IsSprinting && Energy > 0.6f)
                    {
                        // A sprint is one hop: it costs 0.6 Energy, clears IsSprinting, and adds a
                        // 7.5 impulse along local up plus GoVector, only while grounded.
                        Energy -= 0.6f;
                        IsSprinting = false;
                        rigidbody.AddRelativeForce((Vector3.up + GoVector) * 7.5f, ForceMode.VelocityChange);
                    }
                }
            }

            // The base movement runs after the leech's own forces.
            base.Movement();
        }

        //AI FUNCTIONS

        //Stay With Group
        protected virtual void StayWithGroup()
        {
            // Callers must check Group for null first, and nothing happens while the leech is
            // within Group.Density of the center.
            var groupDist = Vector3.Distance(Position, Group.Center);

            if (groupDist > Group.Density)
            {
                // Steers up to 3 degrees toward a point ahead of the group center along
                // Group.Direction, and copies the leader's sprint flag.
                TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(Group.Center + Group.Direction - Position, transform.up), 3);
                IsSwimming = true;

                IsSprinting = Group.Leader.IsSprinting;
            }
        }

        //Random Move
        protected override void RandomMovement(float ACTION = 1)
        {
            //Go
            if (Chance(15 * Activity))
            {
                // Each random roll uses a chance scaled by Activity.
                IsSwimming = true;
                GoVector = Vector3.forward;
            }

            //Change Dir
            if (Chance(20 * Activity))
            {
                RaycastHit info;

                //Scene Reflection
                if (!IsContolledExternaly)
                    if (Physics.Raycast(Position, Vector3.down, out info, Scale * 0.75f, 256))
                    {
                        // Reflects the heading off the ground normal found within 0.75 Scale
                        // straight below, blended 10% so it turns gradually.
                        TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.LookRotation(Vector3.Reflect(TargetRotation * Vector3.forward, info.normal)), 0.1f);
                    }

                //Turn Rotation
                Vector3 RandomRot = TargetRotation.eulerAngles;

                // Adds up to ±25 degrees of pitch and yaw jitter, blended halfway.
                TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.Euler(new Vector3(RandomRot.x + Random.Range(-25f, 25f), RandomRot.y + Random.Range(-25f, 25f), RandomRot.z)), 0.5f);
            }

            //Stop
            if (IsSwimming && Chance(10))
            {
                IsSwimming = false;
            }
        }

        //Dodge Obstacle
        protected override void DodgeObtacle()
        {
            RaycastHit H;

            // The probe points randomly between forward and local down, and its length grows with
            // size and speed, e.g. Scale 1 and Magnitude 2 give 1.5 + 1 + 2 = 4.5.
            if (Chance(10))
                if (Physics.Raycast(new Ray(Position, Vector3.LerpUnclamped(Forward, -transform.up, Random.Range(0f, 1f))), out H, 1.5f * Scale + 1 + Magnitude, 256))
                {
                    Vector3 hitNormal = H.normal;

                    // Two 2 degree turns toward facing along the hit normal, with opposite up
                    // vectors, so a hit can turn the target by up to 4 degrees.
                    TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(hitNormal, Vector3.up), 2);
                    TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(hitNormal, Vector3.down), 2);
                }
        }

        //Gravity
        protected override void ApplyGravity()
        {
            // Gravity applies when off a surface unless sprinting with at least 0.05 Energy, and
            // always above the water level.
            if ((!_grounded && (!IsSprinting || Energy < 0.05f)) || IsAboveWaterLevel)
            {
                rigidbody.AddForce(Vector3.down * 3f, ForceMode.Acceleration);
            }
        }

        //Eat Target
        protected override void EatTarget()
        {
            // With a group, prey farther than 15 units from the group center is dropped.
            if(Group != null && TargetToEat != null)
            {
                float len = Vector3.Distance(TargetToEat.Position, Group.Center);

                if (len > 15)
                {
                    TargetToEat = null;
                    return;
                }
            }

            // A predator more than 1.5 times larger within 1 unit is faced while backing away
            // (GoVector back), with a random bite and jittered heading.
            if (TargetToEat is Predator && TargetToEat.GetScale > Scale * 1.5 && Vector3.Distance(TargetToEat.Position, Position) < 1)
            {
                GoVector = Vector3.back;

                //Attack & Sprint
                IsSwimming = true;
                // Chance(50) picks the cast flag at random.
                if (Chance(25f)) Cast(DamageAction, Chance(50));

                IsSprinting = true;

                TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(TargetToEat.Position - Position, transform.up), 3);

                //Turn Rotation
                if (Chance(15 + 10f * Skill * Activity))
                {
                    Vector3 RandomRot = TargetRotation.eulerAngles;

                    TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.Euler(new Vector3(RandomRot.x + Random.Range(-90f, 90f), RandomRot.y + Random.Range(-90f, 90f), RandomRot.z)), 0.5f);
                }

                return;
            }
            else GoVector = Vector3.forward;

            if (TargetToEat != null)
            {
                // At difficulty 0 the target is sometimes dropped on each call.
                if (Gameplay.Diff == 0)
                {
                    if (Chance(3))
                    {
                        TargetToEat = null;
                        return;
                    }
                }

                Vector3 TrgPos = TargetToEat.Position - Position;
                float tDist = TrgPos.magnitude;

                //Raycast
                if (Chance(10))
                {
                    RaycastHit hit;

                    // Any layer-8 hit between the leech and its prey blocks the view and drops the
                    // target.
                    if (Physics.Raycast(new Ray(Position, TrgPos.normalized), out hit, tDist, 256))
                    {
                        TargetToEat = null;
                        return;
                    }
                }

                //Look to Target
                if (Chance(33 * Skill))
                    TargetRotation = Quaternion.LookRotation(TrgPos, Vector3.up);

                //Check Angle
                float MaxAngle = 35;
                // Prey more than 35 degrees off forward gets the action cast and then a return, so
                // sprinting and closing in wait until it is in front.
                float TrgAngle = Vector3.Angle(Forward,TargetToEat.Position - Position);

                if (TrgAngle > MaxAngle)
                {
                    //Turn to target
                    if (Chance(5)) IsSwimming = !IsSwimming;

                    // Prey smaller than Scale * EAT_SCALE * EatModifier is consumed, and larger
                    // prey is damaged.
                    if (TargetToEat.GetScale < Scale * EAT_SCALE * EatModifier)
                    {
                        Cast(DamageAction, false);
                        Cast(ConsumeAction, true);
                    }
                    else
                    {
                        Cast(DamageAction, true);
                        Cast(ConsumeAction, false);
                    }

                    return;
                }
                else
                {
                    //Sprint
                    if (tDist > 2 * Scale && Energy > 90 || TrgPos.normalized.y > 0.5f)
                    {
                        IsSwimming = true;
                        IsSprinting = true;
                    }
                    else
                    {
                        if (Energy < 20)
                        {
                            IsSwimming = true;
                            IsSprinting = false;
                        }
                    }

                    //Close
                    if (tDist <= 5 * Scale)
                    {
                        IsSwimming = true;

                        {
                            // Within 5 Scale and with no action running, the leech occasionally
                            // picks consume or damage by prey size.
                            if (Action == null && Chance(10))
                            {
                                if (TargetToEat.GetScale < Scale * EAT_SCALE * EatModifier)
                                {
                                    Cast(DamageAction, false);
                                    Cast(ConsumeAction, true);
                                }
                                else
                                {
                                    Cast(DamageAction, true);
                                    Cast(ConsumeAction, false);
                                }
                            }
                            else
                            {
                                // Once the prey is inside _eater's trigger, both actions are
                                // cancelled.
                                if (_eater.thingsIn.Contains(TargetToEat))
                                {
                                    Cast(DamageAction, false);
                                    Cast(ConsumeAction, false);
                                }
                            }      
                        }
                    }

                    // A small chance each call stops both actions and gives up the chase.
                    if (Chance(3))
                    {
                        Cast(DamageAction, false);
                        Cast(ConsumeAction, false);

                        //Drop
                        TargetToEat = null;
                    }
                }
            }
            else
            {
                // With no prey, biting stops and the leech wanders.
                Cast(DamageAction, false);
                RandomMovement();
            }
        }

        //Run from Target
        protected override void Escape()
        {
            // A pursuer less than 1.5 times the leech's size is confronted rather than fled,
            // backing away while facing it and biting at random.
            if (TargetToEscape.Scale < Scale * 1.5)
            {
                GoVector = Vector3.back;

                //Attack & Sprint
                IsSwimming = true;
                if (Chance(25f)) Cast(DamageAction, Chance(50));

                IsSprinting = true;

                TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(TargetToEscape.Position - Position, transform.up), 3);

                //Turn Rotation
                if (Chance(15 + 10f * Skill * Activity))
                {
                    Vector3 RandomRot = TargetRotation.eulerAngles;

                    TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.Euler(new Vector3(RandomRot.x + Random.Range(-90f, 90f), RandomRot.y + Random.Range(-90f, 90f), RandomRot.z)), 0.5f);
                }
            }
            else
            {
                GoVector = Vector3.forward;

                // Larger pursuers use the base escape with forward movement restored.
                base.Escape();
            }
        }

        //Find Something to Eat in View Radius
        protected override void FindTargetToEat()
        {
            base.FindTargetToEat();

            // Runs only when the base search found nothing, and takes the first match in View's
            // list order.
            if(TargetToEat == null && View != null)
            {
                for (int i = 0; i < View.thingsIn.Count; i++)
                {
                    ActiveThing at = View.thingsIn[i];

                    //if Living Thing
                    if (at is LivingEntity && at.Scale < Scale * 1.5f && !(at is Lobster))
                    {
                        TargetToEat = at;
                        return;
                    }
                }
            }
        }

        #region UNET

        private void UNetVersion()
        {
        }

        /// <summary>
        /// No extra fields are written, and the result is true only if the base wrote anything.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool wroteSyncVar = false;

            if (base.OnSerialize(writer, forceAll))
            {
                wroteSyncVar = true;
            }

            return wroteSyncVar;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
        }

        #endregion
    }
}
