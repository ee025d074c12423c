/*
 * Runs a physics-driven turtle whose AI chooses where to go and whose physics carries it there.
 * The AI overrides (EatTarget, Escape, RandomMovement, FindTargetToEat, TakeDamage) write
 * TargetRotation, GoVector, IsSwimming and IsSprinting. FixedUpdate and Movement read those values
 * to apply torque and forces to the Rigidbody, and LateUpdate bends the neck bones toward a
 * smoothed TargetRotation. Movement sets _grounded by raycast, and Update and ApplyGravity read it
 * to pick walk blending and gravity. While isHidden is set, steering, neck, locomotion blending
 * and movement stop, and incoming damage is cut. Start has to capture the neck rest rotations
 * before LateUpdate uses them.
 */
using UnityEngine;
using Assets.Code.GameLogic.Things.SpecialFishes;
using Assets.Code.Libaries.Generic;
using Assets.Code.GameLogic.UI.Settings;
using Assets.Code.Maps;
using Assets.Code.Things;
using Assets.Code.GameLogic;
using UnityEngine.Networking;


namespace Assets.Code.GameLogic.Things
{
    public class Turtle : Assets.Code.LivingEntity
    {
        /// <summary>
        /// Set on every Movement call by a downward raycast of length Scale * 0.5 along the
        /// turtle's own down axis.
        /// </summary>
        bool _grounded = false;
        /// <summary>
        /// Collects frame time so that locomotion blending runs at most once every 0.03 seconds.
        /// </summary>
        private float updateTime = 0;
       /// <summary>
       /// Smoothed blend weight shared by Idle and either Swim or Walk, eased toward a target speed
       /// in Update.
       /// </summary>
       private float SwimSpeed;
        public bool isHidden = false;
        public Transform NeckLow;
        public Transform NeckHigh;
        /// <summary>
        /// Rest rotations captured in Start. LateUpdate multiplies them onto a look rotation so
        /// each bone keeps its offset.
        /// </summary>
        Quaternion NeckLowInitialRotation;
        Quaternion NeckHighInitialRotation;
        Quaternion SmoothedRotaion;

        protected override void Start()
        {
            base.Start();
            // With NeckLow as the mixing transform, OpenMouth only drives the neck hierarchy and
            // layers over the body clips.
            if (HasOpenMouthAnimation)
            {
                Animation["OpenMouth"].AddMixingTransform(NeckLow);
            }
            NeckHighInitialRotation = NeckHigh.transform.rotation;
            NeckLowInitialRotation = NeckLow.transform.rotation;
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();

            // In a networked session only the instance with authority steers. Offline play always
            // steers.
            if (CustomNetworkManager.IsClient || CustomNetworkManager.IsServer)
            {
                if (!hasAuthority) return;
            }

            if (!Stunned && !Dead && !isHidden)
            {
                // Torque gain: 70 for the local player and 40 otherwise. The up-axis correction
                // uses half of it.
                float rP = ((IsMyPlayer)?70: 40);

                // Steering applies while swimming, or on land once the body faces more than 90
                // degrees away from the target direction.
                if (IsSwimming || (Vector3.Angle(transform.forward, TargetRotation * Vector3.forward) > 90))
                {
                    // The cross product's length is the sine of the angle between the two vectors,
                    // so the torque fades as they align. The dot test skips the push when they are
                    // within about 0.6 degrees of perpendicular.
                    if (Mathf.Abs(Vector3.Dot(transform.forward, TargetRotation * Vector3.forward)) > 0.01f)
                        GetComponent<Rigidbody>().AddTorque(Vector3.Cross(transform.forward, TargetRotation * Vector3.forward) * rP, ForceMode.Acceleration);
                    if (Mathf.Abs(Vector3.Dot(transform.up, TargetRotation * Vector3.up)) > 0.01f)
                        GetComponent<Rigidbody>().AddTorque(Vector3.Cross(transform.up, TargetRotation * Vector3.up) * rP / 2, ForceMode.Acceleration);
                }
            }
        }

        protected override void LateUpdate()
        {
            // While hidden, the neck keeps whatever pose the animation gave it.
            if (isHidden) return;
            // Eases at 5 per second. At 60 fps each frame moves about 8% of the remaining way.
            SmoothedRotaion = Quaternion.Lerp(SmoothedRotaion, TargetRotation, Time.deltaTime * 5f);

            // LateUpdate runs after animation, so these writes override the animated pose. Each
            // frame the lower bone moves 35% and the upper 60% of the way toward the look
            // rotation, so the head leads the neck.
            NeckLow.rotation = Quaternion.LerpUnclamped(NeckLow.transform.rotation, Quaternion.LookRotation(SmoothedRotaion * Vector3.forward, transform.up) * NeckLowInitialRotation, 0.35f);
            NeckHigh.rotation = Quaternion.LerpUnclamped(NeckHigh.transform.rotation, Quaternion.LookRotation(SmoothedRotaion * Vector3.forward, transform.up) * NeckHighInitialRotation, 0.6f);
        }

        protected override void Update()
        {
            base.Update();
            updateTime += Time.deltaTime;
            if (updateTime > 0.03f)
            {
                // The return leaves all of Update, so the mouth blending below is also skipped on
                // this tick.
                if(Dead)
                {
                    Animation.Stop();
                    return;
                }
             
                if (MediumDetail &&!isHidden)
                {
                    if (IsSprinting)
                    {
                        // Example while swimming and sprinting: Magnitude 2 and MovemSpeed 2 give
                        // 0.5 + 2/2/2 + 0.2 = 1.2. When not swimming the target is 0 and the swim
                        // weight decays.
                        float speed = IsSwimming ? 0.5f + Magnitude / MovemSpeed / MovemSpeed + (IsSprinting ? 0.2f : 0f) : 0;
                        // Moves SwimSpeed 5 * deltaTime of the way toward speed each tick, which
                        // gives exponential smoothing.
                        SwimSpeed += (speed - SwimSpeed) * Time.deltaTime * 5;
                        Animation.Blend("Idle", (1f - SwimSpeed));
                        Animation.Blend("Swim", SwimSpeed);
                        Animation.Blend("Walk", 0f);
                        // Example: Scale 1, SwimSpeed 1.6 and sprinting give 0.4 + 1.6/8 + 0.8 =
                        // 1.4.
                        Animation["Swim"].speed = 0.4f + SwimSpeed / (3f + Scale * 5f) + ((IsSprinting) ? 0.8f : 0);
                    }
                    else
                    {
                        // The walk weight only rises when both IsSwimming and _grounded are set.
                        // Otherwise it eases to 0 and Idle takes over.
                        float speed = (IsSwimming && _grounded) ? 0.5f + Magnitude / MovemSpeed / MovemSpeed + (IsSprinting ? 0.2f : 0f) : 0;
                        SwimSpeed += (speed - SwimSpeed) * Time.deltaTime * 5;
                        Animation.Blend("Idle", (1f - SwimSpeed));
                        Animation.Blend("Walk", SwimSpeed);
                        Animation.Blend("Swim", 0f);
                        Animation["Walk"].speed = 0.4f + SwimSpeed / (3f + Scale * 5f) + ((IsSprinting) ? 0.8f : 0);
                    }
                }
                updateTime = 0f;
            }

            if (MediumDetail && !isHidden)
            {

                // While EatDelay is positive, the mouth clip plays normally at full weight.
                if (EatDelay > 0f)
                {
                    Animation.Blend("OpenMouth", 1f);
                    Animation["OpenMouth"].speed = 1f;
                }
                else
                {
                    // Otherwise the clip is frozen and scrubbed by OpenMouthAnim: 0.5 puts it at
                    // 0.4 s. It fades in over 0.5 s once the value passes 0.01 and fades out below
                    // that.
                    bool should = OpenMouthAnim > 0.01f;
                    Animation.Blend("OpenMouth", should ? 1 : 0, 0.5f);
                    Animation["OpenMouth"].speed = 0f;
                    Animation["OpenMouth"].time = OpenMouthAnim * 0.8f;
                }
            }
        }

        protected override void Movement()
        {
            base.Movement();

            if (Dead || isHidden) return;

            //Side rotation         
            if (IsMyPlayer && !Stunned)
            {
                if (RigidControll)
                {
                    if (Mathf.Abs(Vector3.Dot(transform.forward, TargetRotation * Vector3.forward)) > 2)
                        GetComponent<Rigidbody>().AddTorque(Vector3.Cross(transform.forward, TargetRotation * Vector3.forward) * 70, ForceMode.VelocityChange);
                    if (Mathf.Abs(Vector3.Dot(transform.up, TargetRotation * Vector3.up)) > 2)
                        GetComponent<Rigidbody>().AddTorque(Vector3.Cross(transform.up, TargetRotation * Vector3.up) * 30, ForceMode.VelocityChange);
                }
                else
                {
                    // Takes the velocity in local axes, then removes 10% of the sideways and
                    // vertical parts and adds their size as forward speed. Local velocity (2, -1,
                    // 3) gains (-0.2, 0.1, 0.3).
                    Vector3 local = transform.InverseTransformDirection(GetComponent<Rigidbody>().velocity);
                    GetComponent<Rigidbody>().AddRelativeForce(new Vector3(-local.x, -local.y, Mathf.Abs(local.y) + Mathf.Abs(local.x)) * 0.1f, ForceMode.VelocityChange);
                }
            }

            //movement
            RaycastHit hit;
            // The same hit variable is reused by the longer probe further down.
            _grounded = Physics.Raycast(Position, transform.up * -1f, out hit, Scale * 0.5f, 256);
            //Iner rotation
            Vector3 TARGET = TargetRotation.eulerAngles;
            // Rolls the target back toward zero: it is rebuilt from its Euler x and y with z set
            // to 0, turning at most 0.1 degrees per call under external control and 0.85 degrees
            // otherwise.
            TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.Euler(new Vector3(TARGET.x, TARGET.y, 0)), (IsContolledExternaly ? 0.1f : 0.85f));

            if (IsSprinting)
            {
                if (IsSwimming)
                {
                    // Example: CurrentSpeed 4 gives speed 5. Energy drops by 0.05 and the velocity
                    // change is GoVector * 2.5. Sprinting without swimming adds no push.
                    float speed = (_grounded ? 1.25f : 1.25f) * CurrentSpeed;
                    Energy -= speed / 100;
                    GetComponent<Rigidbody>().AddRelativeForce(GoVector * speed / 2, ForceMode.VelocityChange);
                }

            }
            else
            {
                if (_grounded)
                {

                    if (IsSwimming)
                    {
                        // Walking force: a velocity change along GoVector of half the computed
                        // speed, applied only when grounded with IsSwimming set.
                        float speed = 0.5f * CurrentSpeed * (IsSprinting ? (1.5f * (0.33f + Energy)) : 1);
                        GetComponent<Rigidbody>().AddRelativeForce(GoVector * speed / 2, ForceMode.VelocityChange);
                    }

                }
                else
                {
                    // No ground within Scale * 0.5, but ground within Scale * 1.5. A velocity
                    // change of 1 against the surface normal pulls the turtle back onto it.
                    if (Physics.Raycast(Position, transform.up * -1f, out hit, Scale * 1.5f, 256))
                    {
                        GetComponent<Rigidbody>().AddForce(-hit.normal, ForceMode.VelocityChange);
                    }
                    else
                    {
                        // No ground in range. Unless under external control, the x component of
                        // the target quaternion is negated, and a constant 3 downward acceleration
                        // is added.
                        if(!IsContolledExternaly)TargetRotation.x *= -1; // autopilot 
                        GetComponent<Rigidbody>().AddForce(Vector3.down * 3, ForceMode.Acceleration);
                    }
                }
            }
        }


        protected override void RandomMovement(float ACTION = 1f)
        {

            // Re-rolls swimming. Integer Random.Range(0, 100) returns 0 to 99, so 29 of the 100
            // values turn swimming on.
            if (Chance(5))
            {
                IsSwimming = Random.Range(0, 100) > 70;
                GoVector = Vector3.forward;
            }

            if (Chance(20))
            {
                RaycastHit hit;
                // When ground is within Scale * 0.75 straight below, the target forward is
                // reflected off the ground normal, and the heading moves 10% of the way toward
                // that reflection.
                if (!IsContolledExternaly && Physics.Raycast(Position, Vector3.down, out hit, Scale * 0.75f, 256))
                {
                    TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.LookRotation(Vector3.Reflect(TargetRotation * Vector3.forward, hit.normal)), 0.1f); 
                }

                Vector3 angles7 = TargetRotation.eulerAngles;
                // Mixes a jitter of ±10 degrees pitch and ±30 degrees yaw with a look along
                // Position - Home + forward, weighted 30% toward the look. The current target then
                // moves halfway to that mix.
                TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.Lerp(Quaternion.Euler(new Vector3(angles7.x + Random.Range(-10f, 10f), angles7.y + Random.Range(-30f, 30f), angles7.z)), Quaternion.LookRotation(Position - Home + Vector3.forward), 0.3f), 0.5f);
                angles7 = TargetRotation.eulerAngles;
                // A second ±25 degree jitter on pitch and yaw, blended halfway in.
                TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.Euler(new Vector3(angles7.x + Random.Range(-25f, 25f), angles7.y + Random.Range(-25f, 25f), angles7.z)), 0.5f);
            }

            if (IsSwimming && Chance(10f))
            {
                IsSwimming = false;
            }
        }

        /// <summary>
        /// The body is empty and base.DodgeObtacle is not called, so no obstacle dodging runs for
        /// the turtle here.
        /// </summary>
        protected override void DodgeObtacle()
        {
        }

        protected override void ApplyGravity()
        {
            // Applies 10 downward acceleration when above the water level, or when off the ground
            // unless it is sprinting with Energy of at least 0.05. Airborne and sprinting with
            // Energy 0.03 still falls.
            if ((!_grounded && (!IsSprinting || (Energy < 0.05f))) || IsAboveWaterLevel)
            {
                GetComponent<Rigidbody>().AddForce(Vector3.down * 10f, ForceMode.Acceleration);
            }
        }

        protected override void EatTarget()
        {
            //If it's a preadtor chase it with increased speed  
            if (TargetToEat is Predator && TargetToEat.GetScale > Scale && Vector3.Distance(TargetToEat.Position, Position) < 1f)
            {

                GoVector = Vector3.back;
                IsSwimming = true;

                if (Chance(25))
                {
                    Cast(DamageAction, Chance(50));
                }

                IsSprinting = true;
                TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(TargetToEat.Position - Position, transform.up), 3f);

                if (Chance(15 + 10 * Skill * Activity))
                {
                    Vector3 angles = TargetRotation.eulerAngles;
                    TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.Euler(new Vector3(angles.x + Random.Range(-90f, 90f), angles.y + Random.Range(-90f, 90f), angles.z)), 0.5f);
                }
                return;
            }

            GoVector = Vector3.forward;

            if (TargetToEat != null)
            {

                // On Easy difficulty the target can be dropped on any call.
                if (JsonMonoSingleton<Gameplay, Gameplay.B, Gameplay.S, Gameplay.I, Gameplay.F>.Instance.Difficulty == Gameplay.Difficult.Easy)
                {
                    if (Chance(3))
                    {
                        //Lost focus 
                        TargetToEat = null;
                        return;
                    }
                }

                Food food = TargetToEat as Food;

                // Measured from the lower neck bone, so reach and line of sight start near the
                // head.
                Vector3 dif = (TargetToEat.Position - NeckLow.position);
                float targetDist = dif.magnitude;

                if (Chance(10f))
                {
                    RaycastHit hitInfo;
                    // The ray starts at the body Position but is only as long as the distance
                    // measured from the neck. Any hit drops the target.
                    if (Physics.Raycast(new Ray(Position, dif.normalized), out hitInfo, targetDist, 256))
                    {
                        TargetToEat = null;
                        return;
                    }
                }

                // The heading snaps straight at the target, with a chance that grows with Skill.
                if(Chance(33 * Skill))
                {
                    TargetRotation = Quaternion.LookRotation(dif, Vector3.up);
                }
                float targetAngle = 35f;
                // Angle between the body's forward and the target, measured from the body.
                float yAngle = Vector3.Angle(Forward, (TargetToEat.Position - Position));

                // Target outside a 35 degree cone: swimming may be toggled or stopped at random.
                // Consume is cast when the target's GetScale is below Scale * EAT_SCALE *
                // EatModifier, or when it is Food that can be sucked in under the current game
                // mode's flag. Damage is cast otherwise.
                if (yAngle > targetAngle)
                {
                    if (Chance(5))
                    {
                        IsSwimming = !IsSwimming;
                    }

                    if (Chance(5))
                    {
                        IsSwimming = false;
                    }

                    if (TargetToEat.GetScale < Scale * EAT_SCALE * EatModifier || (food != null && (JsonMonoSingleton<Gameplay, Gameplay.B, Gameplay.S, Gameplay.I, Gameplay.F>.Instance.GameMode == Gameplay.Mode.Survival ? food.CanBeSuckedInSurvival : food.CanBeSuckedIn)))
                    {
                        Cast(DamageAction, false);
                        Cast(ConsumeAction, true);
                    }
                    else {
                        Cast(DamageAction, true);
                        Cast(ConsumeAction, false);
                    }
                }
                else
                {
                    // Sprint-swims when the target is farther than 2 * Scale with Energy above 90,
                    // or when it lies more than 30 degrees above horizontal (normalized y above
                    // 0.5).
                    if ((targetDist > 2 * Scale && Energy > 90) || dif.normalized.y > 0.5f)
                    {
                        IsSwimming = true;
                        IsSprinting = true;
                    }
                    else
                    {
                        if (Energy < 20) IsSprinting = false;
                    }

                    // Within 5 * Scale, and only while no Action object is active, the same
                    // consume-or-damage choice is cast with Chance(10).
                    if (targetDist <= 5 * Scale)
                    {
                        bool casted = false;
                        if (Action == null || !Action.gameObject.activeSelf)
                        {
                            if (Chance(10))
                            {
                                if (TargetToEat.GetScale < Scale * EAT_SCALE * EatModifier || (food != null && (JsonMonoSingleton<Gameplay, Gameplay.B, Gameplay.S, Gameplay.I, Gameplay.F>.Instance.GameMode == Gameplay.Mode.Survival ? food.CanBeSuckedInSurvival : food.CanBeSuckedIn)))
                                {
                                    Cast(DamageAction, false);
                                    Cast(ConsumeAction, true);
                                }
                                else {
                                    Cast(DamageAction, true);
                                    Cast(ConsumeAction, false);
                                }
                                casted = true;
                            }
                        }

                        // If nothing was cast this call and the target is already inside the
                        // eater's volume, both casts are switched off.
                        if (!casted && _eater.thingsIn.Contains(TargetToEat))
                        {
                            Cast(DamageAction, false);
                            Cast(ConsumeAction, false);
                        }

                       
                    }

                    // Small chance on each call to give up the target and stop both casts.
                    if (Chance(3))
                    {
                        Cast(DamageAction, false);
                        Cast(ConsumeAction, false);
                        TargetToEat = null;
                    }


                }

            }
            else
            {
                // No target: stop damaging and wander.
                Cast(DamageAction, false);
                RandomMovement();
            }
        }

        protected override void Escape()
        {
            // A threat under 1.5 times this turtle's scale is faced and backed away from, and
            // Active.Activate runs below half health. Larger threats use base Escape with forward
            // movement.
            if (TargetToEscape.Scale < Scale * 1.5)
            {

                GoVector = Vector3.back;
                IsSwimming = true;

                if (Chance(25))
                {
                    Cast(DamageAction, Chance(50));
                }

                IsSprinting = true;
                TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(TargetToEscape.Position - Position, transform.up), 3f);

                if (Chance(15 + 10 * Skill * Activity))
                {
                    Vector3 angles = TargetRotation.eulerAngles;
                    TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.Euler(new Vector3(angles.x + Random.Range(-90f, 90f), angles.y + Random.Range(-90f, 90f), angles.z)), 0.5f);
                }

                if(Health < MaxHealth * 0.5f)
                {
                    Active.Activate(this);
                }

                return;
            }

            GoVector = Vector3.forward;

            base.Escape();
        }

        public override void TakeDamage(float damage, Assets.Code.LivingEntity Attacker, DamageType type)
        {
            // While hidden, an attacker other than itself is set to Escaping from this turtle, and
            // the damage drops to 30% (10 becomes 3) before base handling.
            if(isHidden && Attacker != this)
            {
                Attacker.state = State.Escaping;
                Attacker.TargetToEscape = this;
                damage *= 0.3f;

            }
            base.TakeDamage(damage, Attacker, type);
            // Retaliation: hunt the attacker, lower Anger by 1 within [-1, 1], add 2 Pain, lower
            // EyeSlide by 0.3 and record the time.
            if (Attacker != this)
            {
                StartHunting(Attacker);
                Anger = Mathf.Clamp(Anger - 1f, -1f, 1f);
                Pain += 2f;
                EyeSlide -= 0.3f;
                TimeTookDamage = Time.time;
            }

            // Below half health, and unless under external control, Active.Activate is called.
            if(!IsContolledExternaly && Health < MaxHealth * 0.5f)
            {
                Active.Activate(this);
            }
        }

        public override void Confront(ActiveThing other)
        {
            base.Confront(other);

            // Any LivingEntity that isn't another Turtle is hunted.
            if (other is LivingEntity && !(other is Turtle))
            {
                StartHunting(other);
            }
        }

        protected override void FindTargetToEat()
        {
            base.FindTargetToEat();
            if (TargetToEat == null)
            {
                // When nothing edible was found, a hidden turtle calls Active.Activate, and then
                // it hunts the first non-Turtle in its view list.
                if (isHidden) Active.Activate(this);
                //if he can't see any target move towards him
                if (View != null)
                {

                    //move towards the fish 
                    for (int i = 0; i < View.thingsIn.Count; i++)
                    {
                        var thing = View.thingsIn[i];
                        if (thing is Turtle) continue;

                        StartHunting(thing);
                        break;
                    }
                }
            }
        }

        #region UNET
        private void UNetVersion()
        {
        }

        /// <summary>
        /// Adds no sync data of its own. The result is whatever base.OnSerialize reports.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool wroteSyncVar = default(bool);
            bool baseWriter = base.OnSerialize(writer, forceAll);
            return (false || wroteSyncVar || baseWriter);
        }
        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
        }
        #endregion
    }
}
