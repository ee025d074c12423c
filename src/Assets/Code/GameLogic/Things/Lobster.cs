/*
 * Two crustacean creatures, Lobster and MantisShrimp, built on LivingEntity. Decision hooks
 * (RandomMovement, DodgeObtacle, EatTarget, Escape, FindTargetToEat) only set the steering state:
 * TargetRotation, GoVector, IsSwimming and IsSprinting. Movement turns that state into rigidbody
 * forces and refreshes _grounded with a short downward raycast, which ApplyGravity then reads.
 * FixedUpdate applies torque toward TargetRotation. Update blends animation clips from the same
 * flags, throttled to roughly every 0.03 s. Lobster calls base.Movement before its own forces,
 * while MantisShrimp calls it after them.
 */
using UnityEngine;
using Assets.Code.GameLogic.UI;
using Assets.Code.GameLogic.Things.SpecialFishes;
using Settings = Assets.Code.GameLogic.UI.Settings;

namespace Assets.Code.GameLogic.Things
{
	/// <summary>
	/// Lobster crawls on the ground, and its sprint pushes it backwards along its local back axis
	/// while it swims.
	/// </summary>
	public class Lobster : LivingEntity
	{
	    /// <summary>
	    /// Set in Movement by a raycast of 0.3 × Scale along local down, and read by Movement's
	    /// propulsion branch and by ApplyGravity.
	    /// </summary>
	    bool _grounded = false;
	    protected override void FixedUpdate()
	    {
	        base.FixedUpdate();

	        // The remaining steps need a rigidbody, so without one only the base update runs.
	        if (rigidbody == null)
	        {
	            return;
	        }

	        // In a networked session only the instance with authority steers. Offline, when
	        // neither flag is set, steering always runs.
	        if (CustomNetworkManager.IsClient || CustomNetworkManager.IsServer)
	        {
                if (!hasAuthority)
                    return;
            }
	        // No steering torque while stunned, dead, or while Bitten holds any entry.
	        if (!Stunned && !Dead && Bitten.Count == 0)
	        {
	            // The cross product's length is the sine of the angle between the axes, so the
	            // torque fades as forward reaches the target heading. The |dot| > 0.01 test skips
	            // the push when the axes are within about 0.6° of perpendicular. Acceleration mode
	            // ignores the body's mass.
	            if (Mathf.Abs(Vector3.Dot(transform.forward, TargetRotation*Vector3.forward)) > 0.01f)
	            {
	                rigidbody.AddTorque((Vector3.Cross(transform.forward, TargetRotation * Vector3.forward)) * 60,
	                    ForceMode.Acceleration);
	            }
	            // Same correction for the up axis with weaker gain (40), which aligns roll.
	            if (Mathf.Abs(Vector3.Dot(transform.up, TargetRotation * Vector3.up)) > 0.01f)
	            {
	                rigidbody.AddTorque((Vector3.Cross(transform.up, TargetRotation * Vector3.up)) * 40, ForceMode.Acceleration);
	            }
	        }
	    }

	    /// <summary>
	    /// Accumulates frame time so the animation blending below runs only once more than 0.03 s
	    /// has built up.
	    /// </summary>
	    float updateTime = 0;
	    protected override void Update ()
		{
			base.Update ();
		    updateTime += Time.deltaTime;
		    if (updateTime > 0.03f)
		    {
		        // Returning before updateTime is reset keeps this check firing every frame while
		        // dead or stunned. It also skips the OpenMouth block at the end of Update.
		        if (Dead || Stunned)
		        {
		            Animation.Stop();
		            return;
		        }
		        if (MediumDetail)
		        {
		            if (IsSprinting)
		            {
		                // With IsSwimming true, Magnitude 2 and MovemSpeed 2, the target is 0.5 +
		                // 2/2/2 = 1.0, plus 0.2 for sprinting, giving 1.2. A creature that is not
		                // swimming gets 0. Inside this branch the sprint term is always 0.2.
		                float targetSpeed = IsSwimming ? (0.5f + Magnitude/MovemSpeed/MovemSpeed + (IsSprinting ? 0.2f : 0)) : 0;
		                // Exponential smoothing that closes deltaTime × 5 of the gap per pass. At
		                // 0.02 s that is 10%. It uses the current frame's deltaTime, not the
		                // accumulated updateTime.
		                SwimSpeed = SwimSpeed + (targetSpeed - SwimSpeed)*(Time.deltaTime)*5;
		                // A sprinting lobster blends the Swim clip, while a non-sprinting one uses
		                // Walk in the else branch. Idle gets the remainder, 1 − SwimSpeed.
		                Animation.Blend("Idle", 1f - SwimSpeed);
		                Animation.Blend("Swim", SwimSpeed, 0.01f);
		                Animation.Blend("Walk", 0);
		                // Example: Scale 1 and SwimSpeed 1.2 give 1 + 1.2/8 + 0.8 = 1.95× playback
		                // speed.
		                Animation["Swim"].speed = 1 + SwimSpeed/(3 + Scale*5) +
		                                          (IsSprinting ? (0.8f) : 0);
		            }else
		            {

		                float targetSpeed = IsSwimming ? (0.5f + Magnitude / MovemSpeed/ MovemSpeed+ (IsSprinting ? 0.2f : 0)) : 0;

		                SwimSpeed = SwimSpeed + (targetSpeed - SwimSpeed) * (Time.deltaTime) * 5;
		                Animation.Blend("Idle", 1f - SwimSpeed);
		                Animation.Blend("Walk", SwimSpeed);
		                Animation.Blend("Swim", 0);
		                Animation["Walk"].speed = 1 + SwimSpeed/(3 + Scale*5) +
		                                          (IsSprinting ? (0.8f) : 0);
		            }
		        }
		        updateTime = 0;
		    }

		    // Runs every frame, outside the 0.03 s gate, so the mouth pose follows Action
		    // immediately.
		    if (MediumDetail)
		    {
		        
		        // While the Action object is active, the OpenMouth clip gets full weight and is
		        // frozen (speed 0), with its time set from OpenMouthAnim/3. Otherwise its weight
		        // drops to 0 and it plays normally.
		        bool active = Action != null && Action.gameObject.activeSelf;

		        Animation.Blend("OpenMouth", (active == true) ? 1: 0);
		        Animation["OpenMouth"].speed = active ? 0 : 1;
		        if (active)
		        {
		            Animation["OpenMouth"].time = OpenMouthAnim/3;
		        }
		    }
		}
        /// <summary>
        /// Smoothed swim/walk blend weight shared by the Update passes. Starts at 0, which means
        /// fully idle.
        /// </summary>
        float SwimSpeed = 0;
        /// <summary>
        /// Runs base.Movement first. Steering corrections apply only to the creature's own player
        /// when not stunned. Grounding and propulsion below run for every living instance.
        /// </summary>
        protected override void Movement ()
		{
		    base.Movement();
		    if (Dead)
		    {
		        return;
		    }
		    if (IsMyPlayer && !Stunned)
            {
                if (RigidControll)
				{
					if (Mathf.Abs(Vector3.Dot(transform.forward, TargetRotation * Vector3.forward)) > 2) {
						rigidbody.AddTorque ((Vector3.Cross (transform.forward, TargetRotation * Vector3.forward)) * 40,
							ForceMode.Force);
					}
					if (Mathf.Abs(Vector3.Dot(transform.up, TargetRotation * Vector3.up)) > 2) {
						rigidbody.AddTorque ((Vector3.Cross (transform.up, TargetRotation * Vector3.up)) * 10, ForceMode.Force);
					}
				}else{
                    // Rotates TargetRotation's roll toward 0 by 0.85° per call, or 0.1° when
                    // externally controlled.
                    if (Group != null && !IsContolledExternaly)
                    {
                        StayWithGroup();
                    }
                    Vector3 euler = TargetRotation.eulerAngles;
                    TargetRotation = Quaternion.RotateTowards(TargetRotation,
                        Quaternion.Euler(new Vector3(euler.x, euler.y, 0)), IsContolledExternaly ? 0.1f : 0.85f);

                    // Cancels sideways and vertical local velocity and adds their sizes as forward
                    // push. Local velocity (1, −0.5, 3) yields force (−1, 0.5, 1.5) × 0.1 = (−0.1,
                    // 0.05, 0.15).
                    Vector3 velocity = transform.InverseTransformDirection(rigidbody.velocity);
                    rigidbody.AddRelativeForce(new Vector3(-velocity.x, -velocity.y, Mathf.Abs(velocity.y) + Mathf.Abs(velocity.x))*
                        (0.1f), ForceMode.Force);
                }
            }
			RaycastHit hit;
			// Ground counts only within 0.3 × Scale below the body, along its own down axis, so
			// the lobster stays grounded on walls too.
			_grounded = Physics.Raycast (Position, transform.up * -1, out hit, Scale * 0.3f, GameConfig.GroundLayerMask);
		    // Sprinting is cancelled once Energy is at or below 0.2.
		    IsSprinting = IsSprinting && Energy > 0.2f;
		    // A sprint below the water level costs 0.2 Energy per call and pushes along local back
		    // at 2.5 × CurrentSpeed, but only while swimming. While sprinting underwater, the
		    // grounded handling in the else branch is skipped entirely.
		    if (IsSprinting && !IsAboveWaterLevel)
		    {
                if (IsSwimming)
                {
					
                    float speed = 2.5f*CurrentSpeed;
                    Energy -= 0.2f;
                    rigidbody.AddRelativeForce(Vector3.back*speed , ForceMode.Force);
                }
            }else
			{
			    // On the ground and swimming, it pushes along GoVector at 0.5 × CurrentSpeed / 2,
			    // which is a quarter of CurrentSpeed.
			    if (_grounded)
			    {
					
					if (IsSwimming) {
						float speed = 0.5f*CurrentSpeed;
						rigidbody.AddRelativeForce (GoVector * speed/2, ForceMode.Force);
					}
				}else
				{
				    // Ground within 1.5 × Scale but beyond the grounded range pulls the body
				    // against the surface along the negated hit normal, keeping it attached to
				    // slopes.
				    if (Physics.Raycast (Position, transform.up * -1, out hit, Scale * 1.5f, GameConfig.GroundLayerMask))
				    {
				        rigidbody.AddForce(- hit.normal, ForceMode.Force);
				    }else
				    {
                        // With no ground in range, the x component of TargetRotation is negated
                        // (unless externally controlled) and a downward acceleration of 3 applies.
                        if (!IsContolledExternaly)
                        {
                            TargetRotation.x *= -1;
                        }
                        rigidbody.AddForce(Vector3.down*3, ForceMode.Acceleration);
                    }
				}
			}
		}
	    /// <summary>
	    /// Does nothing while within Group.Density of Group.Center. Farther out, it turns up to 3°
	    /// per call toward Center + Direction, starts swimming and copies the leader's sprint
	    /// state. Callers check Group. Group.Leader is used without a check.
	    /// </summary>
	    protected virtual void StayWithGroup()
	    {
            if (Vector3.Distance(Position, Group.Center) > (Group.Density))
            {
                TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(
                Group.Center + Group.Direction - Position, transform.up), 3);
                IsSwimming = true;
                IsSprinting = Group.Leader.IsSprinting;
            }
        }
        /// <summary>
        /// Wandering. With Chance(15 × Activity) it starts swimming forward. With Chance(20 ×
        /// Activity) it adjusts its heading, then may stop swimming with Chance(10), so swimming
        /// can be set and cleared in one call.
        /// </summary>
        protected override void RandomMovement(float ACTION = 1)
        {
            
            if (Chance(15*Activity))
			{
				IsSwimming = true;
				GoVector = Vector3.forward;
            }
		    if (Chance(20*Activity))
			{
				RaycastHit hit;
			    if (!IsContolledExternaly && Physics.Raycast(Position, Vector3.down, out hit, Scale*0.75f, GameConfig.GroundLayerMask))
			    {
			         // Ground within 0.75 × Scale straight below turns the heading 10% toward the
			         // forward vector reflected off that surface.
			         TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.LookRotation(Vector3.Reflect(TargetRotation * Vector3.forward, hit.normal)), 0.1f);
			    }
			    Vector3 euler = TargetRotation.eulerAngles;
				// Random pitch and yaw offsets of up to ±25°, blended halfway.
				TargetRotation = Quaternion.Lerp (TargetRotation, Quaternion.Euler (new Vector3 (euler.x + Random.Range (-25f, 25f), euler.y + Random.Range(-25f, 25f), euler.z)), 0.5f);
			}
            if (IsSwimming && Chance(10))
            {
                IsSwimming = false;
            }
			

		}
        /// <summary>
        /// With Chance(10), probes one random direction between forward and local down. The probe
        /// length grows with speed: Scale 1 and Magnitude 2 give 1.5 + 1 + 2 = 4.5 units. On a hit
        /// it turns up to 2° toward facing along the surface normal, once with world up and once
        /// with world down as the up reference.
        /// </summary>
        protected override void DodgeObtacle()
		{
            RaycastHit hit;
            if (Chance(10) && Physics.Raycast(new Ray(Position, Vector3.LerpUnclamped(Forward, -transform.up, Random.Range(0f, 1f))), out hit, 1.5f* Scale + 1 + Magnitude, GameConfig.GroundLayerMask))
		    {
                Vector3 normal = hit.normal;

                TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(normal, Vector3.up), 2);
                TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(normal, Vector3.down), 2);
            }
            
		}
	    protected override void ApplyGravity()
		{
			// The || binds last, so above the water level the pull always applies. Underwater it
			// applies only when not grounded and either not sprinting or below 0.05 Energy.
			if (!_grounded && (!IsSprinting || Energy < 0.05f) || IsAboveWaterLevel) {
				rigidbody.AddForce (Vector3.down*3, ForceMode.Acceleration);
			}
		}
	    /// <summary>
	    /// Hunting step for the current TargetToEat.
	    /// </summary>
	    protected override void EatTarget()
	    {

	        if (Group != null)
	        {
	            // A target more than 15 units from the group centre is dropped.
	            float distGroup = Vector3.Distance(TargetToEat.Position, Group.Center);
	            if (distGroup > 15)
	            {
	                TargetToEat = null;
	                return;
	            }
	        }
	        // When the target is a Predator over 1.5× this Scale and within 1 unit, the lobster
	        // backs off sprinting, keeps turning toward it and sometimes strikes.
	        if (TargetToEat is Predator && TargetToEat.GetScale > Scale*1.5 && Vector3.Distance(TargetToEat.Position, Position) < 1)
	        {
				GoVector = Vector3.back;
	            IsSwimming = true;
	            if (Chance(25))
	            {
	                Cast(DamageAction, Chance(50));
	            }
                IsSprinting = true;
                TargetRotation = Quaternion.RotateTowards(TargetRotation,
                    Quaternion.LookRotation(TargetToEat.Position - Position, transform.up), 3);
                // Integer-free roll: Skill 1 and Activity 1 give a 25% chance of a half-blended
                // random turn of up to ±90° in pitch and yaw.
                if (Random.Range(0.0f, 100.0f) < 15 + 10 * Skill * Activity)
                {
                    Vector3 euler = TargetRotation.eulerAngles;
                    TargetRotation = Quaternion.Lerp(TargetRotation,
                            Quaternion.Euler(new Vector3(euler.x + Random.Range(-90f, 90f), euler.y + Random.Range(-90f, 90f), euler.z)), 0.5f);
                }
            }
            else
                {
					GoVector = Vector3.forward;
                    if (TargetToEat != null)
                    {
                        // On difficulty 0, Random.Range(0, 100) returns 0–99, and only 98 or 99
                        // pass, so there is a 2% chance per call to give up.
                        if ((int)Settings.Gameplay.Diff == 0 && Random.Range(0, 100) > 97)
                        {
                            TargetToEat = null;
                            return;
                        }
                        Vector3 toTarget = TargetToEat.Position - Position;
                        float dist = toTarget.magnitude;

                        RaycastHit hit;
                        // With Chance(10), anything on BlockVisionLayerMask between lobster and
                        // target drops the target.
                        if (Chance(10) && Physics.Raycast(new Ray(Position, toTarget.normalized), out hit, dist, AutoSerializedAsset<GameConfig>.Asset.BlockVisionLayerMask))
                        {
                            TargetToEat = null;
                            return;
                        }
                        // With Chance(33 × Skill), it snaps its heading straight at the target.
                        if (Chance(33 * Skill))
                        {
                            TargetRotation = Quaternion.LookRotation(toTarget, Vector3.up);
                        }
                        float minAngle =35;
						float angle = Vector3.Angle (Forward, TargetToEat.Position - Position);
						// Runs when the target lies more than 35° off forward. A target smaller
						// than Scale × EAT_SCALE × EatModifier gets true for ConsumeAction, and a
						// larger one gets true for DamageAction.
						if (angle > minAngle)
						{
						    if (Chance(5))
                            {
                                IsSwimming = !IsSwimming;
                            }
                            if (TargetToEat.GetScale < Scale*EAT_SCALE*EatModifier)
                            {
                                Cast(DamageAction, false);
                                Cast(ConsumeAction, true);
                            }
                            else
                            {
                                Cast(DamageAction, true);
                                Cast(ConsumeAction, false);
                            }
                        }else
						{
						    // It sprints when farther than 2 × Scale with Energy over 90, or when
						    // the target is more than 30° above (normalized y > 0.5). Below 20
						    // Energy it swims without sprinting. Otherwise the flags stay as they
						    // are.
						    if ((dist > 2*Scale && Energy > 90) || (toTarget.normalized.y > 0.5))
                            {
                                IsSwimming = true;
                                IsSprinting = true;
                            }
                            else if (Energy < 20)
                            {
                                IsSwimming = true;
                                IsSprinting = false;
                            }
                            // Within 5 × Scale, with no action active, a 10% roll picks an action
                            // by the size rule. If the roll fails or an action is active, a target
                            // already inside _eater passes false to both actions.
                            if (dist <= 5*Scale)
                            {
                                IsSwimming = true;

                                if ((Action == null || !Action.gameObject.activeSelf) && Random.Range(0, 100) < 10)
                                {
                                    if (TargetToEat.GetScale < Scale*EAT_SCALE*EatModifier)
                                    {
                                        Cast(DamageAction, false);
                                        Cast(ConsumeAction, true);
                                    }
                                    else
                                    {
                                        Cast(DamageAction, true);
                                        Cast(ConsumeAction, false);
                                    }
                                }else if (_eater.thingsIn.Contains(TargetToEat))
                                {
                                    Cast(DamageAction, false);
                                    Cast(ConsumeAction, false);
                                }
                            }
						    // With Chance(3) per call, it clears both actions and abandons the
						    // target.
						    if (Chance(3))
						    {
						        Cast(DamageAction, false);
						        Cast(ConsumeAction, false);
                                TargetToEat = null;
                            }
                            
                        }
			        
		   			}else
                    {
			            // With no target, it passes false to DamageAction and wanders.
			            Cast(DamageAction, false);
						RandomMovement ();
					}
				}
		}
	 
	    /// <summary>
	    /// A threat under 1.5× this Scale is confronted by backing up, sprinting, turning toward it
	    /// and sometimes striking. Larger threats go to the base escape with GoVector forward.
	    /// </summary>
	    protected override void Escape()
	    {
			if (TargetToEscape.Scale < Scale * 1.5)
            {
				GoVector = Vector3.back;
				IsSwimming = true;
                if (Chance(25))
                {
                    Cast(DamageAction, Chance(50));
                }
                IsSprinting = true;
                TargetRotation = Quaternion.RotateTowards(TargetRotation,
                    Quaternion.LookRotation(TargetToEscape.Position - Position, transform.up), 3);
                if (Chance(15 + 10 * Skill * Activity))
                {
                    Vector3 euler = TargetRotation.eulerAngles;
                    TargetRotation = Quaternion.Lerp(TargetRotation,
                            Quaternion.Euler(new Vector3(euler.x + Random.Range(-90f, 90f), euler.y + Random.Range(-90f, 90f), euler.z)), 0.5f);
                }
            }else
            {
				GoVector = Vector3.forward;
                base.Escape();
            }
        }
        /// <summary>
        /// When the base search finds nothing, it takes the first LivingEntity in View.thingsIn
        /// under 1.5× Scale. Lobsters, including this one, are skipped, so list order decides ties.
        /// </summary>
        protected override void FindTargetToEat()
	    {
            base.FindTargetToEat();
            if (TargetToEat == null && View != null)
            {
			    for (int j = 0; j < View.thingsIn.Count; j++)
				{
					ActiveThing other = View.thingsIn [j];
					if (other is LivingEntity && other.Scale < Scale * 1.5f && !(other is Lobster))
					{
                        TargetToEat = other;
						return;
					}
                }
            }
		}

	}

	/// <summary>
	/// MantisShrimp follows the Lobster pattern. It adds layered body-part animations, scales
	/// forces by the time step, and calls base.Movement last.
	/// </summary>
	public class MantisShrimp : LivingEntity 
	{
	    bool _grounded = false;
	    /// <summary>
	    /// Each clip's mixing transforms restrict it to those bones and their children. Layers
	    /// stack Flipping (3) over Punch (2) over Walk2 and the idle variants (1). With legacy
	    /// Animation, higher layers take weight first. All the Transform fields must be assigned
	    /// before Start.
	    /// </summary>
	    protected override void Start()
	    {
	        base.Start();
			Animation ["Punch"].AddMixingTransform (Head);
			Animation ["Punch"].AddMixingTransform (LeftHand);
			Animation ["Punch"].AddMixingTransform (RightHand);
			Animation ["Punch"].layer = 2;

			Animation ["Flipping"].AddMixingTransform(Flipper0);
			Animation ["Flipping"].AddMixingTransform(Flipper1);
			Animation ["Flipping"].AddMixingTransform(Flipper2);
			Animation ["Flipping"].AddMixingTransform(Flipper3);
			Animation ["Flipping"].AddMixingTransform(Flipper4);
			Animation ["Flipping"].AddMixingTransform(Flipper5);

			Animation ["Flipping"].layer = 3;

			Animation ["Walk2"].AddMixingTransform(leg0);
			Animation ["Walk2"].AddMixingTransform(leg1);
			Animation ["Walk2"].AddMixingTransform(leg2);
			Animation ["Walk2"].AddMixingTransform(leg3);
			Animation ["Walk2"].AddMixingTransform(leg4);
			Animation ["Walk2"].AddMixingTransform(leg5);
			Animation["Walk2"].layer = 1;

			Animation["Idle0"].layer = 1;
			Animation["Idle1"].layer = 1;
			Animation["Idle2"].layer = 1;
			Animation["Idle3"].layer = 1;

			// Sets SprintRender to a fixed local rotation of −90° about Y.
			SprintRender.transform.localRotation = Quaternion.Euler(0, -90, 0);
		}
	    /// <summary>
	    /// Same authority-gated torque steering as Lobster: gain 60 for the forward axis and 40 for
	    /// the up axis.
	    /// </summary>
	    protected override void FixedUpdate()
	    {
	        base.FixedUpdate();

	        if (rigidbody == null)
	        {
	            return;
	        }

	        if (CustomNetworkManager.IsClient || CustomNetworkManager.IsServer)
	        {
                if (!hasAuthority)
                    return;
            }
	        if (!Stunned && !Dead && Bitten.Count == 0)
	        {
	            if (Mathf.Abs(Vector3.Dot(transform.forward, TargetRotation*Vector3.forward)) > 0.01f)
	            {
	                rigidbody.AddTorque((Vector3.Cross(transform.forward, TargetRotation * Vector3.forward)) * 60,
	                    ForceMode.Acceleration);
	            }
	            if (Mathf.Abs(Vector3.Dot(transform.up, TargetRotation * Vector3.up)) > 0.01f)
	            {
	                rigidbody.AddTorque((Vector3.Cross(transform.up, TargetRotation * Vector3.up)) * 40, ForceMode.Acceleration);
	            }
	        }
	    }

	    /// <summary>
	    /// Shared throttle timer and smoothed blend weight, used as in Lobster.
	    /// </summary>
	    float updateTime = 0;
	    float SwimSpeed = 0;
	    protected override void Update ()
		{
			base.Update ();
		    updateTime += Time.deltaTime;
		    if (updateTime > 0.03f)
		    {
		        if (Dead || Stunned)
		        {
		            Animation.Stop();
		            return;
		        }
				if (MediumDetail) {
					// While sprinting, Walk2 legs and Flipping run at full weight alongside Swim.
					if (IsSprinting) {
						float targetSpeed = IsSwimming ? (0.5f + Magnitude / MovemSpeed / MovemSpeed + (IsSprinting ? 0.2f : 0)) : 0;
						SwimSpeed = SwimSpeed + (targetSpeed - SwimSpeed) * (Time.deltaTime) * 5;
						Animation.Blend ("Idle", 1f - SwimSpeed);
						Animation.Blend ("Swim", SwimSpeed);
						Animation.Blend ("Walk", 0);
						Animation.Blend ("Walk2", 1);
						
						Animation ["Swim"].speed = 1 + SwimSpeed / (3 + Scale * 5) +
												  (IsSprinting ? (0.8f) : 0);

						Animation.Blend("Flipping", 1f);
					} else {

						float targetSpeed = IsSwimming ? (0.5f + Magnitude / MovemSpeed / MovemSpeed + (IsSprinting ? 0.2f : 0)) : 0;

						SwimSpeed = SwimSpeed + (targetSpeed - SwimSpeed) * (Time.deltaTime) * 5;
						Animation.Blend ("Idle", 1f - SwimSpeed);
						Animation.Blend ("Walk", SwimSpeed);
						Animation.Blend ("Walk2", 0);
						Animation.Blend ("Swim", 0.0f);
						
						Animation ["Walk"].speed = 1 + SwimSpeed / (3 + Scale * 5) +
												  (IsSprinting ? (0.8f) : 0);

						// While walking, the flippers follow movement at half strength: SwimSpeed
						// 0.6 gives a Flipping weight of 0.3.
						Animation.Blend("Flipping", 0.5f*SwimSpeed);
					}
				}

	            // Idle variation runs only at HighDetail. Random.Range(0, 4) yields Idle0–Idle3,
	            // so the name always matches a clip layered in Start. Swimming fades the current
	            // variant out.
	            if (HighDetail)
				{
					if (!IsSwimming)
					{
						if (Chance (5)) {
							Animation.Blend (RandomAnim, 0f);
							RandomAnim = "Idle" + Random.Range (0, 4);
							Animation.Blend (RandomAnim, 1f);
						}
					}else{
						Animation.Blend (RandomAnim, 0f);
					}
	            }

		                updateTime = 0;
		    }

		    // Same freeze-pose logic as the Lobster mouth, using Punch at time OpenMouthAnim/2.
		    if (MediumDetail)
		    {
		        
		        bool active = Action != null && Action.gameObject.activeSelf;

		        Animation.Blend("Punch", (active == true) ? 1: 0);
		        Animation["Punch"].speed = active ? 0 : 1;
		        if (active)
		        {
		            Animation["Punch"].time = OpenMouthAnim/2;
		        }
		    }
		}

		/// <summary>
		/// Forces here are multiplied by the fixed time step, so their gains are larger than
		/// Lobster's. base.Movement runs after them.
		/// </summary>
		protected override void Movement ()
		{
		    
		    if (Dead)
		    {
		        return;
		    }
		    if (IsMyPlayer && !Stunned)
            {
				if (RigidControll)
				{
					if (Mathf.Abs(Vector3.Dot(transform.forward, TargetRotation * Vector3.forward)) > 2) {
						rigidbody.AddTorque ((Vector3.Cross (transform.forward, TargetRotation * Vector3.forward)) * 80 * Time.fixedDeltaTime,
							ForceMode.Force);
					}
					if (Mathf.Abs(Vector3.Dot(transform.up, TargetRotation * Vector3.up)) > 2) {
						rigidbody.AddTorque ((Vector3.Cross (transform.up, TargetRotation * Vector3.up)) * 20 * Time.deltaTime, ForceMode.Force);
					}
				}else{
                    if (Group != null && !IsContolledExternaly)
                    {
                        StayWithGroup();
                    }
                    Vector3 euler = TargetRotation.eulerAngles;
                    TargetRotation = Quaternion.RotateTowards(TargetRotation,
                        Quaternion.Euler(new Vector3(euler.x, euler.y, 0)), IsContolledExternaly ? 0.1f : 0.85f);

                    // Same lateral damping as Lobster with factor Time.fixedDeltaTime: local
                    // velocity (1, 0, 3) at 0.02 s gives (−0.02, 0, 0.02).
                    Vector3 velocity = transform.InverseTransformDirection(rigidbody.velocity);
                    rigidbody.AddRelativeForce(new Vector3(-velocity.x, -velocity.y, Mathf.Abs(velocity.y) + Mathf.Abs(velocity.x))
                        * Time.fixedDeltaTime, ForceMode.Force);
                }
            }
			RaycastHit hit;
			// Grounded range is 0.5 × Scale, longer than Lobster's.
			_grounded = Physics.Raycast (Position, transform.up * -1, out hit, Scale * 0.5f, GameConfig.GroundLayerMask);
		    // No Energy floor and no water-level test here. CurrentSpeed 2 gives a speed of 30,
		    // drains 0.015 Energy per call, and pushes along GoVector. This block and the grounded
		    // block can both apply in one call.
		    if (IsSprinting && IsSwimming)
		    {
		        float speed = 15*CurrentSpeed;
		        Energy -= speed/2000;
				rigidbody.AddRelativeForce(GoVector * speed * Time.fixedDeltaTime, ForceMode.Force);
		    }
		    if (_grounded) {

				if (IsSwimming) {
					float speed = 7 * CurrentSpeed;
					rigidbody.AddRelativeForce (GoVector * speed * Time.fixedDeltaTime, ForceMode.Force);
				}
			} else {
				// Hugs nearby ground with twice the Lobster pull. When falling free, it
				// accelerates down at 18 × fixedDeltaTime.
				if (Physics.Raycast (Position, transform.up * -1, out hit, Scale * 1.5f, GameConfig.GroundLayerMask)) {
					rigidbody.AddForce (-hit.normal * 2 * Time.fixedDeltaTime, ForceMode.Force);
				} else {
                    if (!IsContolledExternaly)
                    {
                        TargetRotation.x *= -1;
                    }
                    rigidbody.AddForce (Vector3.down * 18 * Time.fixedDeltaTime, ForceMode.Acceleration);
				}
			}
			base.Movement ();
		}
	    /// <summary>
	    /// Same leash as Lobster, but measured from Center() instead of Group.Center.
	    /// </summary>
	    protected virtual void StayWithGroup()
	    {
            if (Vector3.Distance(Position, Center()) > Group.Density)
            {
                TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(
                Center() + Group.Direction - Position, transform.up), 3);
                IsSwimming = true;
                IsSprinting = Group.Leader.IsSprinting;
            }
        }
        /// <summary>
        /// Same wandering as Lobster, with lower odds: 5 × Activity to start swimming and 10 ×
        /// Activity to turn.
        /// </summary>
        protected override void RandomMovement(float ACTION = 1)
        {
            
            if (Chance(5*Activity))
			{
				IsSwimming = true;
				GoVector = Vector3.forward;
            }
		    if (Chance(10*Activity))
			{
				RaycastHit hit;
			    if (!IsContolledExternaly && Physics.Raycast(Position, Vector3.down, out hit, Scale*0.75f, GameConfig.GroundLayerMask))
			    {
			         TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.LookRotation(Vector3.Reflect(TargetRotation * Vector3.forward, hit.normal)), 0.1f);
			    }
			    Vector3 euler = TargetRotation.eulerAngles;
				TargetRotation = Quaternion.Lerp (TargetRotation, Quaternion.Euler (new Vector3 (euler.x + Random.Range (-25f, 25f), euler.y + Random.Range(-25f, 25f), euler.z)), 0.5f);
			}
            if (IsSwimming && Chance(10))
            {
                IsSwimming = false;
            }
			

		}
        /// <summary>
        /// Identical obstacle probe to Lobster's.
        /// </summary>
        protected override void DodgeObtacle()
		{
            RaycastHit hit;
            if (Chance(10) && Physics.Raycast(new Ray(Position, Vector3.LerpUnclamped(Forward, -transform.up, Random.Range(0f, 1f))), out hit, 1.5f* Scale + 1 + Magnitude, GameConfig.GroundLayerMask))
		    {
                Vector3 normal = hit.normal;

                TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(normal, Vector3.up), 2);
                TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(normal, Vector3.down), 2);
            }
            
		}
	    protected override void ApplyGravity()
		{

			// Same condition as Lobster, with three times the downward acceleration (9).
			if (!_grounded && (!IsSprinting || Energy < 0.05f) || IsAboveWaterLevel) {
				rigidbody.AddForce (Vector3.down*9, ForceMode.Acceleration);
			}
		}
	    /// <summary>
	    /// Group leash of 5 units, after which it drops the target and stops swimming.
	    /// </summary>
	    protected override void EatTarget()
	    {

	        if (Group != null)
	        {
	            float distGroup = Vector3.Distance(TargetToEat.Position, Group.Center);
	            if (distGroup > 5)
	            {
	                IsSwimming = false;
	                TargetToEat = null;
	                return;
	            }
	        }
	        // Near a large Predator it backs away without sprinting or striking. It flips swimming
	        // on and off at 10% each and turns up to 8° per call toward the threat.
	        if (TargetToEat is Predator && TargetToEat.GetScale > Scale*1.5 && Vector3.Distance(TargetToEat.Position, Position) < 1)
	        {
				GoVector = Vector3.back;
				if (Chance (10)) {
					IsSwimming = true;
				}
				if (Chance (10)) {
					IsSwimming = false;
				}
                

                TargetRotation = Quaternion.RotateTowards(TargetRotation,
                    Quaternion.LookRotation(TargetToEat.Position - Position, transform.up), 8);
                if (Chance(15 + 10 * Skill * Activity))
                {
                    Vector3 euler = TargetRotation.eulerAngles;
                    TargetRotation = Quaternion.Lerp(TargetRotation,
                            Quaternion.Euler(new Vector3(euler.x + Random.Range(-90f, 90f), euler.y + Random.Range(-90f, 90f), euler.z)), 0.5f);
                }
            }
            else
            {
				// The base handles the hunt, then sprint is toggled. The off roll comes second, so
				// if both fire the shrimp ends not sprinting.
				GoVector = Vector3.forward;
                base.EatTarget();

				if (Chance (10)) {
					IsSprinting = true;
				}
				if (Chance (5)) {
					IsSprinting = false;
				}
            }
		}
	 
	    protected override void Escape()
	    {
			if (TargetToEscape.Scale < Scale * 1.5)
            {
				GoVector = Vector3.back;
				IsSwimming = true;
                if (Chance(25))
                {
                    // Random.Range(0, 100) > 50 passes for 51–99, which is 49 of 100 values.
                    Cast(DamageAction, (Random.Range(0, 100) > 50));
                }
                TargetRotation = Quaternion.RotateTowards(TargetRotation,
                    Quaternion.LookRotation(TargetToEscape.Position - Position, transform.up), 3);
                if (Chance(15 + 10 * Skill * Activity))
                {
                    Vector3 euler = TargetRotation.eulerAngles;
                    TargetRotation = Quaternion.Lerp(TargetRotation,
                            Quaternion.Euler(new Vector3(euler.x + Random.Range(-90f, 90f), euler.y + Random.Range(-90f, 90f), euler.z)), 0.5f);
                }
            }else
            {
				GoVector = Vector3.forward;
                base.Escape();
            }
        }

	    /// <summary>
	    /// Same fallback search as Lobster, skipping MantisShrimp instances.
	    /// </summary>
	    protected override void FindTargetToEat()
	    {
            base.FindTargetToEat();
            if (TargetToEat == null && View != null)
            {
			    for (int j = 0; j < View.thingsIn.Count; j++)
				{
					ActiveThing other = View.thingsIn [j];
					if (other is LivingEntity && other.Scale < Scale * 1.5f && !(other is MantisShrimp))
					{
                        TargetToEat = other;
						return;
					}
                }
            }
		}


		/// <summary>
		/// Bones fed to AddMixingTransform in Start: head and hands for Punch, flippers for
		/// Flipping, legs for Walk2.
		/// </summary>
		public Transform Head;
		public Transform LeftHand;
		public Transform RightHand;
		public Transform Flipper0;
		public Transform Flipper1;
		public Transform Flipper2;
		public Transform Flipper3;
		public Transform Flipper4;
		public Transform Flipper5;
		public Transform leg0;
		public Transform leg1;
		public Transform leg2;
		public Transform leg3;
		public Transform leg4;
		public Transform leg5;


		/// <summary>
		/// Name of the idle variant currently blended in. Starts as "Idle0" so the first fade-out
		/// names a real clip.
		/// </summary>
		string RandomAnim ="Idle0";

	}
}
