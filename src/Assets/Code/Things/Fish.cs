/*
 * Adds fish physics and behaviour on top of LivingEntity: rigidbody drag tuned for water, air and
 * an attached Sail, animation blending, steering, thrust, tail slaps and same-type schooling. Many
 * methods write the shared TargetRotation (wandering, grouping, eating, slapping, air time), and
 * RotateToTargetFree or TorqueRigid turn the body toward it. Movement picks between torque
 * steering (RigidControll) and velocity redirection plus forward force. Start must run first,
 * because it sets drag, turn speeds, Home and the water and scale event hooks that later frames
 * rely on.
 */
#pragma warning disable CS0618 // Type or member is obsolete
#pragma warning disable CS0108 // hides inherited member


using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Code.Generic;
using Assets.Code.GameLogic;
using Assets.Code.GameLogic.UI;
using Assets.Code.GameLogic.Audio;
using Assets.Code.Maps;
using UnityEngine;
using UnityEngine.Networking;
using Assets.Code.GameLogic.Things;
using Assets.Code.GameLogic.Things.Extensions;
using Assets.Code.GameLogic.Things.Abilities.Extensions.Passives;
using Assets.Code.GameLogic.Things.Group;
using Settings = Assets.Code.GameLogic.UI.Settings;

namespace Assets.Code.Things
{
	public class Fish : LivingEntity
	{

		/// <summary>
		/// Static, so shared by every fish. Underwater without a Sail this gives linear drag 0.75 *
		/// 1.25 = 0.9375 and angular drag a tenth of that; above water both are multiplied by 0.4.
		/// </summary>
		public static float Drag = 0.75f;
		/// <summary>
		/// Scales drag, forward thrust, wiggle torque and rigid torque together, so changing it
		/// alters both resistance and push.
		/// </summary>
		public static float DragBoost = 1.25f;
		public Rigidbody NeckRigidbody { get; private set; }
		public CharacterJoint NeckJoint { get; set; }

		/// <summary>
		/// Thrust base used while sprinting; GlobalFishSlowSpeed is used otherwise. Both are
		/// static, and the Survival value that Start writes applies to every fish.
		/// </summary>
		protected static float GlobalFishSpeed = 0.005f;
		protected static float GlobalFishSlowSpeed = 0.005f;

		/// <summary>
		/// Accumulates frame time so medium-detail fish refresh their animation only about every
		/// 0.03 s.
		/// </summary>
		private float updateTime = 0f;
		/// <summary>
		/// Swim blend weight, eased toward a target in UpdateSwimAnim; Idle gets 1 minus this.
		/// </summary>
		protected float SwimSpeed = 1f;
		/// <summary>
		/// Overwritten from the difficulty in Start through SetTurnSpeeds.
		/// </summary>
		private float MinTurnSpeed = 1f;
		private float MaxTurnSpeed = 5f;

		/// <summary>
		/// Scales thrust in _doMovement and the Sail speed cap in OnAttemptToSwim; SetTurnSpeeds
		/// resets it per difficulty.
		/// </summary>
		protected float TotalSpeedModfier = 1.3f;

		/// <summary>
		/// Extra seconds added to every Wiggle duration.
		/// </summary>
		[HideInInspector]
		public float
			BonusWiggle;

		/// <summary>
		/// Multiplies the Swim clip playback speed.
		/// </summary>
		[HideInInspector]
		public float
			SwimAnimSpeedModifier = 1;

		protected float AnimTranslationSpeedModifier = 1;

		/// <summary>
		/// Turn rate in degrees per second for RotateTowards, reduced further for larger scales.
		/// </summary>
		public float RotationSpeed = 45; 
		/// <summary>
		/// -1 marks that RotationSpeed has not been captured yet.
		/// </summary>
		protected float BaseRotationSpeed = -1;


		protected GameObject _head;
		protected Jaw _jaw;
		private bool hasSwimAnim = false;
		public bool CanSlap = true;
		protected Sail Sail;
		/// <summary>
		/// Seconds spent above water; after 3 s a tired fish starts jumping.
		/// </summary>
		private float _timeAboveWater;

		[Range(0, 3)]
		public float SlapDistance = 1f;


		/// <summary>
		/// Per-fish random values rolled once in Start.
		/// </summary>
		protected float RandomOffset, RandomOffset2;

		/// <summary>
		/// Eases toward 1, or toward 0.9 while an action is not charging, and scales every turn in
		/// RotateToTargetFree. It starts at 0, so a new fish needs about half a second to reach
		/// full turning.
		/// </summary>
		protected float _freeRotationMultiplier;

		protected Coroutine wiggleCoroutine;

		/// <summary>
		/// Starts at 1, so no tail slap is possible in the first second; each slap sets it to 0.3.
		/// </summary>
		private float _slapTailCooldown = 1f;
		/// <summary>
		/// Limits obstacle dodging to once per second.
		/// </summary>
		private float _timeReactedToCollision;

		/// <summary>
		/// Alternates slap side, push direction and tail swing.
		/// </summary>
		private bool _slapSwitch;

		private AutoTailSwim _tailSwim;

		private Collider[] _slapColliders;

		protected override void Start()
		{
			// Writes the static slow speed, so it affects every fish, not only this one.
			if (Settings.Gameplay.GM == Settings.Gameplay.Mode.Survival)
			{
				GlobalFishSlowSpeed = 0.003f;
			}

			SetupDrag();
			base.Start();
			// Drag depends on IsAboveWaterLevel, so it is recomputed on each water transition.
			OnExitWater += SetupDrag;
			OnEnterWater += SetupDrag;

			_jaw = GetComponentInChildren<Jaw>();
			hasSwimAnim = Animation.GetClip("Swim") != null;
			if (_jaw != null)
			{
				// The head is the jaw's parent; the procedural mouth code and the OpenMouth mixing
				// use it.
				_head = _jaw.transform.parent.gameObject;
			}
			if (HasOpenMouthAnimation && _head != null)
			{

				// Limits OpenMouth to the head hierarchy so blending it in does not override the
				// body's swim animation.
				Animation["OpenMouth"].AddMixingTransform(_head.transform);

			}

			SetTurnSpeeds(out MinTurnSpeed, out MaxTurnSpeed);
			// Anchor that RandomMovement steers back toward.
			Home = transform.position;
			RandomOffset = UnityEngine.Random.Range(0f, 1000f);
			RandomOffset2 = UnityEngine.Random.Range(0.66f, 1.33f);
			RecalculateRotationSpeed();

			ResetSprintSfx();

			// Scale changes turning, so rotation speed is recalculated whenever OnScale fires.
			OnScale += (float f) => {
				RecalculateRotationSpeed();
				ResetSprintSfx();
			};


			if (Settings.Gameplay.GM == Settings.Gameplay.Mode.Halloween)
			{
				// Range(0, 100) with int arguments yields 0..99, so about 49 of 100 fish get full
				// activity and the rest are sluggish; MakeGroups false disables schooling.
				Activity = UnityEngine.Random.Range(0, 100) > 50f ? 1 : UnityEngine.Random.Range(0.1f, 0.2f);
				RoamStrenght = 1f;
				MakeGroups = false;
			}

		}

		/// <summary>
		/// Without a Sail, angular drag is a tenth of linear drag. With a Sail both use 0.1 *
		/// Sail.Drag, and mod 0.4 lowers both above water.
		/// </summary>
		virtual protected void SetupDrag()
		{
			if (GetComponent<Rigidbody>() == null)
			{
				return;
			}
			if (rigidbody == null)
			{
				rigidbody = GetComponent<Rigidbody>();
			}
			float mod = IsAboveWaterLevel ? 0.4f : 1f;
			if (Sail)
			{
				rigidbody.drag = 0.1f * Sail.Drag * DragBoost * mod;
				rigidbody.angularDrag = 0.1f * Sail.Drag * DragBoost * mod;
				return;
			}
			rigidbody.drag = Drag * DragBoost * mod;
			rigidbody.angularDrag = 0.1f * Drag * DragBoost * mod;
		}



		void ResetSprintSfx()
		{
			if (Scale <= 0.8f)
			{
				return;
			}
			if (Scale <= 1.6f)
			{
				return;
			}
		}

		public virtual void RecalculateRotationSpeed()
		{
			// The first call stores the configured RotationSpeed; later calls keep that first
			// value.
			if (BaseRotationSpeed < 0)
			{
				BaseRotationSpeed = RotationSpeed;
			}
			var m = 1f;
			switch (Skin)
			{
				case SkinType.Leather:
					m += 0.3f;
					break;
				case SkinType.Plate:
					m -= 0.3f;
					break;
			}
		}

		/// <summary>
		/// Any difficulty matched by no branch keeps the 0.1 / 1 / 0.8 defaults. Miserable and
		/// every higher enum value share one branch, e.g. Normal gives min 0.2, max 1 and modifier
		/// 1.
		/// </summary>
		virtual protected void SetTurnSpeeds(out float min, out float max)
		{
			min = 0.1f;
			max = 1;
			TotalSpeedModfier = 0.8f;

			if (Settings.Gameplay.Diff == Settings.Gameplay.Difficult.Harmonic)
			{
				min = 0.1f;
				max = 0.7f;
				TotalSpeedModfier = 0.5f;
			}

			if (Settings.Gameplay.Diff == Settings.Gameplay.Difficult.Normal)
			{
				min = 0.2f;
				max = 1;
				TotalSpeedModfier = 1f;
			}

			if ((int)(Settings.Gameplay.Diff) >= (int)Settings.Gameplay.Difficult.Miserable)
			{
				min = 0.4f;
				max = 1.5f;
				TotalSpeedModfier = 1.2f;
			}
		}

		protected override void Update()
		{
			// Cooldown and timer tick before the dead check, so they keep running while stunned.
			base.Update();
			_slapTailCooldown -= Time.deltaTime;
			updateTime += Time.deltaTime;

			if (Dead || Stunned)
			{
				Animation.Stop();
				return;
			}


			// High detail animates every frame; medium-only detail goes through the 0.03 s
			// throttle below.
			if (HighDetail)
			{
				UpdateSwimAnim();
			}

			if (updateTime > 0.03f)
			{
				if (MediumDetail && !HighDetail)
					UpdateSwimAnim();
				updateTime = 0;
			}

			// Holds the mouth open while EatDelay is positive.
			if (MediumDetail)
				if (HasOpenMouthAnimation)
					if (EatDelay > 0)
					{
						Animation.Blend("OpenMouth", 1);
						Animation["OpenMouth"].speed = 1f;
					}

			// Free rotation is skipped while being bitten or under RigidControll, which steers
			// through torque instead.
			if (!Stunned && !Dead && Bitten.Count == 0 && !RigidControll)
			{
				if (rigidbody == null)
				{
					return;
				}

				if (IsWounded )
				{
					// cos(7t) > -0.5 for two thirds of each ~0.9 s cycle, so a wounded fish turns
					// in bursts with pauses.
					if (Mathf.Cos(Time.time * 7) > -0.5f)
					{

						RotateToTargetFree();
					}


				}
				else
				{
					RotateToTargetFree();
				}
			}

		}







		protected virtual void UpdateSwimAnim()
		{
			if (IsWounded) {
				// A wounded fish stops swimming whenever NerfTime returns true.
				if (NerfTime()) {
					IsSwimming = false;
				}
			}
			float target = 0;
			if (CustomNetworkManager.IsClient || CustomNetworkManager.IsServer) {
				if (hasAuthority) {
					// The owner scales the blend by speed, e.g. Magnitude 2 and MovemSpeed 2 give
					// 0.25 + 0.5 = 0.75, or 1.25 when sprinting. Other clients and offline play
					// use a fixed 0.75.
					target = IsSwimming ? 0.25F + Magnitude/MovemSpeed/MovemSpeed + (IsSprinting ? 0.5f : 0f) : 0;
				} else {
					target = IsSwimming ? 0.75F : 0;
				}
				
			} else {
				target = IsSwimming ? 0.75F : 0;
			}
			// Exponential easing at rate 5 per second avoids popping between idle and swim.
			SwimSpeed += (target - SwimSpeed) * Time.deltaTime * 5;
			if (Animation == null)
			{
				Animation = GetComponentInChildren<Animation>();
			}
			Animation.Blend("Idle", 1 - SwimSpeed);
			if (hasSwimAnim)
			{
				Animation.Blend("Swim", SwimSpeed);
				// Example: SwimSpeed 0.75 at Scale 3 without sprint plays at 1.75 / 2 = 0.875, so
				// big fish beat their tails slower.
				Animation["Swim"].speed = (1f + SwimSpeed + (IsSprinting ? 2f : 0f)) / (1f + Scale / 3f) * SwimAnimSpeedModifier;
			}
		}

		protected override void FixedUpdate()
		{
			base.FixedUpdate();

		}

		protected override void ApplyGravity()
		{
			base.ApplyGravity();
			if (IsAboveWaterLevel)
			{
				_timeAboveWater += Time.deltaTime;
				// Stranded over 3 s, slow and still trying to swim, the fish spends 0.7 energy on
				// an upward hop with random sideways drift.
				if (_timeAboveWater > 3)
				{
					if (Magnitude < 1)
					{
						if (IsSprinting || IsSwimming)
						{
							if (Energy > 0.7f)
							{
								Energy -= 0.7f;
								rigidbody.AddForce(new Vector3(UnityEngine.Random.Range(-2f, 2f), 5, UnityEngine.Random.Range(-2f, 2f)), ForceMode.VelocityChange);
							}
						}

					}
				}
				else
				{
					if (Magnitude > 0.1f)
					{
						// During the first 3 s in the air the nose follows the velocity, giving a
						// leaping arc.
						TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.LookRotation(rigidbody.velocity), Time.fixedDeltaTime * 6f);
					}
				}

			}
			else
			{
				// Re-entering water restarts the air timer.
				_timeAboveWater = Time.deltaTime;
			}

		}

		virtual protected void FindGroupBigDistance()
		{

			// Grouping is off on corridor maps and when MakeGroups is false.
			if (!Map.Instance.IsKoridor && MakeGroups)
			{
				// Range(0f, 100f) > 97 makes this roughly a 3% attempt per call.
				if ((UnityEngine.Random.Range(0f, 100f) > 97f) && Group == null && Branch != null)
				{


					var others = Branch.ObjectsVisible;


					// Stops once this fish has a group; only the exact same runtime type
					// qualifies, and full or locked groups are skipped.
					for (int i = 0; i < others.Count && Group == null; i++)
					{
						var f = others[i] as Fish;
						if (f != null && f != this)
						{
							if (f.GetType() == GetType())
							{

								if (f.Group == null)
								{
									LivingEntityGroup.CreateGroup(this, f);
								}
								else if (f.Group.LivingEntityes.Count < LivingEntityGroup.MAX && !f.Group.Locked)
								{
									f.Group.AddLivingEntity(this);
								}
							}
						}

					}
				}
			}

		}



		virtual protected void RotateToTargetFree()
		{

			if (RigidControll || rigidbody == null)
			{
				return;
			}
			// Per-call damping, so spin decays faster at higher frame rates.
			rigidbody.angularVelocity *= 0.98f;


			// rigidbody controll

			if (Magnitude > 1f)
			{
				var dot = Vector3.Dot(transform.forward, rigidbody.velocity.normalized);

				// dot < 0.9 means the heading differs from the velocity by more than about 26
				// degrees.
				if (dot < 0.9f)
				{
					// The tiny Forward term keeps the look vector non-zero when dot is 0. Above
					// water the nose aligns ten times faster.
					TargetRotation = Quaternion.Lerp(
						TargetRotation,
						Quaternion.LookRotation(
							Forward * 0.0001f + rigidbody.velocity * dot,
							Upward
						),
						Time.deltaTime * (IsAboveWaterLevel ? 10f : 1f)
					);
				}

			}

			_freeRotationMultiplier = Mathf.MoveTowards(
				_freeRotationMultiplier,
				1,
				Time.deltaTime * 2
			);

			if (Action != null)
			{
				if (!Action.IsCharging())
				{
					_freeRotationMultiplier = Mathf.MoveTowards(
						_freeRotationMultiplier,
						0.9f,
						Time.deltaTime * 5
					);
				}
			}

			Vector3 euleroriginal = TargetRotation.eulerAngles;
			// Healthy fish level their roll toward 0 at 90 degrees per second; both factor
			// branches are 3.
			if (!IsWounded)
			{
				TargetRotation = Quaternion.RotateTowards(
					TargetRotation,
					Quaternion.Euler(
						new Vector3(
							euleroriginal.x,
							euleroriginal.y,
							0
						)
					),
					30f * Time.deltaTime * (IsContolledExternaly ? 3f : 3f)
				);

			}
			else if (NerfTime()) 
			{
				// While NerfTime holds, a wounded fish rolls belly up (180) and dips its pitch;
				// otherwise it drifts there ten times slower.
				TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.Euler(new Vector3(euleroriginal.x - 5f, euleroriginal.y, 180f)), 1f * Time.deltaTime);

			}
			else
			{
				TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.Euler(new Vector3(euleroriginal.x, euleroriginal.y, 180f)), 0.1f * Time.deltaTime);

			}

			// Sail fish turn only when moving. Turn rate scales by (Magnitude / (MaxSpeed/3))^2,
			// clamped to [RotateOnMoveMin, 1], e.g. MaxSpeed 6 and Magnitude 1 give 0.25, and full
			// rate is reached at a third of max speed.
			if (Sail && Sail.RotateOnMove)
			{
				// Needing to turn more than 1 degree forces swimming, since the turn depends on
				// speed.
				if (Quaternion.Angle(rigidbody.rotation, TargetRotation) > 1)
				{
					IsSwimming = true;
				}
				rigidbody.MoveRotation(
					Quaternion.RotateTowards(
						rigidbody.rotation,
						TargetRotation,
						RotationSpeed * Time.deltaTime * Mathf.Clamp(
							Mathf.Pow(Magnitude / (Sail.MaxSpeed / 3f), 2),
							Sail.RotateOnMoveMin,
							1
						)
					)
				);
			}
			else if (IsContolledExternaly || state == State.Killing || state == State.Idle)
			{
				// Externally controlled, killing or idle fish turn at the full rate, divided by
				// scale clamped to 1..3.
				rigidbody.MoveRotation(
					Quaternion.RotateTowards(
						rigidbody.rotation,
						TargetRotation,
						RotationSpeed * Time.deltaTime / Mathf.Clamp(_scale, 1, 3) * _freeRotationMultiplier
					)
				);
			}
			else
			{
				var ang = Quaternion.Angle(rigidbody.rotation, TargetRotation);
				// Beyond 45 degrees off target a proportional Lerp closes large gaps fast; nearer,
				// a constant rate at a third of full speed finishes the turn.
				if (ang > 45)
				{
					rigidbody.MoveRotation(
						Quaternion.Lerp(
							rigidbody.rotation,
							TargetRotation,
							5f * Time.deltaTime / Mathf.Clamp(_scale, 1, 3) * _freeRotationMultiplier
						)
					);
				}
				else
				{
					rigidbody.MoveRotation(
						Quaternion.RotateTowards(
							rigidbody.rotation,
							TargetRotation,
							RotationSpeed * Time.deltaTime / Mathf.Clamp(_scale, 1, 3) / 3f * _freeRotationMultiplier
						)
					);

				}
			}

		}



		protected override void SeekFood()
		{
			// Hungry fish with spare energy sprint after food.
			IsSwimming = true;
			base.SeekFood();
			if (Energy > 0.9f && Stomach < 0.5f)
			{
				IsSprinting = true;
			}

		}

		protected override void Escape()
		{
			base.Escape();
			// Chance(4f) occasionally adds a tail slap while escaping under RigidControll.
			if (RigidControll && Chance(4f))
			{
				SlapTail();
			}
		}

		protected override void LateUpdate()
		{
			base.LateUpdate();
			if (!Dead)
			{
				// Only unattached fish get the procedural mouth, and only at high detail when no
				// OpenMouth clip exists.
				if (_joint == null)
				{
					if (HighDetail)
					{
						if (!HasOpenMouthAnimation)
						{
							if (_jaw != null)
							{
								_jaw.transform.localRotation = Quaternion.Lerp(_jaw.transform.localRotation, Quaternion.Euler(new Vector3(0, 250, 0)), OpenMouthAnim * 0.5f);
							}
							if (_head != null)
							{
								_head.transform.localRotation = Quaternion.Lerp(_head.transform.localRotation, Quaternion.Euler(new Vector3(0, -60, -180)), OpenMouthAnim * 0.25f);
							}

						}
					}
				}
			}
			if (_joint != null && _joint.connectedBody != null && _jaw != null)
			{
				// Gapes wider for bigger held bodies: a scale difference of 0.5 gives a blend of
				// 0.55 per frame.
				_jaw.transform.localRotation = Quaternion.Lerp(_jaw.transform.localRotation, Quaternion.Euler(_jaw.OpenRotation), 0.3f + 0.5f * Mathf.Clamp01(_joint.connectedBody.transform.localScale.x - _scale));
				_jaw.transform.localPosition = Vector3.Lerp(_jaw.transform.localPosition, _jaw.OpenLocalposition, 0.3f + 0.5f * Mathf.Clamp01(_joint.connectedBody.transform.localScale.x - _scale));
			}
		}



		public void Wiggle(float time)
		{
			// Restarts the wiggle so only one coroutine pushes torque at a time.
			if (wiggleCoroutine != null)
			{
				StopCoroutine(wiggleCoroutine);
			}
			wiggleCoroutine = StartCoroutine(WiggleAnimation(time + BonusWiggle, 0.1f));
		}

		IEnumerator WiggleAnimation(float time, float interval, float largeInterval = 0.01f, float intesity = 1f)
		{
			// (int) of Range(0, 1.99) is 0 or 1, and 0 becomes -1, picking a random first side.
			int _way = (int)UnityEngine.Random.Range(0, 1.99f);
			if (_way == 0)
			{
				_way = -1;
			}
			var currentInterval = interval;
			var remainingTime = time;

			if (rigidbody != null)
			{
				// Kick shrinks with volume: Scale 2 gives 500 * 1.25 / 8 = 78.125, and the clamp
				// keeps tiny fish at the full 625 and huge ones at 1/20.
				rigidbody.AddRelativeTorque(0, _way * 500 * intesity * DragBoost / Mathf.Clamp(Scale * Scale * Scale, 1, 20), 0, ForceMode.VelocityChange);
			}

			// Runs once per physics step and ends early when RigidControll is released.
			while (gameObject != null && remainingTime > 0 && RigidControll)
			{
				yield return new WaitForFixedUpdate();
				remainingTime -= Time.fixedDeltaTime;
				currentInterval -= Time.fixedDeltaTime;
				// sin uses the fixed duration, so this is constant for a call; it blocks flipping
				// only when the duration is near a multiple of 0.5 s.
				if (Mathf.Abs((Mathf.Sin(time * 6.28f))) > largeInterval && currentInterval < 0)
				{

					_way *= -1;
					if (rigidbody != null)
					{
						rigidbody.AddRelativeTorque(0, 500000 * _way * intesity, 0, ForceMode.VelocityChange);
					}
					currentInterval = interval;

					// A Hold passive turns each flip into a shaking bite worth 30% damage, scaled
					// by the defence along the eater-to-target direction.
					if (Passive is Hold && BittenInto != null)
					{
						var damage = DamageMultiplier * CalculateDamage(Scale);
						damage *= 0.3f;
						damage *= CalculateDefence(BittenInto.Skin, Mouth, this, BittenInto, (BittenInto.Position - _eater.transform.position).normalized);
						DealDamage(BittenInto, damage);
						if (HighDetail)
						{
							var liv = BittenInto as LivingEntity;
							if (liv != null)
							{
								// Int Range 0..99 above 70 spawns blood about 29% of the time.
								if (UnityEngine.Random.Range(0, 100) > 70f)
								{
									var go = Monosingleton<GFX>.Instance.Spawn("BloodOP2", BittenInto.Position, Quaternion.identity);
									go.transform.parent = liv.transform;
								}
							}
						}
					}




				}


			}
			yield return new WaitForFixedUpdate();
			if (rigidbody != null)
			{
				// Removes most leftover spin once wiggling ends.
				rigidbody.angularVelocity *= 0.2f;
			}
		}



		protected override void Movement()
		{
			if (rigidbody == null)
			{
				return;
			}
			if (Dead || Stunned)
			{
				return;
			}
			base.Movement();


			// Steering runs only underwater; above water ApplyGravity handles orientation.
			if (!IsAboveWaterLevel)
			{
				if (RigidControll)
				{
					TorqueRigid();
				}
				else
				{
					// Schooling pulls apply only while seeking food and not externally controlled.
					if (Group != null && !IsContolledExternaly)
					{
						if (state == LivingEntity.State.SeekingFood)
						{
							StayWithGroup();
						}
					}
					RedirectVelocity();
				}
			}
			// Runs even above water; OnAttemptToSwim checks that itself.
			OnAttemptToSwim();

		}



		virtual protected void RedirectVelocity()
		{
			Vector3 v3 = rigidbody.velocity;
			float vel = v3.magnitude;
			float delta = FixedDeltaTime();
			// clamp01(1 + 2*dot) keeps full steering while moving forward and fades it to 0 once
			// the velocity is more than 120 degrees behind the heading.
			float modifier = 1 + Vector3.Dot(Forward, v3.normalized) * 2;
			modifier = Mathf.Clamp01(modifier);
			if (Sail)
			{
				rigidbody.velocity = v3 * (1 - delta * (Sail.SteeringStrenght * modifier)) + delta * (Sail.SteeringStrenght * modifier) * Forward * vel;
				return;
			}
			// Bends velocity toward Forward while keeping speed, e.g. delta 0.02 and modifier 1
			// keep 97% of the velocity and move 3% of the speed onto Forward.
			rigidbody.velocity = v3 * (1 - delta * (1.5f * modifier)) + delta * (1.5f * modifier) * Forward * vel;

		}


		virtual protected void OnAttemptToSwim()
		{
			if (IsSwimming && !IsAboveWaterLevel)
			{
				if (Sail)
				{
					// Sail fish stop adding thrust at MaxSpeed * TotalSpeedModfier; an externally
					// controlled one also stops swimming there.
					if (Magnitude < Sail.MaxSpeed * TotalSpeedModfier)
					{
						_doMovement();
					}
					else if (IsContolledExternaly)
					{
						IsSwimming = false;
					}
				}
				else
				{
					_doMovement();
				}
			}
		}

		virtual protected void _doMovement()
		{
			// Backing up cancels sprinting.
			if (GoVector.z < 0f)
			{
				ForceSprint(false);
			}


			// Example walking: 1.25 * 0.005 * CurrentSpeed * 0.3 * TotalSpeedModfier, i.e.
			// 0.001875 at speeds 1. Sprinting uses GlobalFishSpeed * SprintBoost with 2 * Energy *
			// SprintBoost + 0.3, so thrust falls as energy drains.
			var forceToAdd = DragBoost * (IsSprinting ? GlobalFishSpeed * SprintBoost : GlobalFishSlowSpeed) * CurrentSpeed * (IsSprinting ? 2f * Energy * SprintBoost + 0.3f : 0.3f) * TotalSpeedModfier;
			if (IsSprinting)
			{
				Energy -= 0.1f * FixedDeltaTime() * CurrentSpeed;
			}

			// * 500 * FixedDeltaTime (10 at 0.02 s) turns the factor into a per-step velocity
			// change, cut by Slow.
			rigidbody.AddRelativeForce(GoVector * forceToAdd * FixedDeltaTime() * 500f * (1f - Slow), ForceMode.VelocityChange);
		}


		virtual protected void TorqueRigid()
		{
			// Relaxes the target toward the current pose at rate 2, so torque stops when nothing
			// writes a new target.
			TargetRotation = Quaternion.Lerp(TargetRotation, transform.rotation, FixedDeltaTime() * 2f);
			// Torque is applied only when the axes are at least loosely aligned (|dot| > 0.3);
			// pitch and roll correction is twice as strong, and both are divided by Scale.
			if (Mathf.Abs(Vector3.Dot(Forward, TargetRotation * Vector3.forward)) > 0.3f)
			{
				rigidbody.AddTorque(Vector3.Cross(transform.forward, TargetRotation * Vector3.forward) * DragBoost / Scale, ForceMode.VelocityChange);
			}
			if (Mathf.Abs(Vector3.Dot(transform.up, TargetRotation * Vector3.up)) > 0.3f)
			{
				rigidbody.AddTorque(Vector3.Cross(transform.up, TargetRotation * Vector3.up) * 2f * DragBoost / Scale, ForceMode.VelocityChange);
			}
		}

		virtual protected void StayWithGroup()
		{
			// Chance(10f) acts only when farther than Density from the centre and nearer the
			// trailing side (centre minus direction) than the leading side.
			if (Chance(10f) && Vector3.Distance(Position, Center()) > Group.Density && Vector3.Distance(Position, Center() + Group.Direction) > Vector3.Distance(Position, Center() - Group.Direction))
			{

				// Step up to (10 + Activity) * 3 degrees, e.g. 33 at Activity 1, toward a point
				// ahead of the centre.
				TargetRotation = Quaternion.RotateTowards(
					TargetRotation,
					Quaternion.LookRotation(
						Center() + Group.Direction - Position
					),
					(10f + Activity) * 3f
				);
				IsSwimming = true;
			}
		}

		public override void Confront(ActiveThing other)
		{
			base.Confront(other);
			// Grouping on contact needs the exact same runtime type and no current group.
			if (MakeGroups && other.GetType() == GetType() && Group == null)
			{
				// other has this fish's runtime type, so the cast does not yield null here.
				var w = other as Fish;
				if (Group == null)
				{
					if (w.Group == null)
					{
						LivingEntityGroup.CreateGroup(this, w);
					}
					else if (w.Group.LivingEntityes.Count < LivingEntityGroup.MAX && !w.Group.Locked)
					{
						w.Group.AddLivingEntity(this);
					}
				}
				else
				{
					if (w.Group != null && !w.Group.Locked && !Group.Locked && ((w.Group.LivingEntityes.Count + Group.LivingEntityes.Count) <= LivingEntityGroup.MAX))
					{
						LivingEntityGroup.MergeGroups(Group, w.Group);
					}
				}



			}

		}


		protected override void RandomMovement(float ACTION = 1)
		{

			// Activity 1 never stops; Activity 0 stops with Chance(20f).
			if (Chance(20f - Activity * 20f))
			{
				IsSwimming = false;
			}
			if (Settings.Gameplay.GM == Settings.Gameplay.Mode.Halloween)
			{
				if (state == State.Idle)
				{
					state = State.SeekingFood;
				}
			}

			// Idle fish never start swimming here.
			if (state != State.Idle && Chance(20f * Activity))
			{
				IsSwimming = true;
			}

			if (state != State.Killing && state != State.Idle && Chance(30f * Activity) && IsSwimming)
			{
				var orig = TargetRotation.eulerAngles;

				// Wander target: pitch eased 5% toward 10, yaw jitter of -15..14 degrees divided
				// by Scale, and roll 0. Quaternion.Lerp clamps its weight, so 0.3 - RoamStrenght
				// of 0.3 or more drops the home pull entirely; the forward offset keeps the vector
				// non-zero at Home.
				TargetRotation = Quaternion.Lerp(
					TargetRotation,
					Quaternion.Lerp(
						Quaternion.Euler(
							new Vector3(
								Mathf.LerpAngle(
									orig.x,
									10f,
									0.05f
								),
								orig.y + UnityEngine.Random.Range(-15, 15) / Scale,
								0
							)
						),
						Quaternion.LookRotation(
							Home - Position + Vector3.forward * 1
						),
						0.3f - RoamStrenght
					),
					0.5f
				);
			}
		}



		override protected void OnCollisionEnter(Collision collision)
		{
			if (IsMyPlayer)
			{
				if (collision.gameObject.layer == 11)
				{
					Debug.Log("collision plants");
				}
			}
			base.OnCollisionEnter(collision);
			// Impact is normalised by size, e.g. Scale 1 divides by 7, so a relative speed above
			// 10.5 plays the sound.
			var force = (collision.relativeVelocity.magnitude) / ((2.5f + _scale * _scale) * 2);
			if (MediumDetail && force > 1.5f)
			{
				Monosingleton<Audiomanager>.Instance.PlaySoundEffectMixer("egg_hatch_tick_0" + UnityEngine.Random.Range(1, 4), Position, (collision.relativeVelocity.magnitude - 3f) / 2f, groupName: "fish_egg");
			}
			// Landing out of water keeps only 30% of velocity, and no dodge happens there.
			if (IsAboveWaterLevel)
			{
				rigidbody.velocity *= 0.3f;
				return;
			}
			else if (!IsContolledExternaly && _timeReactedToCollision + 1f < Time.time)
			{
				// Layer 8 hits trigger ForceDodgeObstacle, at most once per second and only when
				// not externally controlled.
				if (collision.collider.gameObject.layer == 8)
				{
					_timeReactedToCollision = Time.time;
					ForceDodgeObstacle();
				}
			}
		}




		public void SetSail(Sail sail)
		{
			Sail = sail;
			// SetupDrag runs before the Halloween Drag change below, so that change reaches the
			// rigidbody at the next SetupDrag call, such as a water transition.
			SetupDrag();
			if (Settings.Gameplay.GM == Settings.Gameplay.Mode.Halloween)
			{
				if (!IsMyPlayer)
				{
					MovemSpeed *= 0.8f;
				}
				sail.Drag *= 1.1f;
				sail.MaxSpeed *= 0.85f;
			}
		}

		public override float FixedRoatationSpeed()
		{
			// Degrees per fixed step; twice MinSize turns at half rate.
			return RotationSpeed / (Scale / MinSize) * FixedDeltaTime();
		}






		public void SetTail(AutoTailSwim t)
		{
			_tailSwim = t;
		}

		public void SlapTail()
		{
			if (!CanSlap || Stunned) return;
			if (_tailSwim == null) return;
			// Slapping needs at least 0.2 energy but spends none; the 0.3 s cooldown is the limit.
			if (_slapTailCooldown > 0 || Energy < 0.2F || Dead)
			{
				return;
			}

			_slapTailCooldown = 0.3f;
			// Tail swing alternates with each slap.
			_tailSwim.SlapTarget = 1 * (_slapSwitch ? 1 : -1);
			if (rigidbody != null)
				rigidbody.velocity *= 0.6f;

			Quaternion rot = Quaternion.Euler(new Vector3(0, 30 * (_slapSwitch ? 1 : -1), 0));
			Vector3 dir = -transform.forward;
			// Sphere behind the tail on layer 10 only, e.g. Scale 2 and SlapDistance 1 put its
			// centre 1 unit back with radius 1.
			_slapColliders = Physics.OverlapSphere(transform.position + dir * (Scale * SlapDistance) / 2, Scale / 2, 1 << 10);
			for (int i = 0; i < _slapColliders.Length; i++)
			{
				var j = _slapColliders[i].attachedRigidbody;
				if (j != null)
				{
					var e = j.GetComponent<IEatable>();
					var le = e as LivingEntity;
					// Skips this fish's own colliders and anything not a LivingEntity.
					if (le == this || le == null)
					{
						continue;
					}

					Slap(le, 1.0f);
				}
			}

			foreach (var b in Bitten)
			{
				var dd = Vector3.Dot(Forward, b.Position - Position);
				// Biters behind the fish are slapped directly.
				if (dd < -0.3f)
				{
					Slap(b as LivingEntity, 3.0f);
				}
				else if (b is LivingEntity)
				{

					LivingEntity l = b as LivingEntity;

					if (l.BittenInto == this)
					{
						var dSize = Scale - l.Scale;
						float change = Mathf.Abs(dd) / 3f + dSize;
						// Biters in front holding this fish may be shaken off: chance grows with
						// |dot| / 3 plus size lead, so dSize 0.4 always succeeds. The first
						// release ends the loop.
						if (UnityEngine.Random.Range(0f, 0.4f) < change)
						{
							l.DestroyBite();
							if (dSize > 0f)
							{
								l.Stun(dSize);

							}
							break;
						}
					}
				}
			}

			if (rigidbody)
			{
				// Yaws the target 30 degrees to the side opposite the next slap.
				TargetRotation = rigidbody.rotation * rot;
			}
			_slapSwitch = !_slapSwitch;
		}

		protected virtual void OnDrawGizmos()
		{
			// Draws the same sphere SlapTail overlaps, for tuning SlapDistance.
			if (CanSlap)
			{
				Vector3 dir = -transform.forward;
				Gizmos.color = Color.blue;
				Gizmos.DrawWireSphere(transform.position + dir * (Scale * SlapDistance) / 2, Scale / 2);
			}

		}

		void Slap(LivingEntity le, float bonus = 1f)
		{
			if (le == null) return;
			float d = Scale - le.Scale;

			Vector3 dir = le.Position - Position;
			Vector3 sideVector = transform.right;

			// Succeeds always if 0.3 bigger and never if 0.3 smaller; in between it is random.
			if (d > UnityEngine.Random.Range(-0.3f, 0.3f))
			{
				le.DestroyBite();
				if (d > 0f)
				{
					le.Stun(1);
				}
				// Damage is a third of the hit from this fish's scale times HealthStat.
				DealDamage(le, DamageMultiplier * CalculateDamage(Scale * HealthStat) / 3);

				// Pushes sideways by 3 (side from _slapSwitch) plus 2 away from the slapper.
				le.GetRigidbody.AddForce(sideVector * (_slapSwitch ? 3 : -3) + dir.normalized * 2, ForceMode.VelocityChange);
			}
		}

		protected override void EatTarget()
		{
			base.EatTarget();
			// Food and the body already bitten get the calm approach; other prey behind the fish
			// may get a tail slap under RigidControll.
			if (TargetToEat is SimpleFood || TargetToEat is Food || BittenInto == TargetToEat)
			{
				EatTargetCalm();
			}
			else
			{
				if (TargetToEat != null)
				{
					var dd = Vector3.Dot(Forward, TargetToEat.Position - Position);
					if (RigidControll && Chance(2f) && dd < -0.3f)
					{
						SlapTail();
					}
				}
			}
		}




		void EatTargetCalm()
		{
			if (TargetToEat == null)
			{
				return;
			}
			IsSprinting = false;

			var targetVector = TargetToEat.Position - Position;
			var targetDistance = targetVector.magnitude;
			// Facing more than about 26 degrees off, the fish stops swimming and turns first.
			if (Vector3.Dot(Forward, targetVector.normalized) < 0.9f)
			{
				IsSwimming = false;
			}
			else if (targetDistance > Scale * 0.1f || Magnitude < 0.5f)
			{
				IsSwimming = true;
				// Sprints only when over two body lengths away with energy above 0.9.
				if (targetDistance > 2 * Scale && Energy > 0.9f)
				{
					IsSprinting = true;
				}
				else
				{
					IsSprinting = false;
				}
			}

			var fTarget = TargetToEat as Food;
			RaycastHit hit;
			// Chance(1) runs an occasional line-of-sight check to 90% of the distance; a blocker
			// drops the target.
			if (Chance(1) && Physics.Raycast(new Ray(Position, targetVector.normalized), out hit, targetDistance * 0.9f, (int)AutoSerializedAsset<GameConfig>.Asset.BlockVisionLayerMask))
			{
				StopHunting(TargetToEat);
				return;
			}
			else
			{

				float angleToTarget = Vector3.Angle(Forward, targetVector);

				if (angleToTarget > 1f)
				{

					TargetRotation = Quaternion.RotateTowards(
						TargetRotation,
						Quaternion.LookRotation(
							targetVector,
							Vector3.up
						),
						RoatationSpeed()
					);
				}
				FinalEatingBehaviour(fTarget, targetDistance, angleToTarget, 35);
				return;
			}
		}


		private void UNetVersion()
		{

		}




		override public bool OnSerialize(NetworkWriter writer, bool forceAll)
		{
			bool wroteSyncVar = false;

			// No extra state is written beyond the base class.
			wroteSyncVar = base.OnSerialize(writer, forceAll);

			return wroteSyncVar;
		}

		override public void OnDeserialize(NetworkReader reader, bool initialState)
		{
			base.OnDeserialize(reader, initialState);

		}






	}
}
