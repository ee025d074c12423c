/*
 * Drives a crab that walks along surfaces, built on LivingEntity. Each physics step, Movement
 * casts a ray downward to set Grounded. Grounded then gates the walking force, jumps, the
 * walking-sound volume and the walk animation weights. The AI hooks (RandomMovement, DodgeObtacle,
 * EatTarget, Escape) change TargetRotation, GoVector and the swim and sprint flags, which Movement
 * and FixedUpdate turn into forces and torque. Update blends the walk and idle clips about every
 * 0.03 s from GoVector and a smoothed speed. Dealing or taking damage sends nearby group members
 * after the other party.
 */
using UnityEngine;
using UnityEngine.Networking;
using Assets.Code.GameLogic.Things.Group;
using Assets.Code.Generic;
using Assets.Code.GameLogic.Audio;
using Assets.Code.GameLogic.Things.SpecialFishes;
using Assets.Code.Things;

namespace Assets.Code.GameLogic.Things.Crabs
{
	public class Crab : LivingEntity
    {
        /// <summary>
        /// Assigned by CrabDamager.Start, so it stays null until that component has started.
        /// </summary>
        public CrabDamager Damager { get; set; }
        /// <summary>
        /// Grows by CurrentSpeed * 1.1 in every physics step where AddWalkForce runs, since speed
        /// is 5.5 * CurrentSpeed and a fifth of that is added.
        /// </summary>
        public float LegTime;
		public float cos;
        /// <summary>
        /// Seconds since the last animation refresh in Update; reset to zero only after a completed
        /// refresh.
        /// </summary>
        private float updateTime;
        /// <summary>
        /// Smoothed walk blend weight, eased toward a goal in Update; it can exceed 1 at high
        /// speed.
        /// </summary>
        private float SwimSpeed;
        /// <summary>
        /// Counts down every frame; once below zero, the idle variant is faded out and the plain
        /// Idle clip back in.
        /// </summary>
        private float RandomAnimTime;
        /// <summary>
        /// Name of the current idle variant clip, from "Idle0" to "Idle3".
        /// </summary>
        private string RandomAnim = "Idle0";
        /// <summary>
        /// Rewritten by every Movement call; read by the walking sound, the walk animation goal and
        /// ApplyGravity.
        /// </summary>
        [HideInInspector]
        public bool Grounded = false;

        protected override void Awake()
        {
            base.Awake();
            // The walking sound loops, so it has to be stopped explicitly when the crab dies.
            OnDeath += () => { if(Swim != null) Swim.Stop(); };
        }

        protected override void SetupSwimSound()
        {
            // A looping 3D source that starts silent; SetupSwimVolume sets the real loudness
            // later. The audible range grows with size: Scale 1 gives maxDistance 20, Scale 2
            // gives 30.
            this.Swim = this.gameObject.AddComponent<AudioSource>();
            this.Swim.clip = Resources.Load<AudioClip>("Audio/Fish_movement/crab_walking_legs");
            this.Swim.outputAudioMixerGroup = Monosingleton<Audiomanager>.Instance.FindMixerGroup("crab_walking");
            this.Swim.loop = true;
            this.Swim.spatialBlend = 1f;
            this.Swim.dopplerLevel = 1f;
            this.Swim.minDistance = 3f;
            this.Swim.rolloffMode = AudioRolloffMode.Linear;
            this.Swim.maxDistance = 10f + 10f * this.Scale;
            this.Swim.volume = 0f;
            this.Swim.Play();
        }

        protected override void SetupSwimVolume()
        {
            // Volume follows speed only while Grounded, capped at a fifth of MaxSwimVolume. Pitch
            // is 0.3 + Magnitude/15 clamped to 0.7..1.2, so Magnitude 6 or less gives 0.7 and
            // Magnitude 12 gives 1.1.
            this.Swim.volume = Mathf.Clamp(this.Grounded ? this.Magnitude : 0f, 0f, this.MaxSwimVolume * 0.2f);
            this.Swim.pitch = Mathf.Clamp(0.3f + this.Magnitude / 15f, 0.7f, 1.2f);
        }

        /// <summary>
        /// Called every frame from Update when MediumDetail holds. While EatDelay is positive, the
        /// OpenMouth clip plays at full weight and one of crab_attack_01..03 may sound. Otherwise
        /// the clip is frozen at a fixed pose.
        /// </summary>
        protected virtual void AttackAnimation()
        {
            if (this.EatDelay > 0)
            {
                this.Animation.Blend("OpenMouth", 1);
                this.Animation["OpenMouth"].speed = 1f;
                if (this.MediumDetail && IsAboveWaterLevel)
                {
                    Monosingleton<Audiomanager>.Instance.PlaySoundEffectMixer("crab_attack_0" + UnityEngine.Random.Range(1, 4), 1f, "crab_attack");
                }
            }
            else
            {
                // Keeps the mouth pose shown while an Action object is active or something is
                // BittenInto; otherwise the frozen clip gets weight 0.
                bool albool = this.Action != null && this.Action.gameObject.activeSelf || this.BittenInto != null;
                this.Animation.Blend("OpenMouth", albool ? 1 : 0);
                this.Animation["OpenMouth"].speed = 0f;
                // Speed 0 plus an explicit time holds a single frame; for example, OpenMouthAnim
                // 0.5 freezes the clip at 0.4 s.
                this.Animation["OpenMouth"].time = this.OpenMouthAnim * 0.8f;
            }
        }

        protected override void Update()
        {
            base.Update();
            this.updateTime += Time.deltaTime;
            this.RandomAnimTime -= Time.deltaTime;
            // Throttles blending to at most about once every 0.03 s; updateTime is cleared at the
            // end of this block.
            if (this.updateTime > 0.03f)
            {
                // Returns before updateTime is reset, so while dead or stunned this check and Stop
                // repeat every frame and AttackAnimation is skipped.
                if (this.Dead || this.Stunned)
                {
                    this.Animation.Stop();
                    return;
                }

                if (this.MediumDetail)
                {
                    // When walking on ground, the goal is 0.5 + Magnitude / MovemSpeed /
                    // MovemSpeed. For example, Magnitude 4 and MovemSpeed 2 give 0.5 + 4/2/2 =
                    // 1.5. Otherwise the goal is 0.
                    float goal = this.IsSwimming && this.Grounded ? 0.5f + this.Magnitude / this.MovemSpeed / this.MovemSpeed : 0;
                    // Moves SwimSpeed by 5 * deltaTime of the remaining gap. It uses the current
                    // frame's deltaTime, not the accumulated updateTime.
                    this.SwimSpeed += (goal - this.SwimSpeed) * Time.deltaTime * 5;
                    if (this.RandomAnimTime < 0)
                    {
                        this.Animation.Blend(this.RandomAnim, 0f, 0.5f);
                        this.Animation.Blend("Idle", 1f - SwimSpeed, 0.5f);
                    }
                    // Each clip takes SwimSpeed only when its component of GoVector passes 0.3.
                    // For example, GoVector (0.5, 0, 0.5) blends both Walk and WalkRight.
                    if (Mathf.Abs(GoVector.z) > 0.3)
                    {
                        this.Animation.Blend("Walk", SwimSpeed, 0.1f);
                    }
                    else
                    {
                        this.Animation.Blend("Walk", 0, 0.1f);
                    }
                    if (GoVector.x > 0.3)
                    {
                        this.Animation.Blend("WalkRight", SwimSpeed, 0.1f);
                    }
                    else
                    {
                        this.Animation.Blend("WalkRight", 0, 0.1f);
                    }
                    if (GoVector.x < -0.3)
                    {
                        this.Animation.Blend("WalkLeft", SwimSpeed, 0.1f);
                    }
                    else
                    {
                        this.Animation.Blend("WalkLeft", 0, 0.1f);
                    }

                    // Walk speed is multiplied by the signed z, so backing up (z = -1) plays Walk
                    // in reverse. The side clips use |x| because direction is chosen by clip.
                    // Magnitude 3 at Scale 1 gives a base rate of 1.9.
                    this.Animation["Walk"].speed = (1f + this.Magnitude * (0.3f / this.Scale)) * GoVector.z;
                    this.Animation["WalkLeft"].speed = (1f + this.Magnitude * (0.3f / this.Scale)) * Mathf.Abs(GoVector.x);
                    this.Animation["WalkRight"].speed = (1f + this.Magnitude * (0.3f / this.Scale)) * Mathf.Abs(GoVector.x);
                }
                if (this.HighDetail)
                {
                    if (!IsSwimming)
                    {
                        // Integer Range(0, 100) yields 0..99, so only 99 passes: about 1% per
                        // refresh picks a new idle variant Idle0..Idle3 and holds it for 2 s.
                        if (UnityEngine.Random.Range(0, 100) > 98)
                        {
                            this.Animation.Blend("Idle", 0, 0.5f);
                            this.Animation.Blend("Walk", 0, 0.5f);
                            this.Animation.Blend("WalkLeft", 0, 0.5f);
                            this.Animation.Blend("WalkRight", 0, 0.5f);
                            this.Animation.Blend(RandomAnim, 0, 0.5f);
                            RandomAnim = "Idle" + UnityEngine.Random.Range(0, 4);
                            this.Animation.Blend(RandomAnim, 1f, 0.5f);
                            RandomAnimTime = 2f;
                        }
                    }
                    else
                    {
                        // While walking, the idle variant is cut to zero weight at once, with no
                        // fade.
                        this.Animation.Blend(RandomAnim, 0);
                    }
                }
                this.updateTime = 0f;
            }

            if (this.MediumDetail)
            {
                // Runs every frame, outside the 0.03 s throttle, so the mouth state never lags
                // behind EatDelay.
                AttackAnimation();
            }
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();

            // The cross product of the current and target axes gives the turning axis, with length
            // sin(angle). Forward is pulled at 120 and up at 80 as acceleration. Each pull is
            // skipped when the two axes are within 0.05 of perpendicular by their dot product.
            if (!this.Stunned && !this.Dead && this.rigidbody != null)
            {
                if (Mathf.Abs(Vector3.Dot(transform.forward, this.TargetRotation * Vector3.forward)) > 0.05f)
                {
                    this.rigidbody.AddTorque(Vector3.Cross(transform.forward, this.TargetRotation * Vector3.forward) * 120f, ForceMode.Acceleration);
                }
                if (Mathf.Abs(Vector3.Dot(transform.up, this.TargetRotation * Vector3.up)) > 0.05f)
                {
                    this.rigidbody.AddTorque(Vector3.Cross(transform.up, this.TargetRotation * Vector3.up) * 80f, ForceMode.Acceleration);
                }
            }
        }

        protected override void Movement()
        {
            // Dead or body-less crabs skip the ground test, all forces and base.Movement.
            if (Dead || this.rigidbody == null) return;

			if (!Stunned)
			{
                if (RigidControll)
                {
                    if (Mathf.Abs(Vector3.Dot(transform.forward, this.TargetRotation * Vector3.forward)) > 2f)
                    {
                        this.rigidbody.AddTorque(Vector3.Cross(transform.forward, this.TargetRotation * Vector3.forward) * 60f * Time.fixedDeltaTime, ForceMode.VelocityChange);
                    }

                    if (Mathf.Abs(Vector3.Dot(transform.up, this.TargetRotation * Vector3.up)) > 2f)
                    {
                        this.rigidbody.AddTorque(Vector3.Cross(transform.up, this.TargetRotation * Vector3.up) * 40f * Time.fixedDeltaTime, ForceMode.VelocityChange);
                    }
                }else
                {
                    // Group following only applies when the crab is not externally controlled.
                    if (this.Group != null && !IsContolledExternaly)
                    {
                        this.StayWithGroup();
                    }

                    // Eases the roll angle toward zero by 0.85 degrees per call, or 0.1 degrees
                    // when externally controlled.
                    Vector3 eu = this.TargetRotation.eulerAngles;
                    this.TargetRotation = Quaternion.RotateTowards(this.TargetRotation, Quaternion.Euler(new Vector3(eu.x, eu.y, 0f)), (this.IsContolledExternaly ? 0.1f : 0.85f));

                    // Cancels local sideways and vertical velocity and turns their size into
                    // forward push. For example, local velocity (1, -2, 3) gives a change of (-1,
                    // 2, 3) * fixedDeltaTime.
                    Vector3 dir = this.transform.InverseTransformDirection(this.rigidbody.velocity);
                    this.rigidbody.AddRelativeForce(new Vector3(-dir.x, -dir.y, Mathf.Abs(dir.y) + Mathf.Abs(dir.x)) * Time.fixedDeltaTime, ForceMode.VelocityChange);
                }
			}

            RaycastHit ray;
            // Grounded means a collider on layer 8 lies within half of Scale along the crab's
            // local down.
            Grounded = Physics.Raycast(this.Position, this.transform.up * -1, out ray, Scale * 0.5f, 1 << 8);

            if (Grounded)
            {
                if (IsSwimming)
                {
                    AddWalkForce();

                    // A jump needs a sprint request and more than 0.6 Energy. It costs 0.6 and
                    // clears IsSprinting, so one request yields one impulse of 8 along local up
                    // plus GoVector.
                    if (IsSprinting && Energy > 0.6f)
                    {
                        Energy -= 0.6f;
                        IsSprinting = false;
                        rigidbody.AddRelativeForce((Vector3.up + GoVector) * 8, ForceMode.VelocityChange);
                        if (MediumDetail) Monosingleton<Audiomanager>.Instance.PlaySoundEffectMixer("crab_jump_0" + UnityEngine.Random.Range(1, 4), transform.position, 1f, false, "crab_jump", 0.05f);
                    }
                }
            }
            else if (Physics.Raycast(this.Position, this.transform.up * -1, out ray, Scale * 1.5f, 1 << 8))
            {
                 // A surface lies between 0.5 and 1.5 Scale below: the crab is pulled against the
                 // hit normal so it sticks to walls and slopes.
                 rigidbody.AddForce(-ray.normal * 10 * Time.fixedDeltaTime, ForceMode.VelocityChange);
            }else
            {
                // Nothing lies within 1.5 Scale below: the x component of the TargetRotation
                // quaternion is negated each step, and a weak downward acceleration is added.
                if(!IsContolledExternaly) TargetRotation.x  *= -1f;
                rigidbody.AddForce(Vector3.down * 3 * Time.fixedDeltaTime, ForceMode.Acceleration);
            }

            // Base movement runs last, after all the crab-specific forces of this step.
            base.Movement();
        }

        protected virtual void AddWalkForce()
        {
            // With CurrentSpeed 1, speed is 5.5, so each step adds GoVector * 5.5 * fixedDeltaTime
            // of velocity.
            float speed = 5.5f * CurrentSpeed;
            LegTime += speed / 5f;
            rigidbody.AddRelativeForce(GoVector * Time.fixedDeltaTime * speed, ForceMode.VelocityChange);
        }

        protected virtual void StayWithGroup()
        {
            // Only when Chance(10) passes and the crab is more than 1 unit from Center(). It turns
            // up to 60 degrees toward the center plus the group's direction, starts walking and
            // copies the leader's sprint flag.
            if(Chance(10) && Vector3.Distance(Position, Center()) > 1f)
            {
                TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(Center() + Group.Direction - Position, transform.up), 60f);
                IsSwimming = true;
                IsSprinting = Group.Leader.IsSprinting;
            }
        }

        protected override void RandomMovement(float ACTION = 1f)
        {
            // Each call gives a 15% chance to start walking forward, a 20% chance to steer, and,
            // when already walking, a 5% chance to stop.
            if (UnityEngine.Random.Range(0f, 100f) < 15f)
            {
                IsSwimming = true;
                GoVector = Vector3.forward;
            }

            if (UnityEngine.Random.Range(0f, 100f) < 20f)
            {
                RaycastHit hit;
                if (!IsContolledExternaly && Physics.Raycast(Position, (UnityEngine.Random.Range(0, 100) > 50 ? transform.up : -transform.up), out hit, this.Scale * 0.75f, 1 << 8))
                {
                    // Reflects the current heading off a layer-8 surface found within 0.75 Scale
                    // up or down, applied 30% of the way.
                    TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.LookRotation(Vector3.Reflect(TargetRotation * Vector3.forward, hit.normal)), 0.3f);
                }

                Vector3 eu = this.TargetRotation.eulerAngles;
                // Random pitch and yaw jitter of up to 25 degrees each, half of it applied.
                TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.Euler(new Vector3(eu.x + UnityEngine.Random.Range(-25f, 25f), eu.y + UnityEngine.Random.Range(-25f, 25f), eu.z)), 0.5f);
            }

            if (IsSwimming)
            {
                if (UnityEngine.Random.Range(0f, 100f) < 5f)
                {
                    IsSwimming = false;
                }
            }
        }

        protected override void DodgeObtacle()
        {
            RaycastHit hit;
            // A 10% chance to cast a ray in a random blend between Forward and local down. Its
            // length is 1.5 * Scale + 1 + Magnitude, so Scale 2 with Magnitude 3 gives 7 units.
            if (UnityEngine.Random.Range(0f, 100f) < 10f && Physics.Raycast(new Ray(Position, Vector3.LerpUnclamped(Forward, -transform.up, UnityEngine.Random.Range(0f, 1f))), out hit, 1.5f * Scale + 1f + (float)this.Magnitude, 1 << 8))
            {
                Vector3 normal = hit.normal;
                this.TargetRotation = Quaternion.RotateTowards(this.TargetRotation, Quaternion.LookRotation(normal, Vector3.up), 2f);
                this.TargetRotation = Quaternion.RotateTowards(this.TargetRotation, Quaternion.LookRotation(normal, Vector3.down), 2f);
                // The sprint flag lets Movement turn this into a jump once grounded with enough
                // Energy.
                IsSprinting = true;
            }
        }

        protected override void ApplyGravity()
        {
            // Full gravity of 10 applies while airborne or above the water level; underwater on
            // the ground, only Movement's stick force holds the crab down.
            if (!Grounded || IsAboveWaterLevel) rigidbody.AddForce(Vector3.down * 10f, ForceMode.Acceleration);
        }

        protected override void EatTarget()
        {
            // In a group, a target more than 15 units from the group center is dropped.
            if (this.Group != null)
			{
				float num = Vector3.Distance(this.TargetToEat.Position, this.Center());
				if (num > 15f)
				{
					this.TargetToEat = null;
					return;
				}
			}

            // A Predator over 1.5 times this scale within 1 unit makes the crab back off while
            // facing it, sprinting and sometimes casting DamageAction. The jitter chance is 15 +
            // 10 * Skill * Activity percent, so Skill 1 and Activity 0.5 give 20%.
            if (TargetToEat is Predator && TargetToEat.GetScale > (double)Scale * 1.5 && Vector3.Distance(TargetToEat.Position, Position) < 1f)
            {
                GoVector = Vector3.back;
                IsSwimming = true;
                if (Chance(25f))
                {
                    this.Cast(DamageAction, Chance(50f));
                }
                IsSprinting = true;
                TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(TargetToEat.Position - Position, transform.up), 3f);
                if (UnityEngine.Random.Range(0f, 100f) < 15f + 10f * Skill * Activity)
                {
                    Vector3 eu = this.TargetRotation.eulerAngles;
                    this.TargetRotation = Quaternion.Lerp(this.TargetRotation, Quaternion.Euler(new Vector3(eu.x + UnityEngine.Random.Range(-90f, 90f), eu.y + UnityEngine.Random.Range(-90f, 90f), eu.z)), 0.5f);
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
            // A threat smaller than 1.5 times this scale is faced instead of fled: the crab backs
            // away while facing it and makes two independent 25% casts, with true and then false.
            // Larger threats fall through to the base escape.
            if (TargetToEscape.Scale < Scale * 1.5)
            {
                GoVector = Vector3.back;
                IsSwimming = true;
                if (Chance(25f))
                {
                    this.Cast(DamageAction, true);
                }
                if (Chance(25f))
                {
                    this.Cast(DamageAction, false);
                }
                IsSprinting = true;
                TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(TargetToEscape.Position - Position, transform.up), 3f);
                if (UnityEngine.Random.Range(0f, 100f) < 15f + 10f * Skill * Activity)
                {
                    Vector3 eu = this.TargetRotation.eulerAngles;
                    this.TargetRotation = Quaternion.Lerp(this.TargetRotation, Quaternion.Euler(new Vector3(eu.x + UnityEngine.Random.Range(-10f, 10f), eu.y + UnityEngine.Random.Range(-10f, 10f), eu.z)), 0.5f);
                }
            }
            else
            {
                GoVector = Vector3.forward;
                base.Escape();
            }
        }

        public override void DealDamage(ActiveThing thing, float damage, DamageType type)
		{
			base.DealDamage(thing, damage, type);
            // Hits on a PirateCoin make no attack sound.
            if (MediumDetail && !(thing is PirateCoin))
            {
                Monosingleton<Audiomanager>.Instance.PlaySoundEffectMixer("crab_attack_0" + UnityEngine.Random.Range(1, 4), Position, 0.5f, false, "crab_attack");
            }
			// Sends nearby group members after the thing that was just damaged.
			HelpFriendsPls(thing);
		}

		public override void TakeDamage(float damage, LivingEntity Attacker, DamageType type)
		{
			base.TakeDamage(damage, Attacker, type);
			HelpFriendsPls(Attacker);
		}

        /// <summary>
        /// Does nothing without a group or against a boss. Members already killing a non-Food
        /// target, or externally controlled, keep their task; members chasing Food are redirected.
        /// Only members within 3 units of Attacker join.
        /// </summary>
        protected virtual void HelpFriendsPls(IEatable Attacker)
        {
            if (this.Group != null)
            {
                if (Attacker is LivingEntity && (Attacker as LivingEntity).IsBoss) return;

                foreach (LivingEntity item in this.Group.LivingEntityes)
                {
                    LivingEntity ent = item;
                    if (ent == null || (ent.state == State.Killing && !(ent.TargetToEat is Food)) || ent.IsContolledExternaly)
                        continue;
                    if (Vector3.Distance(Attacker.Position, ent.Position) > 3f)
                        continue;
                    ent.state = State.Killing;
                    ent.TargetToEat = Attacker;
                }
            }
        }

        /// <summary>
        /// Makes the hand transform and its children part of what OpenMouth animates; called from
        /// CrabHand.Start, and skipped when no Animation exists yet.
        /// </summary>
        public void AddHand(CrabHand crabHand)
        {
            if (this.Animation != null)
            {
                this.Animation["OpenMouth"].AddMixingTransform(crabHand.transform);
            }
        }

        #region UNET

        void UNetVersion() { }

        /// <summary>
        /// No own synced state; returns whatever the base wrote.
        /// </summary>
        public override bool OnSerialize(UnityEngine.Networking.NetworkWriter writer, bool forceAll)
        {
            bool wroteSyncVar = false;

            wroteSyncVar |= base.OnSerialize(writer, forceAll);

            return wroteSyncVar;
        }

        public override void OnDeserialize(UnityEngine.Networking.NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
        }

        #endregion
    }

    /// <summary>
    /// Keeps the ActiveThing components of rigidbodies overlapping its trigger, excluding the
    /// owning crab's own body. c must be assigned before Start runs.
    /// </summary>
    public class CrabDamager : MonoBehaviour
    {
        public Crab c;
        public System.Collections.Generic.List<ActiveThing> thingsIn = new System.Collections.Generic.List<ActiveThing>(10);
        private void Start()
        {
            c.Damager = this;
        }
        void OnTriggerEnter(Collider other)
        {
            if (other.attachedRigidbody != null && other.attachedRigidbody != c.rigidbody)
            {
                ActiveThing thing = other.attachedRigidbody.GetComponent<ActiveThing>();
                // Several colliders of one body entering add it only once.
                if (!thingsIn.Contains(thing))
                    thingsIn.Add(thing);
            }
        }
        void OnTriggerExit(Collider other)
        {
            if (other.attachedRigidbody != null && other.attachedRigidbody != c.rigidbody)
            {
                ActiveThing thing = other.attachedRigidbody.GetComponent<ActiveThing>();
                if (thingsIn.Contains(thing))
                    thingsIn.Remove(thing);
            }
        }
    }
}
