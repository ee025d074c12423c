/*
 * Drives one simulated creature: its stats, energy, hunger, level and experience, eating and
 * biting, fleeing, mating, sound and level-of-detail switching, with networked damage and swim
 * state. Update resets the per-frame multipliers, ticks the BuffStack so buffs can rewrite them,
 * runs the base update, then regenerates energy, drains the stomach, heals, and, unless the
 * creature is controlled externally, runs the BehaviourTree state machine and RandomMovement.
 * FixedUpdate is throttled for distant creatures, keeps RigidControll in step with the Bitten
 * list, and then moves and dodges obstacles. Eating goes from AttemptToDevour or AttemptToEat into
 * Experience, whose setter raises Level, which calls Grow. Awake and OnDestroy keep the static
 * FishAmountList and Fishes registries in step with live instances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Assets.Code.Generic;
using Assets.Code.GameLogic;
using Assets.Code.GameLogic.Audio;
using Assets.Code.GameLogic.Things;
using Assets.Code.GameLogic.Things.Abilities;
using Assets.Code.GameLogic.Things.Actions;
using Assets.Code.GameLogic.Things.Buffs;
using Assets.Code.GameLogic.Things.Extensions;
using Assets.Code.GameLogic.Things.Group;
using Assets.Code.GameLogic.UI;
using Assets.Code.GameLogic.UI.Settings;
using Assets.Code.Libaries.Generic;
using Assets.Code.Maps;
using Assets.Code.Things;
using Assets.Code.Things.Extensions;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Networking;

namespace Assets.Code {
	/// <summary>
	/// A networked creature component layered on ActiveThing; most behaviour runs from Update and
	/// FixedUpdate and is tuned by the serialized stats below.
	/// </summary>
	public class LivingEntity : ActiveThing {
		//fish skins
		public List<LivingEntity> Skins;

		//fish preffered food
		public ActiveThing PreferedFood;
		public ActiveThing SpecialBaby;
		//Preffered food type
		public Type PrefFoodType;

		/// <summary>
		/// The values 1 to 3 match what GetClassInt returns, so GetSizeClass can cast its result
		/// straight to this enum.
		/// </summary>
		public enum SizeClass
		{
			Small = 1,
			Medium = 2,
			Large = 3
		}

		/// <summary>
		/// In Survival, IsPlayable is true only when this is not NONE.
		/// </summary>
		public SurvivalSpawnType SpawnType;
		/// <summary>
		/// None is an alias of NONE, so both names compare equal.
		/// </summary>
		public enum SurvivalSpawnType {NONE, Egg, LiveBirth, Special, None = NONE}

		//fish mouth
		public MouthType Mouth;

		public enum DamageType
		{
			Normal = 0,
			Poison = 1,
			Electricity = 2,
			Physical = 3
		}

		//Fish amounts and fish table
		public static Dictionary<string, int> FishAmountList = new Dictionary<string, int>();
		/// <summary>
		/// Live instances grouped by concrete runtime type; Awake adds each instance and OnDestroy
		/// removes it.
		/// </summary>
		public static Dictionary<Type, HashSet<LivingEntity>> Fishes = new Dictionary<Type, HashSet<LivingEntity>>();

		//How big fish can it eat
		public static float EAT_SCALE = 0.25f;

		//Active values
		[Range(0, 10)] public float DamageStat = 0.1f;
		/// <summary>
		/// Scales the chance to start an attack in FinalEatingBehaviour and the pitch of devour
		/// sounds; Start cuts it to 40% in Halloween mode.
		/// </summary>
		[Range(0.1f, 5)] public float AttackSpeed = 1f;
		/// <summary>
		/// Sets the floor of CurrentSpeed: with MovemSpeed 1.5 and Tenacity 0.1 the speed never
		/// reads below 0.15.
		/// </summary>
		[Range(0, 1)] public float Tenacity = 0.1f;
        /// <summary>
        /// Start multiplies it by 0.3 on Easy and by 2 on Hard, for creatures not controlled
        /// externally; it widens escape turns and raises attack chances.
        /// </summary>
        [Range(0.5f, 3)] public float Skill = 1f;
		/// <summary>
		/// Awake triples it on Hard; it scales the chance per call to start swimming in DoIdle and
		/// RandomMovement.
		/// </summary>
		[Range(0.1f, 2)] public float Activity = 1f;
        /// <summary>
        /// Chance per Update, in percent, of a random sound: Random.Range(0,100) &gt; 100 −
        /// Noisiness, so the maximum of 0.5 gives 0.5% per frame.
        /// </summary>
        [Range(0, 0.5f)] public float Noisiness;
		public float MovemSpeed = 1.5f;
		/// <summary>
		/// An escape ends once the pursuer is farther than this, and a hunt may be dropped once the
		/// target is beyond three times this distance.
		/// </summary>
		public float GroupRange = 7f;
		[Range(0, 0.3f)] public float RoamStrenght = 0.05f;
		/// <summary>
		/// GetMaxCount multiplies this by the map's fish amount; a rarity of exactly 1 always
		/// yields a count of 1.
		/// </summary>
		[Range(0, 100)] public  int rarity = 50;
		[HideInInspector] public Vector3 GoVector = Vector3.forward;
		/// <summary>
		/// Escape, eating and obstacle avoidance steer by writing the wanted heading here.
		/// </summary>
		[HideInInspector] public Quaternion TargetRotation = Quaternion.identity;

		public List<AudioClip> ScaredSound;
		public List<AudioClip> RandomSound;
		public AudioMixerGroup randomMixer;
		public List<AudioClip> WarningSound;
		public Animation Animation;

		/// <summary>
		/// Seconds since ProcessLOD last measured the camera distance.
		/// </summary>
		private float _distanceRecalcTime = 0f;
		/// <summary>
		/// Update clamps Energy into 0..1 every frame, so the initial 100 lasts only until the
		/// first Update.
		/// </summary>
		private float _energy = 100;

		/// <summary>
		/// SetupSwimVolume caps the swim loop at 40% of this value.
		/// </summary>
		[HideInInspector] public float MaxSwimVolume = 1f;

		public bool DoWiggle = true;

		/// <summary>
		/// Update clears this every frame before BuffStack.Tick, so it stays true only while a buff
		/// sets IsWounded during that tick.
		/// </summary>
		private bool _isWounded = false;
		private bool _stunned = false;
		/// <summary>
		/// Enabled only at medium detail; the death handler disables them once a ragdoll is built,
		/// and RecalculateDetail leaves them alone after death.
		/// </summary>
		private List<MonoBehaviour> _tails = new List<MonoBehaviour>();
		protected List<Eye> _eyes = new List<Eye>();
		/// <summary>
		/// Each renderer carries an HD flag; it is active only while that flag equals the current
		/// detail state.
		/// </summary>
		private List<DetailRenderer> _detailRenderers = new List<DetailRenderer>();

		/// <summary>
		/// Cast maps Eat to Beak or FlatMouth according to Mouth, so the same action type works for
		/// every mouth shape.
		/// </summary>
		public ThingAction.Type ConsumeAction = ThingAction.Type.Eat;
		public ThingAction.Type DamageAction;
		public BuffStack BuffStack;
		public Action<ABuff> OnBuffAdded, OnBuffRemoved;
		private Rigidbody bittenRigidbody;

		/// <summary>
		/// Starts at 1; Level's setter uses the difference from this to decide how many Grow steps
		/// to apply.
		/// </summary>
		private int _level = 1;

		/// <summary>
		/// This and the next four multipliers are reset to 1 at the start of each Update and then
		/// rewritten by BuffStack.Tick, so buff effects last only while the buff keeps applying
		/// them.
		/// </summary>
		public float EnergyRegeneration = 1f;
		public float HealthRegeneration = 1f;
		public float DamageMultiplier = 1f;
		public float SpeedMultiplier = 1f;
		public float AttackSpeedMultiplier = 1f;
		
		public IEnumerator bittenCoroutine;
		/// <summary>
		/// The bite joint created by ActionUtils.CreateBiteJoint; while it exists, AttemptToDevour
		/// does nothing and AttemptToBite and AttemptToEat create no second joint.
		/// </summary>
		public Joint _joint;
		/// <summary>
		/// The thing currently held by the bite joint; DestroyJoint and DestroyBite clear it.
		/// </summary>
		public ActiveThing BittenInto;
		public Action<bool> OnRigidControllChange;
		/// <summary>
		/// Backing field for RigidControll; it only changes on a real transition, so the drag added
		/// on entry is removed exactly once on exit.
		/// </summary>
		private bool _rigidControll = false;
		public Action<float> OnStun;

		//Personal path
		protected int _currentPathNextID = 0;
		/// <summary>
		/// Waypoints built by FindPath, which also resets _currentPathNextID to 0.
		/// </summary>
		protected List<Vector3> _currentPath;

		[Range(0, 10f)]
		public float GrowthBonus = 0;
		/// <summary>
		/// Update subtracts frame time from this; FindPath runs only once it is negative and then
		/// adds 0.5 back, so paths are rebuilt at most about twice a second.
		/// </summary>
		protected float ExpensiveOperationDelay = 1f;
		/// <summary>
		/// Movement decays this toward zero each physics step.
		/// </summary>
		[HideInInspector] public float Slow = 0f;

		public bool MakeGroups;
		/// <summary>
		/// When set, Confront lets this creature claim the first Nest it touches.
		/// </summary>
		public bool FindNests;

		[Range(0, 5000)]
		public int Cost = 0;

		/// <summary>
		/// Remembers which zombie eye material is applied, so the swap in BehaviourTree happens
		/// once per change rather than every frame.
		/// </summary>
		private bool _halloweenEyes = false;

		private AudioSoundEffect sprintingSoundEffect;
		/// <summary>
		/// Time of the last accepted IsSprinting change; used to ignore changes that come less than
		/// 0.5 s apart.
		/// </summary>
		private float _timeLastSprintActivated;
		protected Action OnSprintMediumDetail;

		[HideInInspector]
		public Eater _eater;

		public Action<float> OnExperience;
		public Action<int> OnLevel;
		public Action<int> OnCurrencyChanged;

		private bool _highDetail;
		protected bool _mediumDetail;

		private float _defaultAngularDrag;
		/// <summary>
		/// Static, so all instances share it; OnEnable sets it to 0.75 on Easy, 1.1 on Hard and 1
		/// otherwise.
		/// </summary>
		public static float MaxSpeedMultiplier = 1f;
		private float _timeFollowingNextPathNode;
		/// <summary>
		/// Keeps the shark-on-drunk-crab sound in DealDamage to one play every 5 seconds.
		/// </summary>
		private float lastTimepPlayedCrabShark;

		/// <summary>
		/// Cached material key for the scale-burst particles; TakeDamage builds it once from the
		/// type name and the first detail renderer's texture.
		/// </summary>
		private string _scalesTextureString;

		[HideInInspector]
		public float BonusBiteHold;
		/// <summary>
		/// Halloween jitter added to the aim in EatTarget; it is resampled with 5% chance per call.
		/// </summary>
		private Vector3 randomAttackVector;
		public Action<LivingEntity> OnGotTargeted;

		/// <summary>
		/// When false, the Experience setter still reports the change through OnExperience but
		/// stores nothing.
		/// </summary>
		private bool _canGainExperience = true;

		/// <summary>
		/// Only the locally owned player creature gets a PlayerController.
		/// </summary>
		public override void OnStartLocalPlayer() {
			base.OnStartLocalPlayer();
			gameObject.AddComponent<PlayerController>();
		}

		public SizeClass GetSizeClass() {
			return (SizeClass)GetClassInt();
		}

		/// <summary>
		/// The thresholds are strict: Scale 1.6 is class 2 and only values above 1.6 reach class 3;
		/// Scale 0.8 is class 1.
		/// </summary>
		public int GetClassInt() {
			if (Scale > 1.6f)
				return 3;

			if (Scale > 0.8f)
				return 2;

			return 1;
		}

		/// <summary>
		/// Uses the same thresholds as GetClassInt and returns a display string.
		/// </summary>
		public string GetClass() {
			if (Scale > 1.6f)
				return "Fish Class 3";

			if (Scale > 0.8f)
				return "Fish Class 2";

			return "Fish Class 1";
		}

		/// <summary>
		/// The Halloween cuts to AttackSpeed and DamageStat happen before base.Start; difficulty
		/// changes to Skill and the ability setup follow it.
		/// </summary>
		protected override void Start() {
			
			if (Gameplay.GM == Gameplay.Mode.Halloween) {
				//Start slow, camp in nest zombies
				AttackSpeed *= .4f;
				DamageStat *= 0.5f;
			}

			base.Start();

			if (PreferedFood)
				PrefFoodType = PreferedFood.GetType();

			// Caches the prefab's drag values so they can be restored later; RigidControll adjusts
			// drag relative to the current value.
			_defaultDrag = GetComponent<Rigidbody>().drag;
			_defaultAngularDrag = GetComponent<Rigidbody>().angularDrag;

			Animation = GetComponentInChildren<Animation>(true);
			// Placing OpenMouth on layer 1 lets it blend over the swimming animation instead of
			// replacing it.
			if (Animation["OpenMouth"] != null) {
				HasOpenMouthAnimation = true;
				Animation["OpenMouth"].layer = 1;
			}

			SetupDetailRenderers();

            AutoGenerateRagdoll ragDoll = GetComponent<AutoGenerateRagdoll>();

            // Fish whose MinSize exceeds 0.8 get a ragdoll generator added here with Size 0.1;
            // hasRagDoll becomes true if one already existed or was added.
            if (this is Things.Fish && ((Things.Fish)this).MinSize > 0.8f)
            {
                ragDoll = gameObject.AddComponent<AutoGenerateRagdoll>();
                ragDoll.Size = 0.1f;
            }

            if (ragDoll)
                hasRagDoll = true;

			// Runs once on death: resets the eye slide, may draw predators to the body, releases
			// any bite, and builds a ragdoll if the setting allows.
			OnDeath += () => {
				//End pain motion
				EyeSlide = -1f;

				// The >= comparison relies on the difficulty enum order, so only Normal and harder
				// settings draw predators to a corpse.
				if (Assets.Code.GameLogic.UI.Settings.Gameplay.Diff >= Assets.Code.GameLogic.UI.Settings.Gameplay.Difficult.Normal) {
					BaitNearbyPredators();
				}

				DestroyBite();

				//Build ragdoll if needed
				ragDoll = GetComponent<AutoGenerateRagdoll>();
				// The RAGDOLLS graphics setting is treated as on above 0.5; tails are disabled so
				// they no longer animate the built ragdoll.
				if (Assets.Code.GameLogic.UI.Settings.Graphics.Get(Assets.Code.GameLogic.UI.Settings.Graphics.Setting.RAGDOLLS) > 0.5f && ragDoll && rigidbody) {
					ragDoll.ForceBuild(Scale, rigidbody.mass, GetComponent<Collider>());

					//Disable my tail
					foreach (MonoBehaviour tail in _tails)
						tail.enabled = false;
				}
			};

			//Apply predetermined ability
			if (Passive != null)
				Passive.Apply(this);

			if (Active != null)
				Active.Apply(this);

			if (Ultimate != null)
				Ultimate.Apply(this);

			Touch = gameObject.AddComponent<touchBendingPlayerListener>();
			// Only AI-driven creatures change Skill: Skill 1 becomes 0.3 on Easy and 2 on Hard.
			if (Assets.Code.GameLogic.UI.Settings.Gameplay.Diff == Gameplay.Difficult.Easy && IsContolledExternaly == false)
				Skill *= 0.3f;
			if (Assets.Code.GameLogic.UI.Settings.Gameplay.Diff == Gameplay.Difficult.Hard && IsContolledExternaly == false)
				Skill *= 2f;

			//Processing expected food value
			if (Mouth == MouthType.Empty)
				EatModifier *= 1.3f;
		}

		/// <summary>
		/// Registers the renderers found by DetailRenderer, then forces a camera-distance check so
		/// the detail state is correct from the first frame.
		/// </summary>
		protected void SetupDetailRenderers() {
			var renderers = DetailRenderer.SetupDetailRenderers(this, Animation);
			foreach (DetailRenderer rend in renderers)
				AddDetailRenderer(rend);
			ProcessLOD(true);
			RecalculateDetail();
		}

		/// <summary>
		/// Sets visible predators hunting this creature if they are seeking food and can eat it;
		/// predators of the same type join only when this creature is Canibalistic.
		/// </summary>
		public void BaitNearbyPredators() {
			//Rangeo of spooking
			float scareRange = 8f;

			if (Gameplay.Diff == Gameplay.Difficult.Hard)
				scareRange = 13;

			// Without a Branch and its visibility list there is nobody to inform, so the method
			// returns.
			if (Branch == null || Branch.ObjectsVisible == null)
				return;

			List<ActiveThing> objectsVisible = Branch.ObjectsVisible;
			for (int i = 0; i < objectsVisible.Count; i++) {
				GameLogic.Things.SpecialFishes.Predator pred = objectsVisible[i] as GameLogic.Things.SpecialFishes.Predator;
				if (pred != null) {
					if (pred.GetType() != GetType() || Canibalistic) {
						if (Vector3.Distance(pred.Position, Position) < Scale * scareRange) {
							if (pred.state == State.SeekingFood) {
								if (pred.CanEatThisTing(this)) {
									pred.StartHunting(this);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Each time it is re-enabled, any stun is cleared and the shared speed cap is set for the
		/// current difficulty.
		/// </summary>
		private void OnEnable() {	
			Stunned = false;
			MaxSpeedMultiplier = 1f + (Gameplay.Diff == Gameplay.Difficult.Easy ? - .25f : (Gameplay.Diff == Gameplay.Difficult.Hard ? 0.1f : 0));
		}

		//Updating mechanics
		protected override void Update() {
			// LOD runs first so the detail flags read below are current for this frame.
			ProcessLOD();

			DamageMultiplier = 1;
			SpeedMultiplier = 1;
			AttackSpeedMultiplier = 1;
			EnergyRegeneration = 1;

			// AI creatures regenerate energy more slowly: ×0.5 on Easy, ×0.66 on Normal, ×0.75 on
			// Hard.
			if (IsMyPlayer == false) {
				if (Assets.Code.GameLogic.UI.Settings.Gameplay.Diff == Assets.Code.GameLogic.UI.Settings.Gameplay.Difficult.Easy)
					EnergyRegeneration *= 0.5f;
				else if (Gameplay.Diff == Gameplay.Difficult.Normal)
					EnergyRegeneration *= 0.66f;
				else if (Gameplay.Diff == Gameplay.Difficult.Hard)
					EnergyRegeneration *= 0.75f;
			}

			HealthRegeneration = 1;
			_isWounded = false;

			// Buffs tick after the reset, so the multipliers and wounded flag they set hold for
			// the rest of this frame.
			BuffStack.Tick(Time.deltaTime);

			// The speed is computed after the buffs have changed SpeedMultiplier.
			CurrentSpeed = MovemSpeed * SpeedMultiplier;

			//Process everything
			base.Update();

			if (OnUpdate != null)
				OnUpdate.Invoke(Time.deltaTime, this);

			// The divisor runs from 15 at full health to 30 at zero health: at full health, not
			// swimming, with regeneration 1, energy rises by 1/15 × 3 = 0.2 per second, so it
			// fills from 0 in 5 seconds.
			if (IsSprinting == false)
				Energy += EnergyRegeneration * (Time.deltaTime * (_isSwimming ? 0.66f : 1)) / (30 - 15 * (Health / MaxHealth)) * 3f;
			
			Energy = Mathf.Clamp01(Energy);

			//Update pain
			Pain = Mathf.Lerp(Pain, 0, Time.deltaTime * 4);

			//Eat
			EatDelay -= Time.deltaTime;

			//Hunger
			if (Gameplay.GM == Gameplay.Mode.Survival && _mediumDetail) {
				// An almost empty stomach is topped up by 0.05 and the player pays for it with 5 ×
				// HungerDamage of MaxHealth; AI creatures get the refill for free.
				if (Stomach < 0.05f) {
					Stomach += 0.05f;

					if (IsMyPlayer) {
						Health -= MaxHealth * GameConfig.Instance.HungerDamage * 5;						
					}
				}
				else {
					// With HungerSpeed 1, the stomach drains 1/120 per second, from full to empty
					// in two minutes.
					_stomach -= Time.deltaTime / (120f * GameConfig.Instance.HungerSpeed);
				}
			}

			Stomach = Mathf.Clamp01(Stomach);
			ExpensiveOperationDelay -= Time.deltaTime;

			if (!Dead) {
				// At full health, one wound decal is removed every 1.5 seconds.
				HealTick += Time.deltaTime;
				if (HealTick > 1.5f && Mathf.Abs(Health - MaxHealth) < 0.01f) {
					WoundDecals.RemoveOldest();
					WoundDecals.UpdateDecals();
					HealTick = 0f;
				}

                // Regeneration waits until one second has passed since this creature last took or
                // dealt damage.
                if ((Time.time - TimeTookDamage > 1f) && Time.time - TimeDoneDamage > 1f) {
					if (Gameplay.GM == Gameplay.Mode.Survival) {
						//Get Healing buff
						if (IsMyPlayer && Health < MaxHealth * 0.95f && MyEnergy.HealthCondition > 0.1f) {
							if (HealthRegeneration > 0.5f && Time.time - TimeTookDamage > 5f && Time.time - TimeDoneDamage > 5f) {
								if (BuffStack.Contains(typeof(Healing)) == false) {
									BuffStack.Add(GameConfig.Asset.HealingBuff, -1f);
								}
							}
						}

						// A stomach above 0.751 adds the Digest buff, once.
						if (_stomach > 0.751f) {
							if (BuffStack.Contains(typeof(Digest)) == false) {
								BuffStack.Add(GameConfig.Asset.DigestBuff, -1f);
							}
						}
					}
					else {
						// Outside Survival, health refills MaxHealth/120 per second at
						// regeneration 1, so from zero to full in two minutes.
						Health += HealthRegeneration * Time.deltaTime * (MaxHealth / 120f);
					}
				}

				// Random sounds are rolled only for creatures near the camera.
				if (_mediumDetail || _highDetail) {
					if (UnityEngine.Random.Range(0f, 100f) > 100 - Noisiness) {
						DoRandomSound();
					}
				}

				// These lerps pull anger, eye slide and focus back toward rest, using unscaled
				// time so they are not slowed when the game's time scale changes.
				Anger = Mathf.Lerp(Anger, 0, Time.unscaledDeltaTime * 3f);
				EyeSlide = Mathf.Lerp(EyeSlide, 0, Time.unscaledDeltaTime * 3f);
				DefaultFocus = Mathf.Lerp(DefaultFocus, 0, Time.unscaledDeltaTime * 0.5f);
				Focus = Mathf.Lerp(Focus, DefaultFocus, Time.unscaledDeltaTime); 
				UpdateEyeAnimations();
			}

			// The state machine and wandering run only for AI-driven creatures.
			if (IsContolledExternaly == false)
			{
				BehaviourTree();
				RandomMovement();
			}
		}

		/// <summary>
		/// Each frame there is a 5% chance to shift the resting focus and a 1% chance to slide the
		/// eyes, with the slide biased downward (−0.5 to 0.1).
		/// </summary>
		protected virtual void UpdateEyeAnimations() {
			if (UnityEngine.Random.Range(0f, 100f) < 5f)
				DefaultFocus += UnityEngine.Random.Range(-0.5f, 0.5f);

			if (UnityEngine.Random.Range(0f, 100f) < 1f)
				EyeSlide += UnityEngine.Random.Range(-0.5f, 0.1f);
		}

		/// <summary>
		/// Plays a random clip from RandomSound with the consume action opened and continued around
		/// it; the player creature is skipped.
		/// </summary>
		protected virtual void DoRandomSound()
		{
			if (IsMyPlayer)
				return;

			if (RandomSound.Count > 0)
			{
				Cast(ConsumeAction, true);
				string clipName = RandomSound[UnityEngine.Random.Range(0, RandomSound.Count)].name;
				AudioSoundEffect sound = Monosingleton<Audiomanager>.Instance.PlaySoundEffect(clipName, Position, UnityEngine.Random.Range(0.5f, 1f), false, false);
				sound.AudioSource.outputAudioMixerGroup = randomMixer;
				sound.Pitch = UnityEngine.Random.Range(0.75f, 1f);
				// Range grows with size: a Scale 1 creature is heard up to 15 units away, and
				// anger makes the sound louder.
				sound.maxDistance = 5f + 10f * Scale;
				sound.volume = UnityEngine.Random.Range(0.5f, 1f) + Anger * 0.5f;
				sound.transform.parent = transform;
				sound.transform.localPosition = Vector3.zero;
				Cast(ConsumeAction, false);
			}
		}

		/// <summary>
		/// Read-only views, so callers cannot change the lists that LOD switching iterates.
		/// </summary>
		public ReadOnlyCollection<DetailRenderer> GetDetailRenderers {
			get {
				return _detailRenderers.AsReadOnly();
			}
		}

		public ReadOnlyCollection<Eye> GetEyes {
			get {
				return _eyes.AsReadOnly();
			}
		}

		/// <summary>
		/// Entering rigid control adds 3 to linear and angular drag, and leaving removes 3;
		/// FixedUpdate also sets this from the Bitten list.
		/// </summary>
		public bool RigidControll {
			get {
				return _rigidControll;
			}
			set {
				if (_rigidControll != value) {
					// The listener is invoked before the field changes, so it can still read the
					// old value through the getter.
					if (OnRigidControllChange != null)
						OnRigidControllChange(value);

					_rigidControll = value;

					if (rigidbody != null) {
						if (value) {
							rigidbody.drag += 3f;
							rigidbody.angularDrag += 3f;
						}
						else {
							rigidbody.drag -= 3f;
							rigidbody.angularDrag -= 3f;
						}
					}
				}
			}
		}

		/// <summary>
		/// A change to the stun state resets TimeTookDamage, which postpones regeneration, and
		/// switches rigid control on or off with it.
		/// </summary>
		public bool Stunned {
			get {
				return _stunned;
			}
			set {
				if (_stunned != value) {
					if (IsMyPlayer && value)
						Monosingleton<Audiomanager>.Instance.PlaySoundEffectMixer("player_stunned_0" + UnityEngine.Random.Range(1, 4), 1, "player_stunned", 0);

					_stunned = value;
					TimeTookDamage = Time.time;
					RigidControll = value;
				}
			}
		}

		/// <summary>
		/// Sets the flag directly, skipping the spam guard, particles and sound of the IsSprinting
		/// setter.
		/// </summary>
		public void ForceSprint (bool val) {
			_isSprinting = val;
		}

		private bool _isSprinting;
		[HideInInspector]
		public bool IsSprinting {
			get {
				return _isSprinting;
			}
			set {
				if (_isSprinting != value) {
					// Changes less than 0.5 s after the last accepted one are dropped, leaving the
					// flag unchanged; externally controlled creatures skip this guard.
					if (Time.time - _timeLastSprintActivated > 0.5f || IsContolledExternaly) //Protection against spam
					{
						_timeLastSprintActivated = Time.time;

						// Sprint particles and the medium-detail callback fire only when a living,
						// swimming, non-crab creature below Scale 1 starts sprinting with more
						// than 0.2 energy.
						if (!Dead && Energy > 0.2f && value && IsSwimming && Scale < 1f && !(this is GameLogic.Things.Crabs.Crab)) {
							if (_highDetail && !IsAboveWaterLevel)
							{
								SprintRender.Emit(1 * _energy);
							}
							if (_mediumDetail && OnSprintMediumDetail != null)
							{
								OnSprintMediumDetail();
							}
						}

						_isSprinting = value;


						if (value) {
							// A sprint sound is created only when none is attached to this
							// transform; the tier depends on rigidbody mass: below 1.31 small,
							// below 2.1 medium, otherwise big, with a random suffix from 1 to 4.
							if (sprintingSoundEffect == null || sprintingSoundEffect.transform.parent != transform) {
								if (rigidbody != null && !IsAboveWaterLevel && !(this is GameLogic.Things.Crabs.Crab)) {
									string soundPrefix = "sprint_";
									string effectprefix = string.Empty;
									if (rigidbody.mass < 1.31f) {
										soundPrefix += "small_0";
										effectprefix = "fish_sprinting_small";
									}
									else if (rigidbody.mass < 2.1f) {
										soundPrefix += "medium_0";
										effectprefix = "fish_sprinting_medium";
									}
									else {
										soundPrefix += "big_0";
										effectprefix = "fish_sprinting_big";
									}

									soundPrefix += UnityEngine.Random.Range(1, 5);
									sprintingSoundEffect = Monosingleton<Audiomanager>.Instance.PlaySoundEffectMixer(soundPrefix, transform.position, 1f, false, effectprefix, 0.05f);
									sprintingSoundEffect.transform.parent = transform;
								}
							}
						}
					}
				}
			}
		}

		
	    private bool _isSwimming;
		[HideInInspector]
		public bool IsSwimming {
			get {
				return _isSwimming;
			}
			set {
				// The owning side sends a Command; the server relays it through RpcSwimming so
				// every client stores the same value.
				if (_isSwimming != value) {
					if (hasAuthority)
						CmdSwimming (value);

					_isSwimming = value;
				}
			}
		}

		[Command(channel = 2)]
		private void CmdSwimming(bool value) {
			RpcSwimming(value);
		}

		[ClientRpc(channel = 2)]
		void RpcSwimming(bool value) {
			// Writes the field directly, so the RPC does not send another Command.
			_isSwimming = value;
		}

		protected float DistanceToCamera { get; private set; }

		private float _openMouthAnim = 0f;
		
		protected bool HasOpenMouthAnimation = false;
		
		/// <summary>
		/// The value moves the OpenMouth clip in time: 0.5 puts the animation halfway through its
		/// length.
		/// </summary>
		public float OpenMouthAnim {
			get {
				return _openMouthAnim;
			}
			set {
				_openMouthAnim = Mathf.Clamp01(value);

				if (HasOpenMouthAnimation) {
					if (_openMouthAnim > 0.01f)
						Animation.Blend("OpenMouth", 1, 0.05f);
					else
						Animation.Blend("OpenMouth", 0);

					Animation["OpenMouth"].time = Animation["OpenMouth"].length * _openMouthAnim;
				}
			}
		}

		/// <summary>
		/// Clamped to 0..1; Update drains the raw field and clamps afterwards.
		/// </summary>
		public float Stomach {
			get {
				return _stomach;
			}
			set {
				_stomach = Mathf.Clamp01(value);
			}
		}

		private float _currentSpeed = 0f;
		[HideInInspector]
		public float CurrentSpeed {
			get {
				// MovemSpeed × Tenacity is the floor, so buffs that cut speed cannot push it below
				// that amount.
				return Mathf.Max(_currentSpeed, MovemSpeed * Tenacity);
			}
			set {
				_currentSpeed = value;
			}
		}

		public bool CanGainExperience {
			get {
				return _canGainExperience;
			}
			set {
				_canGainExperience = value;
			}
		}

		public bool IsWounded {
			get {
				return _isWounded;
			}
			set {
				_isWounded = value;
			}
		}
		//fish states
		[HideInInspector]
		public State state { get; set; }

		public enum State {
			Escaping,
			SeekingFood,
			Killing,
			Idle,
			Mating,
			Attacking,
			None,
			Scared,
			Alone,
			SearchingForFood
		}

		[SerializeField] private bool _isPlayable;
		/// <summary>
		/// Starts from the serialized flag and requires the game mode from a RequiresGameMode
		/// component, or Deathmatch if there is none. Survival replaces that result with the flag
		/// combined with a spawn type other than NONE, ignoring the mode requirement. A RequiresMap
		/// component then restricts it to one scene. In Halloween only Zombie instances count,
		/// whatever the other checks give.
		/// </summary>
		public bool IsPlayable {
			get {
				bool result = _isPlayable;

				if (GetComponent<RequiresGameMode>() != null)
					result = result && Gameplay.GM == GetComponent<RequiresGameMode>().Mode;
				else
					result = result && Gameplay.GM == Gameplay.Mode.Deathmatch;

                if (Gameplay.GM == Gameplay.Mode.Survival)
                    result = _isPlayable && SpawnType != SurvivalSpawnType.NONE;

                if (GetComponent<RequiresMap>() != null)
                    result = result && UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == GetComponent<RequiresMap>().MapName;

				//Halloween
				if (Gameplay.GM == Gameplay.Mode.Halloween)
					return this is Zombie;

				return result;
			}
		}

		public virtual bool IsHungry
		{
			get
			{
				// Anything below a full stomach counts as hungry.
				return Stomach < 0.999f;
			}
		}

		//Special Passive value
		private float _passiveValue = 0f;
		public float PassiveValue {
			get {
				return _passiveValue;
			}
			set {
				// Clamped to 0..1; AttemptToPunch scales knock-back by 1 + this value.
				_passiveValue = Mathf.Clamp01(value);
			}
		}

		//Special Active value
		private float _activeCooldown = 0f;
		public float ActiveCooldown {
			get {
				return _activeCooldown;
			}
			set {
				// Clamped to at least zero, with a large upper bound.
				_activeCooldown = Mathf.Clamp(value, 0, 99999);
			}
		}

		
		private bool _ultimateOn;
		public bool UlimateOn {
			get {
				return _ultimateOn;
			}
			set {
				_ultimateOn = value;
			}
		}

		public Ultimate Ultimate;
		public Passive Passive;
		public Active Active;

		private float _experience;
		[HideInInspector]
		public ViewRadius View;
		[HideInInspector]
		public bool IsMyPlayer;
		protected float TimeTookDamage, TimeDoneDamage, HealTick;

		[HideInInspector]
		public bool hasRagDoll = false;

		/// <summary>
		/// OnLevel fires even when the value is unchanged. Each level step calls Grow with ±0.1 ×
		/// clamp(_scale/2, 0.8, 1.2): at Scale 1 that is 0.08 per level. The change in MaxHealth
		/// caused by the growth is added to Health, so the health fraction is not reset by
		/// levelling.
		/// </summary>
		public int Level {
			set {
				if (OnLevel != null)
					OnLevel(value);

				if (_level != value) {
					float oldMaxHealth = MaxHealth;

					for (int a = 0; a < Mathf.Abs(value - _level); a++) {
						Grow((value > _level ? 0.1f : -0.1f) * Mathf.Clamp(_scale / 2, 0.8f, 1.2f));
					}
					_level = value;


					float newMaxHealth = MaxHealth;

					Health += (newMaxHealth - oldMaxHealth);
				}
			}
			get {
				return _level;
			}
		}

		public float Experience {
			get {
				return _experience;
			}
			// OnExperience receives the delta before the gain check, so listeners see it even when
			// gaining is disabled.
			set {
				if (OnExperience != null)
					OnExperience(value - _experience);

				if (!_canGainExperience)
					return;

				_experience = value;

				// Up to five level changes per assignment. The requirement is read again after
				// each level-up because growth changes Scale; if CanLevelUp is false, the surplus
				// stays stored.
				for (int a = 0; a < 5; a++) {
					if (_experience > GetRequiredExp()) {
						if (CanLevelUp()) {
							_experience -= GetRequiredExp();
							Level++;
						}
					}
					else if(Level >= 2 && _experience < 0) {
						Level--;
						_experience = GetRequiredExp() - Assets.Code.GameLogic.Things.Abilities.Extensions.Actives.Pop.exp (25);
					}
				}
			}
		}

		public event Action<float> OnFixedUpdate;
		public event Action<float, LivingEntity> OnUpdate;
		public event Action<IEatable> OnEat;

		public event Action OnBreakForce;

		/// <summary>
		/// In Survival growth is damped: with MinSize 1, the factor is 0.3 × 3.5 = 1.05 of the
		/// requested amount.
		/// </summary>
		public override void Grow(float damage) {
			if (Gameplay.GM == Gameplay.Mode.Survival)
				base.Grow(damage * 0.3f * (MinSize * 3.5f));
			else
				base.Grow(damage);
		}

		/// <summary>
		/// In a networked session the server settings set the cap and any MaxLevel above 99 means
		/// no cap; offline, the Gameplay MaxLevel setting is used.
		/// </summary>
		private bool CanLevelUp() {
			if (CustomNetworkManager.IsServer || CustomNetworkManager.IsClient) {
				return Level < CustomNetworkManager.Instance.LoadedServerSettings.MaxLevel || CustomNetworkManager.Instance.LoadedServerSettings.MaxLevel > 99;
			}

			return Level < Gameplay.Instance[Gameplay.I.MaxLevel];
		}

		/// <summary>
		/// The requirement grows with Scale. Outside Survival, Scale 1 needs 1 × 1 / 6 ≈ 0.167 and
		/// Scale 4 needs 4 × 2 / 6 ≈ 1.33. In Survival an AI creature of Scale 1 needs 1.1 × 1 / 12
		/// ≈ 0.092, while the player's requirement also rises with MinSize.
		/// </summary>
		public virtual float GetRequiredExp() {

			if (Gameplay.GM == Gameplay.Mode.Survival) {
                if (IsMyPlayer)
                    return (0.1f + Scale) * Mathf.Clamp(Scale, 0.5f, 1.5f) * Mathf.Clamp(MinSize / 2, 1f, 5) / 8.0f;
                else
                    return (0.1f + Scale) * Mathf.Clamp(Scale, 0.5f, 1.5f) / 12.0f;
            }

			return Scale * Mathf.Clamp(Scale / 2, 1f, 5.5f) / 6f;
		}

		public bool OpenMouth {
			get {
				return _openMouth;
			}
			set {
				if (_openMouth != value) {
					_openMouth = value;

					if (value) {
						if (HasOpenMouthAnimation) {
							// Speed 0 freezes the clip so OpenMouthAnim and EatAnimation can set
							// its time by hand.
							Animation["OpenMouth"].speed = 0;
							Animation.Blend("OpenMouth", 1, 0.01f);
						}
					}
					else {
						if (HasOpenMouthAnimation) {
							Animation.Blend("OpenMouth", 0, 0.3f);
						}
					}
				}
			}
		}

		/// <summary>
		/// The setter stores any value; Update clamps it into 0..1 once per frame.
		/// </summary>
		public float Energy {
			get {
				return _energy;
			}
			set {
				_energy = value;
			}
		}

		[HideInInspector]
		public bool IsContolledExternaly { get; set; }
		public float Anger { get; set; }
		public float EyeSlide { get; set; }
		public float Focus { get; set; }
		public float Pain { get; set; }
		public float DefaultFocus { get; set; }
		public float LifeSteal { get; set; }

		public virtual bool IsBoss {
			get {
				return false;
			}
		}

		private float _magnitude;

		public float Magnitude {
			get {
				return _magnitude;
			}
			set {
				_magnitude = value;
			}
		}

		public int AdditiveMaxEggs;

		public virtual int MaxEggs
		{
			get
			{
				// Fewer eggs for bigger species: MinSize 1 gives 1 + 5 = 6, and MinSize 0.5 is
				// clamped to 0.7, giving 1 + 7 = 8.
				return 1 + Mathf.Clamp(AdditiveMaxEggs + (int) (5/Mathf.Clamp(MinSize, 0.7f, 1.5f)), 1, 999);
			}
		}

		public LivingEntityGroup Group { get; set; }

		public DecalRenderer WoundDecals { get; set; }
		public SprintBoostRenderer SprintRender { get; set; }
		public touchBendingPlayerListener Touch { get; set; }

		public bool IsLostFromMigration { get; set; }
		public bool IsMotherOfPlayer { get; set; }

		private float _sprintBoost = 1f;
		public float SprintBoost {
			get {
				return _sprintBoost;
			}
			set {
				_sprintBoost = value;
			}
		}

		public bool Canibalistic = false;
		protected float timeLastFarsearched = 0f;
		private float _lastTimeUpdated = 0f;
		
		[HideInInspector]
		public Nest Nest;

		//ThingActions
		private Dictionary<ThingAction.Type, ThingAction> _actions = new Dictionary<ThingAction.Type, ThingAction>();
		[HideInInspector]
		public ThingAction Action;
		public IEatable TargetToEat;
		[HideInInspector]
		public LivingEntity TargetToEscape;

		/// <summary>
		/// Starts at 0.75, the level above which EatTarget stops hunting, and in Survival DoIdle
		/// stops seeking food at 0.75 and above.
		/// </summary>
		private float _stomach = 0.75f;

		//Eating stuff
		[HideInInspector]
		public AudioSource Swim;
		[HideInInspector]
		public float EatDelay = 0.0f;
		[HideInInspector]
		public Vector3 Home = Vector3.zero;

		[Serializable]
		public struct SrvSettings {
			[SerializeField] private int MateLevel;
			public int AdultLevel;
			public bool DefendEggs;
			public bool RaiseBabies;

			/// <summary>
			/// A MateLevel of 0 is treated as 3.
			/// </summary>
			public int GetMateLevel {
				get {
					return MateLevel == 0 ? 3 : MateLevel;
				}
			}
		}

		public SrvSettings SurvivalSettings;

		/// <summary>
		/// The distance is rechecked every 1 + 1/(1 + Scale/2) seconds, 2 s at Scale 0 and 1.5 s at
		/// Scale 2, and scaled by 1.5 − LODDistance. With Scale 1 and factor 1, medium detail
		/// applies within 37 units and high detail within 8. A forced call reads the camera
		/// singleton's transform instead of the cached camera position.
		/// </summary>
		public virtual void ProcessLOD(bool force = false) {
			_distanceRecalcTime += Time.deltaTime;
			if (force || _distanceRecalcTime > 1f + 1f / (1f + Scale/2f)) {
				DistanceToCamera = Vector3.Distance(InGameCamera.CameraPosition, Position) * (1.5f - Assets.Code.GameLogic.UI.Settings.Graphics.LODDistance);
				if (force){
					DistanceToCamera = Vector3.Distance(Assets.Code.Generic.Monosingleton<Assets.Code.GameLogic.InGameCamera>.Instance.transform.position, Position) * (1.5f - Assets.Code.GameLogic.UI.Settings.Graphics.LODDistance);
				}
				MediumDetail = DistanceToCamera < 7 + 30f * Scale;
				HighDetail = DistanceToCamera < 3 + 5 * Scale;
				RecalculateDetail();
				_distanceRecalcTime = 0;
			}

			// At high detail the swim loop is retuned every frame from the current speed.
			if (_highDetail) {
				SetupSwimVolume();
				RefreshSwimSound();
			}
		}

		protected virtual void SetupSwimVolume() {
			// Volume reaches its cap of 0.4 × MaxSwimVolume once Magnitude is about 1.2 ×
			// MaxSwimVolume; pitch rises from 0.3 by a tenth of the speed, kept within 0.1..1.7.
			Swim.volume = Mathf.Clamp(Magnitude / 3, 0, MaxSwimVolume * 0.4f);
			Swim.pitch = Mathf.Clamp(0.3f + Magnitude / 10f, 0.1f, 1.7f);
		}

		public bool HighDetail {
			get {
				return _highDetail;
			}
			set {
				// Eyes are enabled only at high detail with graphics quality above 1.
				if (_highDetail != value) {
					_highDetail = value;

					for (int a = 0; a < _eyes.Count; a++)
						_eyes[a].enabled = _highDetail && Assets.Code.GameLogic.UI.Settings.Graphics.Quality > 1;
				}
			}
		}

		protected void clearDetailRenderers() { _detailRenderers.Clear(); }

		public void AddTail(MonoBehaviour t) {
			_tails.Add(t);
		}

		/// <summary>
		/// A new eye adopts the current high-detail state without the quality check.
		/// </summary>
		public void AddEye(Eye e) {
			_eyes.Add(e);
			e.enabled = _highDetail;
		}

		/// <summary>
		/// The renderer starts active when its HD flag equals HighDetail; later calls to
		/// RecalculateDetail compare the flag with MediumDetail instead.
		/// </summary>
		public void AddDetailRenderer(DetailRenderer r) {
            r.gameObject.SetActive(_highDetail == r.HD);
			_detailRenderers.Add(r);
		}
		
		public bool MediumDetail {
			get {
				return _mediumDetail;
			}
			set {
				if (_mediumDetail != value) {
					_mediumDetail = value;
					RecalculateDetail();
				}
			}
		}

		/// <summary>
		/// Switches the animation, swim audio, tails, detail renderers and eyes on or off for the
		/// current detail flags.
		/// </summary>
		public void RecalculateDetail() {
			Animation.enabled = _mediumDetail;
			Swim.enabled = _mediumDetail;

			if (!Dead)
				foreach (MonoBehaviour tail in _tails)
					tail.enabled = _mediumDetail;

			foreach (DetailRenderer r in _detailRenderers) {
				// The layer is picked by whether Health is above half of MaxHealth, so it is
				// recomputed each time detail is recalculated.
				r.gameObject.layer = (Health > MaxHealth * 0.5f) ? 10 : 17;
				r.gameObject.SetActive(_mediumDetail == r.HD);
			}

			for (int a = 0; a < _eyes.Count; a++)
				_eyes[a].enabled = _highDetail && Assets.Code.GameLogic.UI.Settings.Graphics.Quality > 1;
		}

		/// <summary>
		/// Stops coroutines owned by this component; EatAnimation runs on Map.Instance, so a meal
		/// in progress is not stopped.
		/// </summary>
		protected virtual void OnDisable() { StopAllCoroutines(); }

		public bool ApplyEatDelay {
			get {
				// Eat delays from AttemptToEat apply only offline; in a networked session only
				// food's DevouringPenalty is added.
				return !CustomNetworkManager.IsClient && !CustomNetworkManager.IsServer;
			}
		}

		/// <summary>
		/// Food value rises with size cubed. In Survival with val 1, Scale 1 gives 16; outside
		/// Survival, Scale 3 gives 1 + 9 × 2.5 × 15 = 338.5 because the third factor is clamped to
		/// 0.2..2.5. Normal adds 0.25 and Hard adds 0.5 to val.
		/// </summary>
		public override float GetExpValue() {
			float val = 1f * EXTRAFOODVALUE;

			if (Gameplay.Diff == Gameplay.Difficult.Normal) val += 0.25f;
			if (Gameplay.Diff == Gameplay.Difficult.Hard) val += 0.5f;

			if (Gameplay.GM == Gameplay.Mode.Survival)
				return 1f + Scale * Scale * Scale * 15f * val;

			return 1 + Scale * Scale * Mathf.Clamp(Scale, 0.2f, 2.5f) * 15f * val;
		}

		/// <summary>
		/// Swallows an eatable whole if allowed, adds the food to stomach, health and energy,
		/// applies the eat delay, starts the swallow animation and converts the value into currency
		/// and experience.
		/// </summary>
		public virtual void AttemptToEat(IEatable eatable) {
			if (eatable != null) {
				if (!eatable.canBeEaten)
					return;

				if (EatDelay > 0)
					return;

				TimeDoneDamage = Time.time;

				ActiveThing thing = eatable as ActiveThing;

				Food f = eatable as Food;

				//Entire creature
				if ((eatable is ActiveThing && CanBeSwallowedWhole(eatable as ActiveThing)) || eatable is PassiveFloater || (f != null && ((Gameplay.GM == Gameplay.Mode.Survival ? f.CanBeSuckedInSurvival : f.CanBeSuckedIn))) || eatable is SimpleFood) {
					// A prey with food value 16 gives musubValue 0.08, which is used for stomach,
					// health, energy and currency.
					float musubValue = 0.005f * eatable.GetExpValue();
					float exp = musubValue;

					if (Gameplay.GM == Gameplay.Mode.Survival) {

						// The stomach gain is the experience measured against the level
						// requirement: 0.08 against a requirement of 0.092 fills about 87% of the
						// stomach.
						float addFoodValue = exp / GetRequiredExp();

						// A nearly full stomach that would overflow holds the prey in a bite joint
						// instead and returns without any gain; simple food is always eaten.
						if (Stomach + addFoodValue > 1 && !(eatable is SimpleFood) && _stomach > 0.95f) {
							EatDelay = 0.4f;

							if (_joint == null) {
								RigidControll = true;
								rigidbody.MoveRotation(Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(thing.transform.position - transform.position, transform.up), 0.2f));

								BittenInto = thing;
								ActionUtils.CreateBiteJoint(this, thing, _eater, Bitten, out _joint, MediumDetail, 0.2f, true);
							}

							return;
						}
						Stomach += addFoodValue;
					}

					// Passive floaters shrink by 0.3 per bite rather than being removed, so they
					// stay eatable.
					if (eatable is PassiveFloater) {
						if (ApplyEatDelay)
							EatDelay = 0.1f / Scale;
						(eatable as PassiveFloater).Scale -= 0.3f;
					}
					else {
						// Other eatables are marked uneaten-able and stop colliding at once, so a
						// second eater in the same frame cannot take them too.
						eatable.canBeEaten = false;
						eatable.GetRigidbody.detectCollisions = false;

                        if (f != null && (Gameplay.GM == Gameplay.Mode.Survival ? f.CanBeSuckedInSurvival : f.CanBeSuckedIn)) {
                            if (ApplyEatDelay)
                                EatDelay = ((f.BonusValue - 0.25f) / Scale * 2) / 6f;
                        }
                        else {
							CurrentSpeed *= 0.5f;
							if (ApplyEatDelay)
								EatDelay = 1f + (eatable.GetScale - Scale / 3) * 2;
						}
                    }

                    if (eatable is Food)
                        EatDelay += (eatable as Food).DevouringPenalty;

					if (CustomNetworkManager.IsServer || CustomNetworkManager.IsClient)
						exp *= CustomNetworkManager.Instance.LoadedServerSettings.ExperienceRate * 3;

					exp *= (1f + GrowthBonus);

					// Offline creatures not controlled externally gain double experience.
					if (CustomNetworkManager.IsServer == false && CustomNetworkManager.IsClient == false && IsContolledExternaly == false)
						exp *= 2f;

					if(OnEat != null)
						OnEat(eatable);

					if (thing) {
                        if (Gameplay.GM != Gameplay.Mode.Survival) {
                            // Outside Survival, the eater gains health and energy from the prey's
                            // MaxHealth: MaxHealth 3 with musubValue 0.08 gives 0.24 health and
                            // 0.08 energy.
                            Health += (thing.MaxHealth / 3) * musubValue + musubValue * 2;
                            Energy += (thing.MaxHealth / 3) * musubValue;
                        }

						// Setting LastDamage credits this eater with the kill.
						thing.LastDamage = this;

						if (MediumDetail) {
							// The sound size is picked from the eater's mass: above 2.5 big, above
							// 1.4 medium, otherwise small.
							string devourSizeText = (rigidbody.mass > 2.5f ? "big" : (rigidbody.mass > 1.4f ? "medium" : "small"));

							AudioSoundEffect sound = Monosingleton<Audiomanager>.Instance.PlaySoundEffectMixer(string.Format("devour_{0}_0{1}", devourSizeText, UnityEngine.Random.Range(1, 4)), transform.position, 0.1f, false, string.Format("fish_devour_{0}", devourSizeText), 0);
							sound.maxDistance = 2f + thing.Scale / Scale * 15;
							// Pitch rises for small prey: AttackSpeed 1 and prey half the eater's
							// size give 1 / 0.5 = 2, the upper clamp.
							sound.Pitch = Mathf.Clamp((0.5f + AttackSpeed * 0.5f) / (thing.Scale / Scale), 0.8f, 2f);
							sound.transform.parent = transform;

							string skinSound = "soft";
							// Skin types not listed keep the soft sound.
							switch (thing.Skin) {
								case SkinType.Leather:
									skinSound = "soft";
									break;
								case SkinType.Scale:
									skinSound = "crisp";
									break;
								case SkinType.Plate:
									skinSound = "very_crisp";
									break;
							}

							AudioSoundEffect sound2 = Monosingleton<Audiomanager>.Instance.PlaySoundEffectMixer(string.Format("eat_devour_secondary_{0}_0{1}", skinSound, UnityEngine.Random.Range(1, 4)), transform.position, 0.8f, false, string.Format("fish_eat_{0}", skinSound), 0);
							sound2.maxDistance = 2f + thing.Scale / Scale * 15;
							sound2.Pitch = Mathf.Clamp((0.5f + AttackSpeed * 0.5f) / (thing.Scale / Scale), 0.8f, 2f);
							sound2.transform.parent = transform;
							AudioSoundEffect sound3 = Monosingleton<Audiomanager>.Instance.PlaySoundEffect("eat" + UnityEngine.Random.Range(1, 3), transform.position, 0.1f, false, true);
							sound3.maxDistance = 2f + thing.Scale / Scale * 15;
							sound3.Pitch = Mathf.Clamp((0.5f + AttackSpeed * 0.5f) / (thing.Scale / Scale), 0.8f, 2f);
							sound3.transform.parent = transform;
						}

						// Started on the map object so the animation keeps running if this
						// creature is disabled.
						Map.Instance.StartCoroutine(EatAnimation(thing, this));
					}
					else {
						if (eatable != null) {
							// Colliders of non-creature eatables are destroyed so the remains
							// cannot be hit again while they animate.
							Collider c = eatable.GetRigidbody.GetComponent<Collider>();
							if (c) Destroy(c);

							foreach (Collider co in eatable.GetRigidbody.GetComponentsInChildren<Collider>())
								Destroy(co);

							Map.Instance.StartCoroutine(EatAnimation(eatable, this));
						}
					}

					float renderBonusCash = 0f;

					// Meat adds a flat 0.1 to the currency reward.
					if(eatable is Things.Foods.Meat)
						renderBonusCash += 0.1f;

					// Currency is earned outside Survival only: musubValue 0.08 pays 5.6.
					if (IsMyPlayer && Gameplay.GM != Gameplay.Mode.Survival)
						PlayerCurrency.Amount += musubValue * 70f + renderBonusCash;

                    // In Survival the player's own baby keeps full experience, other creatures a
                    // third, and the player gains nothing while the GatherNutrients quest step is
                    // active.
                    if (Gameplay.GM == Gameplay.Mode.Survival) {
                        if (this is GameLogic.Things.SpecialFishes.Baby) {
                            if (((GameLogic.Things.SpecialFishes.Baby)this).IsPlayersBaby) {
                                Experience += exp;
                            }
                            else {
                                Experience += exp * 0.33333333333f;
                            }
                        }
                        else if (IsMyPlayer && MyQuest.Instance._currentState == MyQuest.SurvivalQuestState.GatherNutrients) {
                            //My quest!
                        }
                        else {
                            Experience += exp * 0.33333333333f;
                        }
                    }
                    else {
                        Experience += exp;
                    }
				}
			}
		}

		/// <summary>
		/// Decides whether prey fits in the mouth in one piece; eggs, food that can be sucked in
		/// and small enough things pass.
		/// </summary>
		public bool CanBeSwallowedWhole(ActiveThing thing) {
			if (thing == null)
				return false;

			//Eggs always swallowed
			if (thing is EggSphere && !(this is GameLogic.Things.Crabs.Crab) && (thing as EggSphere).ToHatchAdultType != GetType())
				return true;

			//Food always eaten
			if (thing is Food && (thing as Food).CanBeSuckedIn)
				return true;

			// The offline player gets a larger limit: at Scale 2 and EatModifier 1 it is 0.6,
			// against 0.45 for others.
			if (!CustomNetworkManager.IsClient && !CustomNetworkManager.IsServer && IsMyPlayer)
				return thing.Scale < Scale * EAT_SCALE * (EatModifier * 1.2f);

			return thing.Scale < Scale * EAT_SCALE * (EatModifier * 0.9f);
		}

		public float EatModifier = 1f;

		/// <summary>
		/// Deals a bite scaled by size and by the skin-versus-mouth defence, then latches onto the
		/// target with a bite joint unless the bite was shrugged off.
		/// </summary>
		public void AttemptToBite(ActiveThing thing, Vector3 velocity) {
			// Dead creatures cannot bite, except zombies.
			if (Dead && !(this is Zombie))
				return;

			if (thing is PassiveFloater)
				return;


			if (thing != null) {
				if (Gameplay.GM == Gameplay.Mode.Halloween) {
					Zombie z = thing as Zombie;
					if (z && z.CikCikDomcek)
						return;
				}

				bool demy = false;
				float normalDamage = DamageMultiplier * CalculateDamage(_scale);
				float damage = normalDamage;
				damage *= CalculateDefence(thing.Skin, Mouth, this, thing, (thing.Position - _eater.transform.position).normalized);

				// A bite that defence cuts below 10% of its raw value becomes −0.1 and no joint is
				// made.
				if (damage < 0.1f * normalDamage) {
					damage = -0.1f;
					demy = true;
				}

				// Eggs of this creature's own type, or of a baby's adult type, also get −0.1, but
				// the latch still happens.
				if (thing is EggSphere) {
					EggSphere egg = thing as EggSphere;
					if (this is GameLogic.Things.SpecialFishes.Baby && (this as GameLogic.Things.SpecialFishes.Baby).AdultFish.GetType() == egg.ToHatchAdultType) {
						damage = -0.1f;
					}

					if (egg.ToHatchAdultType == GetType()) {
						damage = -0.1f;
					}
				}


				DealDamage(thing, damage);

				// The body turns halfway toward the target before the joint is created so it holds
				// from the front.
				if (_joint == null && !demy) {
					RigidControll = true;
					rigidbody.MoveRotation(Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(thing.transform.position - transform.position, transform.up), 0.5f));

					BittenInto = thing;
					ActionUtils.CreateBiteJoint(this, thing, _eater, Bitten, out _joint, MediumDetail, -1f, true);

					//Wiggle
					if (DoWiggle && this is Things.Fish && !(thing is EggSphere)) {
						(this as Things.Fish).Wiggle(0.3f / Scale);
					}
				}
			}
		}

		/// <summary>
		/// Hits like a bite but never latches; instead the target is shoved away by a velocity
		/// change.
		/// </summary>
		public void AttemptToPunch(ActiveThing thing, Vector3 velocity) {
			if (!Dead || this is Zombie) {
				if (thing != null) {
					float normalDamage = DamageMultiplier * CalculateDamage(Scale);
					float damage = normalDamage;

					damage *= CalculateDefence(thing.Skin, Mouth, this, thing, (thing.Position - _eater.transform.position).normalized);

					DealDamage(thing, damage);

					float force = 1;

					if (thing is Things.Food)
						force *= 0.1f;

					// Push strength is (0.5 + own/target Scale) × (1 + PassiveValue), cut to 10%
					// for food: equal sizes and no passive give 1.5 times the summed direction and
					// own velocity.
					thing.rigidbody.AddForceAtPosition(((thing.transform.position - transform.position).normalized + rigidbody.velocity) * (0.5f + Scale / thing.Scale) * (1 + PassiveValue) * force, transform.position, ForceMode.VelocityChange);
				}
			}
		}

		/// <summary>
		/// Damage grows with size cubed: Scale 1 gives 0.044 and Scale 2 gives 0.011 + 8 × 0.033 =
		/// 0.275.
		/// </summary>
		public static float CalculateDamage(float scale) {
			return 0.011f + (scale * scale * scale) * 0.033f;
		}

		/// <summary>
		/// Returns a damage multiplier from the attack angle against armoured targets and from skin
		/// against mouth type.
		/// </summary>
		public static float CalculateDefence(SkinType skin, MouthType mouth, LivingEntity attacker, ActiveThing defender, Vector3 attackAngle) {
			float bonusMult = 1f;

			if (defender is Assets.Code.GameLogic.Things.SpecialFishes.Placoderm)
			{
				if (mouth == MouthType.Teeth) {
					// attackAngle points from the attacker's mouth to the defender. From behind
					// the angle is 0: ((10 + 0)/120)² ≈ 0.0069, whose inverse is clamped to 3.
					// Head-on at 180°: (190/120)² ≈ 2.5, giving about 0.4. At 110° the multiplier
					// is exactly 1.
					float mod1 = 10f + Vector3.Angle(attackAngle, defender.Forward);
					mod1 /= 120;
					mod1 *= mod1;
					bonusMult /= mod1;
					bonusMult = Mathf.Clamp(bonusMult, 0.15f, 3f);
				}
			}
			else
			if (defender is GameLogic.Things.Crabs.Crab) {
				if (mouth == MouthType.Teeth) {
					// Crabs use the same curve measured against their up axis, but the result is
					// only ever reduced, clamped to 0.4..1.
					float mod1 = 10f + Vector3.Angle(attackAngle, defender.transform.up);
					mod1 /= 120;
					mod1 *= mod1;
					bonusMult /= mod1;
					bonusMult = Mathf.Clamp(bonusMult, 0.4f, 1f);
				}
			}

			// Leather: teeth ×1.4, beak or empty ×0.7. Plate: beak ×1.4, teeth or empty ×0.7.
			// Other skins keep the angle factor alone.
			switch (skin) {
				case SkinType.Leather:
					if (mouth == MouthType.Beak || mouth == MouthType.Empty)
						return bonusMult * 0.7f;
					if (mouth == MouthType.Teeth)
						return bonusMult * 1.4f;
					break;
				case SkinType.Plate:
					if (mouth == MouthType.Beak)
						return bonusMult * 1.4f;
					if (mouth == MouthType.Teeth || mouth == MouthType.Empty)
						return bonusMult * 0.7f;
					break;
			}
			return bonusMult;
		}

		/// <summary>
		/// Used for eatables that are not ActiveThings: the object is pulled toward the mouth and
		/// shrunk over ten frames, then destroyed.
		/// </summary>
		public static IEnumerator EatAnimation(IEatable eatable, LivingEntity e) {
			if (eatable != null && e != null) {
				MonoBehaviour entab = eatable as MonoBehaviour;

				eatable.Enabled = false;
				Destroy(eatable.GetRigidbody);

				for (int i = 0; i < 10; i++) {
					try {
						entab.transform.position = Vector3.Lerp(entab.transform.position, e._eater.transform.position, Time.deltaTime * 10);
						entab.transform.localScale = Vector3.Lerp(entab.transform.localScale, Vector3.zero, Time.deltaTime * 10);
					}
					catch (Exception) {
						break;
					}
					yield return new WaitForEndOfFrame();
				}

				if (entab != null) {
					GameObject go = entab.gameObject;
					Destroy(go);
				}
				else {
					Debug.LogError("Object is null: " + eatable);
				}
			}
			else {
				MonoBehaviour entab = eatable as MonoBehaviour;
				if (entab != null) {
					GameObject go = entab.gameObject;
					Destroy(go);
				}
			}
		}

		/// <summary>
		/// Runs in three stages: the prey is cut loose (collider off, joints to and from it
		/// destroyed, rigidbody removed); it is pulled into the mouth over five frames; then it
		/// stays parented to the mouth and shrinks while the eater's EatDelay lasts, and finally it
		/// is removed.
		/// </summary>
		public static IEnumerator EatAnimation(ActiveThing thing, LivingEntity e) {
			// Passive floaters are shrunk by AttemptToEat instead, so they get no animation.
			if (thing is PassiveFloater)
				yield break;

			if (thing != null && e != null) {
				thing.GetComponent<Collider>().enabled = false;
				if (e.gameObject.activeInHierarchy && thing.gameObject.activeInHierarchy)
					Physics.IgnoreCollision(thing.GetComponent<Collider>(), e.GetComponent<Collider>());

				LivingEntity le = thing as LivingEntity;

				Quaternion idealDirection = thing.transform.rotation;

				if (thing is Things.Fish) {
					if(Vector3.Distance(thing.Forward, le.Forward) > 1)
						idealDirection = Quaternion.LookRotation(-e.Forward, thing.transform.up);
					else
						idealDirection = Quaternion.LookRotation(e.Forward, thing.transform.up);
				}

				if (le != null) {
					if (le._joint != null)
						Destroy(le._joint);

					// Any creature biting the prey has its joint destroyed too, so it is not
					// dragged into the eater's mouth.
					if (le.Bitten.Count > 0)
					{
						foreach (ActiveThing t in le.Bitten)
						{
							LivingEntity le2 = t as LivingEntity;

							if (le2 != null) 
								if (le2.BittenInto == thing)
									Destroy(le2._joint);
						}
					}
				}

				SpringJoint spring = thing.GetComponent<SpringJoint>();
				if (spring != null)
					Destroy(spring);

				Destroy(thing.rigidbody);

				// Waiting for a physics step lets the destroyed rigidbody go away before the
				// transform is moved by hand.
				yield return new WaitForFixedUpdate();

				for (int i = 0; i < 5; i++) {
					if (thing == null || e == null)
						continue;

					e.TargetRotation = Quaternion.RotateTowards(e.TargetRotation, Quaternion.LookRotation(thing.Position - e.Position, e.transform.up), 5 * Time.deltaTime);

					thing.transform.position = Vector3.Lerp(thing.transform.position, e._eater.transform.position, Time.deltaTime * 20);
					thing.transform.position = Vector3.MoveTowards(thing.transform.position, e._eater.transform.position, Time.deltaTime * 2);

                    if (thing is Things.Fish) {
                        if (Vector3.Distance(thing.Forward, le.Forward) > 1)
                            idealDirection = Quaternion.LookRotation(-e.Forward, thing.transform.up);
                        else
                            idealDirection = Quaternion.LookRotation(e.Forward, thing.transform.up);
                    }

                    thing.transform.rotation = Quaternion.Lerp(thing.transform.rotation, idealDirection, Time.deltaTime * 5f);

					yield return new WaitForEndOfFrame();
				}

				// The cleanup is repeated after the pull, since new joints or bites could have
				// been made during those frames.
				if (thing != null && e != null) {
					if (e.gameObject.activeInHierarchy && thing.gameObject.activeInHierarchy)
						Physics.IgnoreCollision(thing.GetComponent<Collider>(), e.GetComponent<Collider>());

				    thing.transform.parent = e._eater.transform;
					thing.transform.localPosition = Vector3.zero;

				
					if (le != null) {
						if (le._joint != null)
							Destroy(le._joint);

						if (le.Bitten.Count > 0)
						{
							foreach (ActiveThing t in le.Bitten)
							{
								LivingEntity le2 = t as LivingEntity;

								if (le2 != null)
									if (le2.BittenInto == thing)
										Destroy(le2._joint);
							}
						}
					}

					if (spring != null)
						Destroy(spring);

					Destroy(thing.rigidbody);
				}


				// At most 500 steps of 0.3–0.4 s each; the loop ends as soon as the eater is gone
				// or its EatDelay reaches zero.
				for (int i = 0; i < 500; i++) {
					if (e == null || e.EatDelay <= 0)
						break;

					if (thing == null)
						continue;

					thing.transform.rotation = Quaternion.Lerp(thing.transform.rotation, idealDirection, Time.deltaTime * 5f);

					thing.transform.parent = e._eater.transform;

					thing.transform.position = Vector3.Lerp(thing.transform.position, e.transform.position, 0.01f);
					thing.transform.position = Vector3.MoveTowards(thing.transform.position, e.transform.position, 0.05f * e.Scale);

					thing.transform.localScale = Vector3.Lerp(thing.transform.localScale, Vector3.zero, 0.15f);

                    if (thing is Things.Fish) {
                        if (Vector3.Distance(thing.Forward, le.Forward) > 1)
                            idealDirection = Quaternion.LookRotation(-e.Forward, thing.transform.up);
                        else
                            idealDirection = Quaternion.LookRotation(e.Forward, thing.transform.up);
                    }

					thing.transform.rotation = Quaternion.Lerp(thing.transform.rotation, idealDirection, Time.deltaTime * 5f);

					if (e.HasOpenMouthAnimation) {
						// Shrinking the frozen clip's time each step closes the mouth gradually.
						e.Animation["OpenMouth"].time *= 0.35f;
					}

					yield return new WaitForSeconds(0.3f + UnityEngine.Random.Range(0, 0.1f));
				}

				if (thing != null) {
					// Clients do not remove the prey; that is left to the server or to offline
					// play.
					if (CustomNetworkManager.IsClient)
						yield break;
					thing.Remove();
				}
			}
		}

		public float DigestionDurationLeft { get; set; }
		public float HealingDurationLeft { get; set; }

		/// <summary>
		/// The stun is applied as a buff, so it ends with the buff's duration.
		/// </summary>
		public void Stun(float time) {
			BuffStack.Add(GameConfig.Asset.CollisionStunBuff, time);
		}

		/// <summary>
		/// Releases the bite after a delay; except for turtles, the heading is reset to the current
		/// rotation so the body does not snap back toward an old target.
		/// </summary>
		public IEnumerator DestroyBite(float time) {
			yield return new WaitForSeconds(time);

			if (_joint != null) {
				DestroyBite();

				if (!(this is GameLogic.Things.Turtle))
					TargetRotation = transform.rotation;
			}
		}

		/// <summary>
		/// The held ActiveThing is found on the jointed body or one of its parents, removed from
		/// both Bitten lists, and collisions between the two are enabled again.
		/// </summary>
		public void DestroyBite() {
			if (_joint != null && _joint.connectedBody != null) {
				BittenInto = null;

				ActiveThing bitten = _joint.connectedBody.GetComponent<ActiveThing>();
				if (bitten == null)
					bitten = _joint.connectedBody.GetComponentInParent<ActiveThing>();

				Bitten.Remove(bitten);
				bitten.Bitten.Remove(this);

				if (gameObject.activeInHierarchy && bitten.gameObject.activeInHierarchy)
					Physics.IgnoreCollision(GetComponent<Collider>(), bitten.GetComponent<Collider>(), false);
			}

			DestroyJoint();
		}

		/// <summary>
		/// A joint breaking under force raises this message; the break listeners run once and are
		/// then cleared.
		/// </summary>
		private void OnJointBreak(float breakForce) {
			if (_joint != null) {
				if (OnBreakForce != null)
					OnBreakForce();

				OnBreakForce = null;
				DestroyJoint();
			}

			if (GetComponent<PlayerController>() != null)
				Debug.Log("force : " + breakForce);
		}

		/// <summary>
		/// Spawn count for this creature. In a networked session only the server's per-name
		/// MinCount counts, 0 when the name is not listed. Offline: rarity 50, FishAmount 0.1 and
		/// multiplier 1 give 5.
		/// </summary>
		public float GetMaxCount() {
			float mult = 1f;

			// Predators get ×1.1 on Hard or harder; the Easy branch multiplies by 1 and so changes
			// nothing.
			if ((this is GameLogic.Things.SpecialFishes.Predator)) {
				if (Gameplay.Diff == Gameplay.Difficult.Easy) {
					mult *= 1f;
				}
				else if (Gameplay.Diff >= Gameplay.Difficult.Hard) {
					mult *= 1.1f;
				}
			}

			if (this is Things.SpecialFishes.Blue && Gameplay.Diff >= Gameplay.Difficult.Hard) {
				mult *= 0.75f;
			}

			if (CustomNetworkManager.IsClient || CustomNetworkManager.IsServer) {
				if (CustomNetworkManager.Instance.LoadedServerSettings.FishSpawnsEnabled.ContainsKey(name))
					return CustomNetworkManager.Instance.LoadedServerSettings.FishSpawnsEnabled[name].MinCount * Map.Instance.FishAmount * mult;
				else
					return 0;
			} 

			if (rarity == 1)
				return 1;

			return rarity*Map.Instance.FishAmount*mult;
		}

		public virtual bool Reteleport {
			get { return false; }
		}

		public AutoTarget AutoTarget { get; set; }

		/// <summary>
		/// Destroys the joint if present and informs listeners; BittenInto is cleared either way.
		/// </summary>
		public void DestroyJoint() {
			if (_joint) {
				Destroy(_joint);

				if(OnDestroyJoint != null)
					OnDestroyJoint();
			}
			BittenInto = null;
		}

		public Action OnDestroyJoint;

		/// <summary>
		/// Switches to hunting t: an old hunt is dropped, the state becomes Killing, prey fish that
		/// should be scared start fleeing, and the creature subscribes to the prey turning into
		/// food.
		/// </summary>
		public virtual void StartHunting(IEatable t) {
			if (_hunt != t && _hunt != null)
				StopHunting(_hunt);


			if (Gameplay.GM == Gameplay.Mode.Halloween) {
				Zombie z = t as Zombie;
				// In Halloween, a Zombie target with CikCikDomcek set is refused, after any
				// previous hunt has already been stopped.
				if (z && z.CikCikDomcek)
					return;
			}

			state = State.Killing;
			TargetToEat = t;

			//Nasty manipulation
			if (t is Things.Fish) {
				Things.Fish nastyHunter = t as Things.Fish;
				if (nastyHunter.IsContolledExternaly == false && nastyHunter.ShouldGetScared(this)) {
					nastyHunter.state = State.Escaping;
					nastyHunter.TargetToEscape = this;

					nastyHunter.Escape();
				}
			}

			// The subscription is made only for a new target, so repeated calls for the same prey
			// do not subscribe the handler twice.
			if (_hunt != t) {
				_hunt = t;
				t.onDestroyToFood += _eatMeatAfterDestroy;
			}
		}

		private IEatable _hunt;

		/// <summary>
		/// State and subscription are reset only when t is the current hunt, but TargetToEat is
		/// cleared on every call.
		/// </summary>
		public void StopHunting(IEatable t) {
			if (_hunt == t) {
				if (t != null)
					t.onDestroyToFood -= _eatMeatAfterDestroy;
				_hunt = null;

				state = State.Idle;
			}

			TargetToEat = null;
		}

		/// <summary>
		/// When the hunted prey breaks into pieces of food, the hunt moves to a random piece.
		/// </summary>
		private void _eatMeatAfterDestroy(List<Food> list) {
			if (list.Count > 0)
				StartHunting(list[UnityEngine.Random.Range(0, list.Count)]);
		}

		private static float step = 0.5f;                 //controls the distance between segments of the path: smaller equals tighter path
		private static float turn = 0.2f;                 //maximum turn amount for each segment
		private static int maxSkip = 5;                   //max amount of previous vertices checked when smoothing the path

		/// <summary>
		/// Builds a path toward end in steps of 0.5 units, turning by at most 0.2 per step and
		/// sliding along layer-8 obstacles. It makes at most 25 steps, then always appends end,
		/// reached or not.
		/// </summary>
		public void FindPath(Vector3 end) {
			// Rate-limited by ExpensiveOperationDelay; calls made while it is not negative do
			// nothing.
			if (ExpensiveOperationDelay < 0) ExpensiveOperationDelay += 0.5f;
			else return;

			bool end_condition = false;          //finish constructing the path when this goes true

			int last = 0;                       //index of the last vertex in the path
			int i = 0;                          //current number of segments in the path (not including start)
			int c = 0;                          //number of reflection iterations for the current segment

			//temporary variables, used to construct path
			Vector3 point = Position;
			Vector3 fwd = Forward;
			Vector3 goal = end;
			List<Vector3> vertices = new List<Vector3>();
			RaycastHit hit;

			vertices.Add(point);                                     //add the first vertex in path

			while (!end_condition && i < 25) {                                     //continue if last vertex is still not close enough to target

				fwd = Vector3.MoveTowards(fwd.normalized, (goal - point).normalized, turn);  //calculate the forward direction of next point towards target respecting maximum turn value

				while (Physics.Raycast(point, fwd, out hit, step*2, 1 << 8) && c < 10) {               //cast a ray for each new direction, correct forward direction by reflecting trajectory
					// The hit.point terms cancel, leaving fwd + Reflect(fwd, normal), which
					// removes the part of the direction going into the surface and keeps the part
					// along it.
					fwd = (hit.point + Vector3.Reflect(fwd, hit.normal) - (hit.point - fwd)).normalized;
					c++;
				}
				point += fwd * step;                                                  //move last vertex to its corrected trajectory

				// Example: a clear goal 5 units straight ahead is reached within about nine steps,
				// when the point comes within 0.5 of it.
				if (Vector3.Distance(point, goal) < step) {                            //if last vertex is already close enough to target, we are done
					point = goal;
					end_condition = true;
				}

				c = 0;
				bool cond=false;

				for(int v = 1; v < last && v < maxSkip; v++){                                         //smoothens the path
					if(!Physics.Raycast(vertices[last - v], point - vertices[last - v], Vector3.Distance(point, vertices[last - v]), 1 << 8)){        //creates a ray towards the last vertex from each of the previously added
						vertices[last] = point;                                                      //if we find vertex that has free path towards the last one, we move the last vertex there
						cond = true;
					}
					else{
						break;
					}

				}

				if(!cond) {
					last++;
					vertices.Add(point);                                                          //don't discard any vertcices if we couldn't find free one to smoothen path
				}

				i++;
			}

			vertices.Add(end);

			_currentPathNextID = 0;
			_currentPath = vertices;
		}

		/// <summary>
		/// Distant, low-detail creatures outside the server report a double step, because
		/// FixedUpdate processes them only every second physics step.
		/// </summary>
		public float FixedDeltaTime(){
			if (NetworkServer.active)
				return Time.fixedDeltaTime;
			else {
				return _mediumDetail ? Time.fixedDeltaTime : (Time.fixedDeltaTime * 2);
			}
		}

		public virtual float FixedRoatationSpeed () {
			// Turning speed falls with size: Scale 2 turns 180° per second.
			return (360 / Scale) * FixedDeltaTime();
		}

		public virtual float RoatationSpeed () {
			return (360 / Scale) * Time.deltaTime;
		}

		public float RelativeCoeficient() {
			if (NetworkServer.active)
				return 1f;

			return _mediumDetail ? 1f : 2f;
		}

		/// <summary>
		/// Returns true with the given percent chance per call, doubled for low-detail creatures
		/// outside the server: Chance(5) is 5% or 10%.
		/// </summary>
		public bool Chance(float percentage) {
			return UnityEngine.Random.Range(0f, 100f) < percentage * RelativeCoeficient();
		}

		/// <summary>
		/// Checks run in order: same species (unless Canibalistic), food with scary predators
		/// nearby, poison, own eggs, bigger or frightening creatures, babies of its own kind; a
		/// preferred food type then returns true before the Sardine exclusion and the visibility
		/// raycast.
		/// </summary>
		public virtual bool CanEatThisTing(ActiveThing thing) {
			if (thing == null || (thing.GetType() == GetType() && !Canibalistic))
				return false;

			if (thing is Food) {
				Food food = thing as Food;
				List<GameLogic.Things.SpecialFishes.Predator> predators = food.PredatorsAround;
				for (int i = 0; i < predators.Count; i++) {
					if (ShouldGetScared(predators[i]))
						return false;
				}
			}

			if (thing.IsPoisonous)
				return false;

			if (thing is EggSphere && (thing as EggSphere).ToHatchAdultType == GetType())
				return false;

			if (thing is LivingEntity) {
				if (thing.Scale > Scale)
					return false;

				if (ShouldGetScared(thing as LivingEntity))
					return false;
			}

			if (thing is GameLogic.Things.SpecialFishes.Baby) {
				GameLogic.Things.SpecialFishes.Baby baby = thing as GameLogic.Things.SpecialFishes.Baby;
				if (baby.AdultFish.GetType() == GetType())
					return false;
			}

			if (thing.GetType() == PrefFoodType)
				return true;

			if (thing is GameLogic.Things.Foods.Sardine)
				return false;

			if (!CheckVisibilityRaycast(thing))
				return false;

			return true;
		}

		/// <summary>
		/// Any hit on the vision-blocking mask between the two positions, triggers included, counts
		/// as hidden.
		/// </summary>
		protected bool CheckVisibilityRaycast(IEatable thing) {
			Vector3 differenceVector = thing.Position - Position;
			float distance = differenceVector.magnitude;

			Debug.DrawLine(Position, thing.Position, Color.green, 3f);

			RaycastHit hit;
			if (Physics.Raycast(new Ray(Position, differenceVector.normalized), out hit, distance, GameConfig.Asset.BlockVisionLayerMask, QueryTriggerInteraction.Collide))
				return false;

			return true;
		}

		/// <summary>
		/// Eats food and small enough creatures whole; larger creatures are twisted into line with
		/// this one and held with a bite joint.
		/// </summary>
		public void AttemptToDevour(IEatable ie) {
			if (_joint != null)
				return;

			if (ie == null)
				return;

			if (ie is SimpleFood || ie is Food) {
				AttemptToEat(ie);
			}
			else if (ie is LivingEntity) {
				LivingEntity other = ie as LivingEntity;

				if (CanBeSwallowedWhole(other)) {
					AttemptToEat(other);
					return;
				}

				TimeDoneDamage = Time.time;

				float sizeDifference = Scale - other.Scale;
				// |dot| below 0.95 means the bodies are more than about 18° from parallel or
				// anti-parallel; already aligned pairs get no joint here.
				float alignment = Mathf.Abs(Vector3.Dot(Forward, other.Forward));
				Quaternion myRotation = rigidbody.rotation;
				Quaternion otherRotation = other.rigidbody.rotation;

				if (alignment < 0.95) {
					// RotateTowards by 180° or more lines the bodies up fully; a larger prey
					// reduces the step below 180°.
					other.rigidbody.rotation = Quaternion.RotateTowards(otherRotation, myRotation, 180f + 10f * sizeDifference);
					rigidbody.rotation = Quaternion.RotateTowards(myRotation, otherRotation, 180f + 10f * sizeDifference);
					ActionUtils.CreateBiteJoint(this, other, _eater, Bitten, out _joint, MediumDetail, 3f, false);
				}
			}
		}

		/// <summary>
		/// Physics step: throttled for distant creatures, keeps rigid control in step with bites,
		/// then moves and dodges obstacles when this side has authority.
		/// </summary>
		protected override void FixedUpdate() {

			if(rigidbody == null)
				return;

			{ 	//DISTANCE RECALCULATION
				// For low-detail creatures outside the server the timer is reset to two physics
				// steps, so only every second step gets past this point.
				_lastTimeUpdated -= Time.fixedDeltaTime;
				if (CustomNetworkManager.IsServer == false) {
					if (_lastTimeUpdated > 0 && _mediumDetail == false)
                        return;
				}
				_lastTimeUpdated = Time.fixedDeltaTime * (RelativeCoeficient());
				_mateDelay -= Time.fixedDeltaTime;
			}

			// Rigid control stays on exactly while something is bitten; destroyed entries are
			// pruned from the list.
			if (Bitten.Count > 0) {
				if(RigidControll == false)
					RigidControll = true;

				Bitten.RemoveAll(thing => thing == null);
			} else 
			{
				if(RigidControll)
					RigidControll = false;
			}

			base.FixedUpdate();

			//Authority required in multiplayer
			if(CustomNetworkManager.IsClient || CustomNetworkManager.IsServer)
				if (hasAuthority == false)
					return;

			if (OnFixedUpdate != null)
				OnFixedUpdate(FixedDeltaTime());

			// Wounded creatures skip Movement whenever NerfTime is true.
			if (_isWounded) {
				if (!NerfTime()) {
					Movement();
				}
			}
			else {
				Movement();
			}

			// Dead or stunned creatures do not dodge, except zombies.
			if (Dead || Stunned) {
				if (!(this is Zombie)) {
					return;
				}
			}

			if (!IsContolledExternaly) {
				DodgeObtacle();
			}
		}

		/// <summary>
		/// cos(7t) has a period of about 0.9 s; at full health it exceeds 0.5 a third of the time,
		/// and at zero health it exceeds 0 half the time, so movement stutters more when badly
		/// hurt.
		/// </summary>
		public bool NerfTime() {
			return (Mathf.Cos(Time.time * 7) > 0.5f * (Health / MaxHealth));
		}

		private bool _openMouth;

		/// <summary>
		/// Behaviour tree state logic
		/// </summary>
		/// <returns></returns>
		private bool BehaviourTree() {
			switch (state) {
				case State.Mating:
					if (_currentMate == null || _currentMate.Dead) {
						// The mate search starts at a random index and only scans forward to the
						// end, so it can miss candidates and find no one.
						for (int a = UnityEngine.Random.Range(0, View.thingsIn.Count); a < View.thingsIn.Count; a++) {
							LivingEntity entity = View.thingsIn[a] as LivingEntity;

							if (entity != null && entity._mateDelay < 0) {
								_currentMate = entity as LivingEntity;
								break;
							}
						}
					}

					// The mate counts as lost beyond 10 units; the creature then forgets it with
					// 30% and turns idle with 10% chance per call.
					if (_currentMate == null || Vector3.Distance(Position, _currentMate.Position) > 10) {
						if (Chance(30))
							_currentMate = null;

						if (Chance(10))
							state = State.Idle;
					}
					else {
						AttemptToMate(_currentMate);

						if (Energy > 0.5f && Chance(5))
							IsSprinting = true;

						if (Chance(10))
							_currentMate = null;
					}
					break;

				case State.Idle:
					// In Halloween, idle creatures only restore the normal zombie eye material and
					// skip DoIdle.
					if (Gameplay.GM == Gameplay.Mode.Halloween) {
						if (_halloweenEyes) {
							_halloweenEyes = false;
							foreach (Eye e in _eyes) {
								e.DefaultMaterial = Assets.Code.GameLogic.MaterialManager.Instance.ZombieEyeMaterial;
							}
						}
					}
					else {
						DoIdle();
					}
					break;

				// The escape ends when the pursuer is gone or farther than GroupRange.
				case State.Escaping:
					if (TargetToEscape == null || Vector3.Distance(TargetToEscape.Position, Position) > GroupRange) {
						state = State.Idle;
					}
					else
						Escape();
					break;

				case State.SeekingFood:
					// Seeking food needs more than half energy; otherwise the creature turns idle.
					if (Energy > 0.5f) {
						SeekFood();
					}
					else {
						state = State.Idle;
					}
					break;

				case State.Killing:
					if (Gameplay.GM == Gameplay.Mode.Crab_madness) {
						if (TargetToEat is GameLogic.Things.Crabs.EvilKingCrab && this is Things.Fish) {
							// Calm all evil crabs
							TargetToEat = null;
						}
					}
					else
					if (Gameplay.GM == Gameplay.Mode.Halloween) {
						if (TargetToEat is Zombie) {
							Zombie zombieTarget = TargetToEat as Zombie;
							if (zombieTarget.CikCikDomcek) {
								StopHunting(TargetToEat);
								return true;
							}
						}
						if (TargetToEat is LivingEntity && (TargetToEat as LivingEntity).IsMyPlayer) {
							if (_halloweenEyes == false) {
								_halloweenEyes = true;
								foreach (Eye e in _eyes) {
									e.DefaultMaterial = Assets.Code.GameLogic.MaterialManager.Instance.ZombieEyeMaterialRed;
								}
							}
						}
						else {
							if (_halloweenEyes) {
								_halloweenEyes = false;
								foreach (Eye e in _eyes) {
									e.DefaultMaterial = Assets.Code.GameLogic.MaterialManager.Instance.ZombieEyeMaterial;
								}
							}
						}
					}

					// Non-boss creatures drop a boss target.
					var livingEntity = TargetToEat as LivingEntity;
					if (livingEntity != null && IsBoss == false && livingEntity.IsBoss) {
						// Boss is not target - drop it
						StopHunting(TargetToEat);
					}

					if (TargetToEat != null) {
						// Equals(null) catches a destroyed Unity object still referenced through
						// the interface.
						if (TargetToEat == null || TargetToEat.Equals(null)) {
							TargetToEat = null;
							return true;
						}
						EatTarget();
					}
					else {
						Cast(DamageAction, false);
						//Nothing to eat
						RandomMovement();

						state = State.Idle;
					}
					break;
			}

			return false;
		}

		protected virtual void SeekFood() {
			// A 1% chance per call continues both attack actions.
			if (Chance(1.0f)) {
				Cast(DamageAction, false);
				Cast(ConsumeAction, false);
			}

			if (TargetToEat == null) {
				FindTargetToEat();
			}

			if (TargetToEat != null) {
				StartHunting(TargetToEat);
			}

			if (TargetToEat == null) {
				SeekFoodLongDistance();
			}
		}

		/// <summary>
		/// At most once per second and only at medium detail: samples 3 + 5 × Scale random entries
		/// of the branch's visible list (8 at Scale 1, repeats possible) and hunts the closest one
		/// that CanEatThisTing accepts.
		/// </summary>
		protected virtual void SeekFoodLongDistance() {
			if (_mediumDetail && TargetToEat == null && Branch != null && Time.time - timeLastFarsearched > 1f) {
				timeLastFarsearched = Time.time;

				// Compared with squared distances, so targets farther than about 316 units are
				// never chosen.
				float closestDistance = 99999;
				List<ActiveThing> list = Branch.ObjectsVisible;
				for (int b = 0; b < (3f + 5f * Scale); b++) {
					ActiveThing closestThing = list[UnityEngine.Random.Range(0, list.Count)];
					if (closestThing == this)
						continue;

					if (closestThing.Invisible) {
						continue;
					}

					if (CanEatThisTing(closestThing)) {
						float sqrMagn = Vector3.SqrMagnitude(closestThing.Position - Position);
						if (sqrMagn < closestDistance) {
							closestDistance = sqrMagn;
							TargetToEat = closestThing;
						}
					}
				}

				if (TargetToEat != null) {
					StartHunting(TargetToEat);
				}
			}
		}

		protected Vector3 Center() {
			// Home when StayAtHome is set, otherwise the group's centre.
			return StayAtHome ? Home : Group.Center;
		}

		public bool StayAtHome {
			get;
			set;
		}

		/// <summary>
		/// The food check: any mode but Survival, or a stomach below 0.75, sends a creature with
		/// more than half energy to SeekingFood.
		/// </summary>
		protected virtual void DoIdle() {
			_isSprinting = false;

			if (_stomach < 0.75f || Gameplay.GM != Gameplay.Mode.Survival) {
				if (_energy > 0.5f) {
					state = State.SeekingFood;
				}
			}

			RandomMovement();

			if (_energy < 0.1f)
				_isSwimming = false;

			// At full energy and Activity 1 the chance to start swimming is 3% per call; nearly
			// empty energy stops swimming.
			if (Chance((2f + _energy) * Activity)) {
				_isSwimming = true;
			}

			if (Chance(5)) {
				_isSwimming = false;
			}
		}

		private float _lastEscapeDistance = 0;

		/// <summary>
		/// Swims away from TargetToEscape, sprinting and turning sideways when it gets close;
		/// harder difficulties turn more often.
		/// </summary>
		protected virtual void Escape() {
			if (this == null) return;
			IsSwimming = true;
			if (!(this is GameLogic.Things.SpecialFishes.Predator))
				Cast(DamageAction, false);

			float curDist = Vector3.Distance(Position, TargetToEscape._eater.transform.position);

			// Sprinting starts only when the pursuer faces toward this creature (dot above 0.3),
			// energy is above half, and the gap shrank since the last call.
			if (Vector3.Dot(TargetToEscape.Forward, (Position - TargetToEscape.Position).normalized) > 0.3f
				&& Energy > 0.5
				&& curDist < _lastEscapeDistance) {
				IsSprinting = true;
			}
			_lastEscapeDistance = curDist;

			// Base chance factor 2: Easy adds 2, Normal 5 × Skill, Hard 25 × Skill; on Hard with
			// Skill 1 at distance 3 that is a 9% chance per call.
			float escapeLogicAngle = 2;
			switch (Gameplay.Diff) {
				case Gameplay.Difficult.Easy:
					escapeLogicAngle += 2f;
					break;

				case Gameplay.Difficult.Normal:
					escapeLogicAngle += 5f * Skill;
					break;

				case Gameplay.Difficult.Hard:
					escapeLogicAngle += 25f * Skill;
					break;
			}

			Vector3 eulerLook = TargetRotation.eulerAngles;

			// Near the surface the heading is pitched 5° downward so the creature does not leave
			// the water.
			if (Position.y + 3 * Scale > WaterLevel) {
				TargetRotation = Quaternion.Euler(5, eulerLook.y, 0);
			}
			// At high detail an obstacle ahead takes priority over fleeing.
			if (_highDetail) {
				Position = transform.position;
				Forward = transform.forward;

				if (Physics.Raycast(Position, Forward, 1.5f * Scale + 2 + Magnitude, 1 << 8)) {
					DodgeObtacle();
					return;
				}
			}

			if (Chance(escapeLogicAngle / curDist))
				if (curDist < 2.5 + 2.5f * TargetToEscape.Scale) {
					bool leftright = Vector3.Distance(Forward, TargetToEscape.transform.right) >
								Vector3.Distance(Forward, -TargetToEscape.transform.right);

					TargetRotation = Quaternion.Lerp(TargetRotation,
						Quaternion.LookRotation((leftright ? 1 : -1) * Vector3.Cross(TargetToEscape.transform.forward,
							TargetToEscape.transform.up)), 0.3f);
				}
				else {
					TargetRotation = Quaternion.Lerp(TargetRotation,
						Quaternion.LookRotation(
							Position - (TargetToEscape.Position + TargetToEscape.Forward * TargetToEscape.Scale) + TargetToEscape.Magnitude * 0.4f * TargetToEscape.Forward,
							Vector3.up), 0.5f);
				}

			// A small random pitch change is mixed in, more often with higher Skill.
			if (Chance(1f + 5f * Skill))
				TargetRotation = Quaternion.Lerp(TargetRotation,
					Quaternion.Euler(new Vector3(eulerLook.x + UnityEngine.Random.Range(-30f, 30f), eulerLook.y,
						eulerLook.z))
					, 0.1f);

			// Scared sounds grow more likely up close: 10 / distance percent, 5% at 2 units.
			if (Chance(10f / curDist) && ScaredSound.Count > 0) {
				var a = Monosingleton<Audiomanager>.Instance.PlaySoundEffect(ScaredSound[UnityEngine.Random.Range(0, ScaredSound.Count)].name, transform.position, Scale, false, false);
				a.maxDistance = 7f + Scale * 7f;
				a.Pitch = Mathf.Clamp(0.5f + Scale / 2, 0.7f, 1.2f);
				a.transform.parent = transform;
			}
		}

		/// <summary>
		/// Chance per call to dodge: 4% normally and 64% while escaping; while hunting the chance
		/// works out to −12%, so hunters never dodge here.
		/// </summary>
		protected virtual void DodgeObtacle() {
			float dodgeChance = 2;
			float bonusAngle = 30f;

			if (state == State.Escaping) {
				dodgeChance += 30;
				bonusAngle -= 10;
			}
			else
				if (state == State.Killing) {
				dodgeChance -= 8;
				bonusAngle -= 25;
			}

            if (Chance(dodgeChance * 2)){
                ForceDodgeObstacle();
            }
		}

		/// <summary>
		/// Looks one ray ahead and, if it hits, turns toward the first clear direction; above the
		/// water line the creature turns downward instead.
		/// </summary>
		protected void ForceDodgeObstacle() {
			Position = transform.position;
			
			RaycastHit hit;
			float rayDist = 1.5f * Scale + 2 + Magnitude;
			if (state == State.Killing && TargetToEat != null) {
				// While hunting, the ray stops just short of the target so the prey does not count
				// as an obstacle.
				rayDist = Vector3.Distance(Position, TargetToEat.Position) * 0.99f;
			}

			if (Position.y - Scale * 0.5f > WaterLevel) {
				TargetRotation = Quaternion.LookRotation(Vector3.down - Forward, Upward);
			}
			else if (Physics.Raycast(new Ray(Position, Forward), out hit, rayDist, state == State.Escaping ? GameConfig.Asset.BlockVisionLayerMaskEscape : GameConfig.Asset.BlockVisionLayerMask, QueryTriggerInteraction.Collide)) {
				Vector3 newTarget = ObstacleRays(rayDist); //where to rotate
				TargetRotation = Quaternion.LookRotation(newTarget, Upward);
			}
		}		  

		/// <summary>
		/// Tries the BoidHelper directions in order, turned into world space, and returns the first
		/// clear one; Forward if all are blocked.
		/// </summary>
		public Vector3 ObstacleRays(float distance) {
			Vector3[] directions = BoidHelper.directions;
			Transform myTransform = transform;
			Vector3 origin = transform.position;
			LayerMask mask = GameConfig.Asset.BlockVisionLayerMask;

			for (int i = 0; i < directions.Length; i++) {
				Vector3 direction = myTransform.TransformDirection(directions[i]);
				Ray ray = new Ray(origin, direction);

				if (!Physics.Raycast(ray, distance, mask, QueryTriggerInteraction.Collide))
					return direction;

				Debug.DrawLine(ray.origin, ray.origin + ray.direction * distance, Color.red, 3f);
			}

			return Forward;
		}

		protected virtual void Movement() {
			// Slow decays toward zero at about twice its value per second.
			Slow = Mathf.Lerp(Mathf.Clamp01(Slow), 0, 2.0f*Time.fixedDeltaTime);

			if (_energy < 0.01f)
				IsSprinting = false;
		}

		/// <summary>
		/// Plays special crab and shark sounds, then applies the hit scaled by DamageStat: directly
		/// offline, or through a server Command when this side has authority.
		/// </summary>
		public virtual void DealDamage(ActiveThing thing, float damage, LivingEntity.DamageType type = DamageType.Normal) {
			if (thing == null)
				return;

			if (this is GameLogic.Things.SpecialFishes.Shark && thing is GameLogic.Things.Crabs.PirateCrab && (thing as GameLogic.Things.Crabs.PirateCrab).isDrunk && (lastTimepPlayedCrabShark + 5f) < Time.time) {
				Monosingleton<Audiomanager>.Instance.PlaySoundEffectMixer("Shark_attack_ondrunk_crab_0" + UnityEngine.Random.Range(1, 4), transform.position, 1, false, "shark_attack_on_drunk_crab", 0);
				lastTimepPlayedCrabShark = Time.time;
			}

			if (this is GameLogic.Things.Crabs.PirateCrab && (this as GameLogic.Things.Crabs.PirateCrab).isDrunk && !(this as GameLogic.Things.Crabs.PirateCrab).HasSword) {
				Monosingleton<Audiomanager>.Instance.PlaySoundEffectMixer("crab_drunk_attack_0" + UnityEngine.Random.Range(1, 4), transform.position, 1, false, "crab_drunk_attack", 0);
			}

			// BeforeDealDamage sees the damage before DamageStat scaling; OnDealDamage sees it
			// after.
			if (BeforeDealDamage != null)
				BeforeDealDamage(thing, damage, type);

			damage *= DamageStat;

			if (CustomNetworkManager.IsClient == false && CustomNetworkManager.IsServer == false)
				thing.TakeDamage(damage, this, type);
			else if(hasAuthority)
				CmdDealDamage(GetComponent<NetworkIdentity>(), thing.GetComponent<NetworkIdentity>(), damage, type);

			if (OnDealDamage != null)
				OnDealDamage(thing, damage, type);
		}

		/// <summary>
		/// The server applies only hits whose dealer is this object, then sends the resulting
		/// health to all clients.
		/// </summary>
		[Command(channel = 1)]
		private void CmdDealDamage(NetworkIdentity dealer, NetworkIdentity taker, float damage, DamageType type) {
			if (dealer != null && taker != null && dealer == GetComponent<NetworkIdentity>()) {
				ActiveThing thing = taker.GetComponent<ActiveThing>();
				thing.TakeDamage(damage, dealer.GetComponent<LivingEntity>(), type);

				RpcDealDamage(dealer, taker, damage, thing.Health, type);
			}
		}

		[ClientRpc(channel = 1)]
		private void RpcDealDamage(NetworkIdentity dealer, NetworkIdentity taker, float damage, float newHp, DamageType type) {
			// The host already applied the damage in the Command, so it skips the replay.
			if (CustomNetworkManager.IsServer) {
				return;
			}

			if (dealer != null && taker != null) {
				ActiveThing thing = taker.GetComponent<ActiveThing>();
				// Clients replay the hit for its side effects, then take the server's health value
				// as final.
				thing.TakeDamage(damage, dealer.GetComponent<LivingEntity>(), type);

			    thing.Health = newHp;
			}
		}

		/// <summary>
		/// Reacts to meeting another thing: hunts corpses while seeking food, claims nests, flees
		/// from predators, then informs OnConfront.
		/// </summary>
		public virtual void Confront(ActiveThing other) {
			if(other.Dead && state == State.SeekingFood) {
				if (other.GetType() != GetType() || Canibalistic) {
					StartHunting(other);
					return;
				}
			}

			if (other is Nest && FindNests) {
				// The first nest touched becomes Nest even if its owner type does not match;
				// joining Owners and setting Home need a matching or empty owner type.
				if (Nest == null) {
					Nest = other as Nest;

					if (Nest.OwnerType == GetType () || Nest.OwnerType == null) {
						Nest.Owners.Add (this);
						Home = Nest.transform.position;
					}
				}
				return;
			}

			if (other is GameLogic.Things.SpecialFishes.Predator) {
				// A predator scares this creature only while it has a different ActiveThing as
				// target; with no target, no escape starts.
				if (TargetToEat is ActiveThing && (ActiveThing)TargetToEat != other)
				if (ShouldGetScared(other as LivingEntity)) {
					state = State.Escaping;
					TargetToEscape = other as LivingEntity;

					OnGotScared();
				}
			}

			if (OnConfront != null)
				OnConfront(other);
		}

		public Action<ActiveThing> OnConfront;

		//Mating
		public LivingEntity _currentMate;
		/// <summary>
		/// Counts down in processed physics steps; mating spawns hearts only below zero, and
		/// BehaviourTree picks mates whose delay is below zero.
		/// </summary>
		private float _mateDelay = 0;

		public float GetMateDelay() {
			return _mateDelay;
		}

		public void SetMateDelay(float f) {
			_mateDelay = f;
		}

		public Action OnGainEgg;

		/// <summary>
		/// Heads for a point just ahead of the mate, spawns hearts at most every 0.5 s at medium
		/// detail, and with 5% chance makes the mate pair back.
		/// </summary>
		public virtual void AttemptToMate(LivingEntity other) {
			//Make love
			_currentMate = other;

			if (_currentMate == null || _currentMate.Dead)
				return;

			TargetRotation = Quaternion.LookRotation(other.Position + other.Forward - Position, Upward);

			if (Chance(20))
				IsSwimming = !IsSwimming;

			if (MediumDetail && _mateDelay < 0) {
				_mateDelay = 0.5f;
				GameObject hearts = Instantiate(Assets.Code.GameLogic.MaterialManager.Instance.LoveParticle, transform.position + transform.up * Scale, Quaternion.identity) as GameObject;
				hearts.transform.GetChild(0).localScale = Vector3.one * Scale * 0.33f;
			}

			if (Chance(5))
				state = State.Idle;

			if (Chance(5)) {
				other._currentMate = this;
				other.state = State.Mating;
			}
		}

		protected virtual void OnCollisionEnter(Collision collision) {
			// Impacts are scaled by size: at Scale 1 the divisor is 7, so relative speeds above
			// 17.5 stun.
			float hitForce = collision.relativeVelocity.magnitude / ((2.5f + _scale * _scale) * 2);
			if (hitForce > 2.5f) {
				BuffStack.Add(Assets.Code.GameLogic.GameConfig.Asset.CollisionStunBuff, -1f);
			}

			// About 80% of new contacts are checked for mating.
			if (UnityEngine.Random.Range(0, 100) > 20)
				OnMateCollision(collision);
		}

		/// <summary>
		/// An egg is gained only when both creatures are in Mating with each other as current mate.
		/// </summary>
		void OnMateCollision(Collision collision) {
			if (state == State.Mating && collision.collider.attachedRigidbody != null) {
			    var entity = collision.collider.attachedRigidbody.GetComponent<LivingEntity>();

			    if (entity != null && entity == _currentMate) {
				    if (entity.state == State.Mating) {
					    if (entity._currentMate == this) {
						    if (IsMyPlayer)
							    MyQuest.EggsInside++;

						    if (OnGainEgg != null)
							    OnGainEgg();
					    }
				    }
			    }
			}
		}

		private void OnCollisionStay(Collision collision) {
			// About 30% of contact steps are checked, so continued touching still leads to eggs.
			if (UnityEngine.Random.Range(0, 100) > 70)
				OnMateCollision(collision);
		}

		/// <summary>
		/// Turns away from the pursuer, plays a scared sound louder when close (Scale / distance),
		/// and on Hard starts escaping at once.
		/// </summary>
		public virtual void OnGotScared() {
			if (IsContolledExternaly == false && TargetToEscape != null) {
				TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.LookRotation(Position - (TargetToEscape.Position + TargetToEscape.Forward * 3f * TargetToEscape.Scale), Vector3.up), Time.deltaTime * 5f * Skill);

				if (ScaredSound.Count > 0) {
					Vector3 direction = TargetToEscape.Position - Position;
					float curDist = direction.magnitude;

					TargetRotation = Quaternion.LookRotation(direction, Vector3.up);

					var a = Monosingleton<Audiomanager>.Instance.PlaySoundEffect(ScaredSound[UnityEngine.Random.Range(0, ScaredSound.Count)].name, transform.position, Scale / curDist, false, false);
					a.maxDistance = 7f + Scale * 7f;
					a.Pitch = Mathf.Clamp(0.5f + Scale / 2, 0.7f, 1.2f);
					a.transform.parent = transform;
				}

				if (Gameplay.Diff >= Gameplay.Difficult.Hard) {
					Escape();
				}
			}
		}

		/// <summary>
		/// Same as DoRandomSound but quieter in range (10 × Scale) and without the anger boost.
		/// </summary>
		protected virtual void DoScaredSound() {
			if (IsMyPlayer)
				return;

			if (RandomSound.Count > 0) {
				Cast(ConsumeAction, true);
				string clipName = RandomSound[UnityEngine.Random.Range(0, RandomSound.Count)].name;
				AudioSoundEffect sound = Monosingleton<Audiomanager>.Instance.PlaySoundEffect(clipName, Position, UnityEngine.Random.Range(0.5f, 1f), false, false);
				sound.AudioSource.outputAudioMixerGroup = randomMixer;
				sound.Pitch = UnityEngine.Random.Range(0.75f, 1f);
				sound.maxDistance = 10f * Scale;
				sound.volume = UnityEngine.Random.Range(0.5f, 1f);
				sound.transform.parent = transform;
				sound.transform.localPosition = Vector3.zero;
				Cast(ConsumeAction, false);
			}
		}

		/// <summary>
		/// Scared when the other is bigger than Scale × compareValue. Example: a healthy Scale 1
		/// prey faces a non-sprinting Scale 0.6 Predator: 0.9 × 0.6 = 0.54, and 0.6 &gt; 0.54, so
		/// it flees. A wounded opponent adds 2 and makes fleeing unlikely.
		/// </summary>
		public virtual bool ShouldGetScared(LivingEntity other) {
			if (IsContolledExternaly) {
				return false;
			}
			if (other == null || other.GetType() == GetType() || other.Dead)
				return false;

			float compareValue = 0.9f;

			if (_isWounded)
				compareValue *= 0.6f;

			if (other._isWounded)
				compareValue += 2;

			if (this is GameLogic.Things.SpecialFishes.Predator)
				compareValue *= 1.1f;

			if (other.Action != null && other.Action.gameObject.activeSelf)
				compareValue *= 0.8f;

			if (other is GameLogic.Things.SpecialFishes.Predator)
				compareValue *= 0.6f;

			if (other.IsSprinting)
				compareValue *= 0.9f;

			if (Health < MaxHealth * 0.5f)
				compareValue *= 0.8f;

			if (other.Scale > Scale * compareValue) {
				return true;
			}

			return false;
		}
		/// <summary>
		/// Mirror of ShouldGetScared from the other side: true when the other creature is bigger
		/// than Scale × compareValue.
		/// </summary>
		protected virtual bool ShouldScare(LivingEntity other) {
			float compareValue = 1f;

			if (this is GameLogic.Things.SpecialFishes.Predator)
				compareValue = 0.7f;

			if (other.Action != null && other.Action.gameObject.activeSelf)
				compareValue *= 1.2f;

			if (other.IsSprinting)
				compareValue *= 1.1f;

			if (Health < MaxHealth * 0.5f)
				compareValue *= 1.2f;

			if (other.Scale > Scale * compareValue) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// Forgets the pursuer when the missed thing is the one being escaped from.
		/// </summary>
		public virtual void Miss(ActiveThing other) {
			if (TargetToEscape == other) {
				TargetToEscape = null;
			}
		}

		/// <summary>
		/// Creates the BuffStack, hides the mouth trigger, registers the instance in both static
		/// registries and sets up the swim audio; Hard raises Activity threefold and GroupRange by
		/// 30%.
		/// </summary>
		protected override void Awake() {
			base.Awake();

			BuffStack = new BuffStack(this);

			// Removing the clone suffix lets FishAmountList count prefab instances under one name.
			name = name.Replace("(Clone)", string.Empty);
			_eater = GetComponentInChildren<Eater>();
			if (_eater != null)
				_eater.gameObject.SetActive(false);

			if (!FishAmountList.ContainsKey(name))
				FishAmountList.Add(name, 0);

			FishAmountList[name]++;

			if (!Fishes.ContainsKey(GetType()))
				Fishes.Add(GetType(), new HashSet<LivingEntity>());

			Fishes[GetType()].Add(this);

			SetupSwimSound();

			// Keeps the swim sound range at 10 × Scale as the creature grows.
			OnScale += delegate (float f) {
				Swim.maxDistance = 10f * Scale;
			};

			if (Gameplay.Diff == Gameplay.Difficult.Hard) {
				Activity *= 3f;
				GroupRange *= 1.3f;
			}
		}

		/// <summary>
		/// Picks the movement loop by body: crab legs, else by mass (below 1.5 small, below 2.5
		/// medium, otherwise big).
		/// </summary>
		protected virtual void RefreshSwimSound() {
			if (GetRigidbody == null)
				return;

			string clip = string.Empty ;

			if (this is Assets.Code.GameLogic.Things.Crabs.Crab)
			{
				clip = "crab_walking_legs";
				Swim.outputAudioMixerGroup = Monosingleton<Audiomanager>.Instance.FindMixerGroup("crab_walking");
			}
			else if (GetRigidbody.mass < 1.5f)
			{
				clip = "swim_small";
				Swim.outputAudioMixerGroup = Monosingleton<Audiomanager>.Instance.FindMixerGroup("swim_small");
			}
			else if (GetRigidbody.mass < 2.5f)
			{
				clip = "swim_medium";
				Swim.outputAudioMixerGroup = Monosingleton<Audiomanager>.Instance.FindMixerGroup("swim_medium");
			}
			else
			{
				clip = "swim_big";
				Swim.outputAudioMixerGroup = Monosingleton<Audiomanager>.Instance.FindMixerGroup("swim_big");
			}

			Swim.maxDistance = 10f + 10f * Scale;

			// The clip is reloaded and restarted only when its name changes, since this runs every
			// high-detail frame.
			if (Swim.clip == null || clip != Swim.clip.name)
			{
				Swim.clip = Resources.Load("Audio/Fish_movement/" + clip, typeof(AudioClip)) as AudioClip;
				Swim.Play();
			}
		}

		/// <summary>
		/// The loop starts silent; SetupSwimVolume raises it once the creature is at high detail.
		/// </summary>
		protected virtual void SetupSwimSound() {
			Swim = gameObject.AddComponent<AudioSource>();
			Swim.clip = Resources.Load<AudioClip>("Fish_movement/swim_small");
			Swim.loop = true;
			Swim.spatialBlend = 1f;
			Swim.dopplerLevel = 500;
			Swim.minDistance = 3f;
			Swim.rolloffMode = AudioRolloffMode.Linear;
			Swim.maxDistance = 10f * Scale;
			Swim.volume = 0f;
			Swim.priority = 0;
			Swim.outputAudioMixerGroup = Monosingleton<Audiomanager>.Instance.FindMixerGroup("fish_swimming");
			Swim.Play();
		}

		protected override void OnDestroy() {
			base.OnDestroy();

			// A missing key is created at 1 so the decrement below leaves it at 0.
			if (!FishAmountList.ContainsKey(name))
				FishAmountList.Add(name, 1);

			FishAmountList[name]--;

			if (!Fishes.ContainsKey(GetType()))
				Fishes.Add(GetType(), new HashSet<LivingEntity>());

			Fishes[GetType()].Remove(this);

			// The nest drops this owner; an empty nest loses its owner type so another species can
			// claim it.
			if (Nest != null) {
				Nest.Owners.Remove(this);

				if (Nest.Owners.Count == 0) {
					Nest.OwnerType = null;
				}
			}
		}

		/// <summary>
		/// Chases and attacks TargetToEat, giving up on a full stomach (above 0.75), on loss of
		/// sight or distance, or at random, and then delegates steering and attacking.
		/// </summary>
		protected virtual void EatTarget() {
			if (TargetToEat == null)
				return;

			if (_stomach > 0.75f)
			{
				StopHunting(TargetToEat);

				return;
			}

			if (Chance(2 * Skill))
				IsSprinting = !IsSprinting;

			// While already latched on the target, 30% of calls do nothing more.
			if (BittenInto == TargetToEat) {
				if (Chance(30))
					return;
			}

			if (Chance(5))
				IsSprinting = false;

			Vector3 differenceVector = TargetToEat.Position - Position;
			float distance = differenceVector.magnitude;

			// When the player is the target, AI gives up with 5% chance per call on Easy or Normal
			// and 3% on Hard; in Halloween it also gives up on a flagged zombie or beyond 10 +
			// candy/45 units.
			if (PlayerController.Instance != null && PlayerController.Instance.CurrentLivingEntity == TargetToEat) {
				if (Gameplay.GM == Gameplay.Mode.Halloween) {
					Zombie zombi = TargetToEat as Zombie;
					if (zombi && zombi.CikCikDomcek) {
						StopHunting(TargetToEat);
						return;
					}

					if (distance > (10f + (PlayerCurrency.CandyAmount / 45f))) {
						StopHunting(TargetToEat);
						return;
					}
				}

				if ((int)Gameplay.Diff <= (int)Gameplay.Difficult.Normal) {
					if (Chance(5)) {
						StopHunting(TargetToEat);
						return;
					}
				}
				else if (Gameplay.Diff == Gameplay.Difficult.Hard) {
					if (Chance(3)) {
						StopHunting(TargetToEat);
						return;
					}
				}
			}
			else if (Gameplay.GM == Gameplay.Mode.Halloween) {
				StopHunting(TargetToEat);
				return;
			}

			// Beyond three times GroupRange there is a 0.5% chance per call to give up.
			if (distance > GroupRange * 3) {
				if (Chance(0.5f) == true) {
					StopHunting(TargetToEat);
					return;
				}
			}

			Food f = TargetToEat as Food;

			RaycastHit hit;

			// Line of sight is checked on only 5% of calls.
			if (Chance(5) && Physics.Raycast(new Ray(Position, differenceVector.normalized), out hit, distance, GameConfig.Asset.BlockVisionLayerMask)) {
				StopHunting(TargetToEat);
				return;
			}

			float attackangle = 35;
			float currentAngle = Vector3.Angle(Forward, differenceVector);


			if (Gameplay.GM == Gameplay.Mode.Halloween) {
				// The Halloween aim jitter shrinks as candy grows: 110 candy halves it.
				differenceVector += randomAttackVector / (1 + (PlayerCurrency.CandyAmount / 110f));

				if (Chance(5)) {
					randomAttackVector = Mathf.Clamp01(distance) * UnityEngine.Random.insideUnitSphere;
				}

				TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(differenceVector, Vector3.up), RoatationSpeed());
			}

			DecisionEatingBehaviour(currentAngle, attackangle, distance, differenceVector);

			FinalEatingBehaviour(f, distance, currentAngle, attackangle);
		}

		/// <summary>
		/// Turns toward the target at RoatationSpeed and, with 30% chance, starts swimming when
		/// within the attack angle and stops when outside it.
		/// </summary>
		protected virtual void DecisionEatingBehaviour(float currentAngle, float attackangle, float distance, Vector3 differenceVector) {
			GoVector = Vector3.forward;

			if (System.Math.Abs(distance) < 0.001f) {
				return;
			}

			TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(differenceVector, Vector3.up), RoatationSpeed());

			if (Chance(30)) {
				if (currentAngle > attackangle)
					IsSwimming = false;
				if (currentAngle < attackangle)
					IsSwimming = true;
			}
		}

		/// <summary>
		/// Near the target, starts a swallow or a damage action, or continues the current one. The
		/// percent chance per call of acting at all is 50 on Easy, 66 on Normal and 100 otherwise.
		/// </summary>
		protected virtual void FinalEatingBehaviour(Food food, float distance, float currentAngle, float attackangle) {
			bool hasAction = (Action != null && Action.gameObject.activeSelf);
			bool canBeEatenWholeBonusHealth = CanBeSwallowedWhole((TargetToEat as ActiveThing)) || (TargetToEat is SimpleFood) || TargetToEat is PassiveFloater
				|| (food != null && ((Gameplay.GM == Gameplay.Mode.Survival ? food.CanBeSuckedInSurvival : food.CanBeSuckedIn)));

			// A mother of the player bites instead of swallowing in about 10% of calls.
			if (IsMotherOfPlayer && UnityEngine.Random.Range(0, 100) > 90) {
				canBeEatenWholeBonusHealth = false;
			}

			float relativeSpeed = 100;

			if (Gameplay.Diff == Gameplay.Difficult.Easy) {
				relativeSpeed *= 0.5f;
			}
			else
				if (Gameplay.Diff == Gameplay.Difficult.Normal) {
				relativeSpeed *= 0.66f;
			}

			if (UnityEngine.Random.Range(0, 100) < relativeSpeed) {
				// Within 3 × Scale sprinting stops, within 1 × Scale swimming stops, and attacks
				// start within 2.3 × Scale when facing within 70° or with a 10% chance.
				if (distance < 3 * Scale) {
					IsSprinting = false;

					if (distance < 1 * Scale)
						IsSwimming = false;

					if (distance < 2.3f * Scale) {
						if (currentAngle < attackangle * 2 || Chance(10)) {
							// With AttackSpeed 1 and Skill 1 an attack starts with 60% chance when
							// no action is shown.
							if (!hasAction && Chance(60 * AttackSpeed * Skill)) {
								if (canBeEatenWholeBonusHealth) {
									Cast(DamageAction, false);
									Cast(ConsumeAction, true);
								}
								else {
									Cast(DamageAction, true);
									Cast(ConsumeAction, false);
								}
							}
							else
								if (_eater.thingsIn.Contains(TargetToEat) || Chance(40)) {
								Cast(DamageAction, false);
								Cast(ConsumeAction, false);
							}
						}
					}
				}

				// Once the target is inside the mouth trigger, the current action is continued.
				if (hasAction && _eater.thingsIn.Contains(TargetToEat)) {
					Cast(DamageAction, false);
					Cast(ConsumeAction, false);
				}
			}
		}

		protected virtual void FindTargetToEat() {
			if (TargetToEat == null)
				FindFoodDM();
		}

		/// <summary>
		/// Checks visible food in order and stops at the first item that passes the filters,
		/// hunting it only if CanEatThisTing agrees, so at most one candidate is tried per call.
		/// </summary>
		protected virtual void FindFoodDM() {
			for (int i = 0; i < View.thingsIn.Count; i++) {
				Food f = View.thingsIn[i] as Food;

				// Food whose BonusValue is below own Scale is skipped.
				if (f == null || f.BonusValue < Scale)
					continue;

				if (f.GetType() == PrefFoodType) {
					StartHunting(f);
					break;
				}

				if (f is GameLogic.Things.Foods.Sardine && !f.Dead)
					continue;

				// Low-value food is skipped unless the stomach is at 0.3 or less.
				if (f.GetExpValue() < Scale / 2 && _stomach > 0.3f)
					continue;

				if (f.Skin == SkinType.Plate && Mouth != MouthType.Beak)
					continue;

				Vector3 differenceVector = f.Position - Position;
				float distance = differenceVector.magnitude;

				RaycastHit hit;

				if (Physics.Raycast(new Ray(Position, differenceVector.normalized), out hit, distance, GameConfig.Asset.BlockVisionLayerMask))
					continue;

				if (CanEatThisTing(f)) {
					StartHunting(f);
				}

				break;
			}
		}

		public override void TakeDamage(float damage, LivingEntity Attacker, LivingEntity.DamageType type) {
			
			base.TakeDamage(damage, Attacker, type);

			// A single hit above a third of MaxHealth adds Wounded once; when the player dealt it,
			// a bite sound is built from the player's mouth and this skin.
			if (damage > MaxHealth * 0.33f && !BuffStack.Contains(typeof(Wounded))) {
				BuffStack.Add(Assets.Code.GameLogic.GameConfig.Asset.WoundedBuff, -1f);

				if (Attacker.IsMyPlayer) {
					string prefix = string.Empty;
					if (Attacker.Mouth == MouthType.Teeth) {
						if (this.Skin == SkinType.Leather)
							prefix = "leather";
						else if (this.Skin == SkinType.Scale)
							prefix = "scale";
						else if (this.Skin == SkinType.Plate)
							prefix = "plate_armor";

						prefix = string.Format("bite_teeth_vs_{0}_0{1}", prefix, UnityEngine.Random.Range(1, 7));
					}
					else if (Attacker.Mouth == MouthType.Beak) {
						if (this.Skin == SkinType.Plate)
							prefix = "plate_armor";

						prefix = string.Format("bite_beak_vs_{0}_0{1}", prefix, UnityEngine.Random.Range(1, 7));
					}
					else {
						prefix = "on_player_criticaly_wounded_0" + UnityEngine.Random.Range(1, 4);
					}
					// Names built with no clip behind them are skipped.
					if (Monosingleton<Audiomanager>.Instance.ContainsClip(prefix)) {
						var soundEffect = Monosingleton<Audiomanager>.Instance.PlaySoundEffectMixer(prefix, 1f, false, "fish_attack", 0.1f);
						soundEffect.transform.position = transform.position;
						soundEffect.transform.parent = transform;
					}
				}
			}

			// Self-inflicted damage causes no fear or retaliation.
			if (Attacker != this) {
				// The victim either flees from an attacker it fears or hunts it back.
				if (ShouldGetScared(Attacker)) {
					state = State.Escaping;
					TargetToEscape = Attacker;

					OnGotScared();

					if (ScaredSound.Count > 0) {
						var a = Monosingleton<Audiomanager>.Instance.PlaySoundEffect(ScaredSound[UnityEngine.Random.Range(0, ScaredSound.Count)].name, transform.position, Scale * 0.5f, false, false);
						a.maxDistance = 7f + Scale * 7f;
						a.Pitch = Mathf.Clamp(0.5f + Scale / 2, 0.7f, 1.2f) * 1.5f;
						a.transform.parent = transform;
					}
				}
				else {
					StartHunting(Attacker);
				}

				Anger = Mathf.Clamp(Anger - 1, -1, 1);
				Pain += 2;
				EyeSlide -= 0.3f;
				TimeTookDamage = Time.time;

				if (MediumDetail && type == DamageType.Normal)
				{
					// The particle material key is built once and reused for later hits.
					if (_scalesTextureString == null)
					{
						_scalesTextureString = GetType().Name + _detailRenderers[0].BaseMaterial.GetTexture("_MainTex");
					}
					GameObject scales = Monosingleton<GFX>.Instance.Spawn("ScalesExplosion", transform.position, Quaternion.identity);
					scales.transform.parent = transform;
					scales.transform.localScale = Vector3.one * 0.66f;
					scales.transform.localPosition = Vector3.zero;
					ParticleSystemRenderer psr = scales.GetComponentInChildren<ParticleSystemRenderer>();
					psr.sharedMaterial = MaterialManager.GetScalesMat(_scalesTextureString, _detailRenderers[0], psr.sharedMaterial);
					// The burst is unparented after 0.1 s so its particles stay where the hit
					// happened.
					RunOnUnity.RunDelayed(0.1f, () => {
						if (scales.gameObject != null) {
							scales.transform.parent = null;
						}
					});
				}
			}
		}

		/// <summary>
		/// Per call: 5 × Activity percent to start swimming, 5% to stop, 5% to sprint, 10% to stop
		/// sprinting, and 20% to turn by up to 20° in yaw.
		/// </summary>
		protected virtual void RandomMovement(float ACTION = 1f) {
			if (Chance(5 * Activity)) {
				IsSwimming = true;
			}

			if (Chance(5)) {
				IsSwimming = false;
			}

			if (Chance(5))
				_isSprinting = true;

			if (Chance(10))
				_isSprinting = false;

			if (Chance(20)) {
				Vector3 r = TargetRotation.eulerAngles;
				TargetRotation = Quaternion.Euler(new Vector3(r.x, r.y + UnityEngine.Random.Range(-20, 20), r.z));
			}
		}

		/// <summary>
		/// start true opens an action if none is shown, unless eating is delayed or the creature is
		/// stunned; start false continues the shown action only when it has the same type.
		/// </summary>
		public void Cast(ThingAction.Type t, bool start = true) {
			if (t == ThingAction.Type.Eat && Mouth == MouthType.Beak) {
				t = ThingAction.Type.Beak;
			}
			if (t == ThingAction.Type.Eat && Mouth == MouthType.Empty) {
				t = ThingAction.Type.FlatMouth;
			}

			if (start) {
				if (EatDelay > 0) {
					return;
				}

				if (Action == null || !Action.gameObject.activeSelf) {
					if (Stunned == false) {
						Action = GetAction(t);
						Action.transform.parent = this.transform;
						Action.transform.localRotation = Quaternion.identity;
						// Claw actions are shown at 0.85 scale; every other type at 0.5.
						if (t == ThingAction.Type.Claw) {
							Action.transform.localScale = Vector3.one * 0.85f;
						}
						else {
							Action.transform.localScale = Vector3.one * 0.5f;
						}
						Action.Thing = this;
						Action.transform.localPosition = Vector3.zero;
						Action.gameObject.SetActive(true);

						// For the player with ATTACK_INDICATOR off, the action is moved to the
						// mouth, played and has all its children enabled.
						if (IsMyPlayer && Assets.Code.GameLogic.UI.Settings.Graphics.Get(Assets.Code.GameLogic.UI.Settings.Graphics.Setting.ATTACK_INDICATOR) < 0.5f) {
							Action.transform.parent = _eater.transform;

							Action.transform.position = _eater.transform.position + transform.forward * Scale * 0.075f;

							Action.GetComponent<Animation>().Play();

							for (int i = 0; i < Action.transform.childCount; i++) {
								Action.transform.GetChild(i).gameObject.SetActive(true);
							}
						}

						if (OnCast != null)
							OnCast(t, start);
					}
				}
			}
			else {
				if (Action != null && Action.gameObject.activeSelf && Action._Type == t) {
					Action.Continue();

					if (OnCast != null)
						OnCast(t, start);
				}
			}
		}

		public Action<ThingAction.Type, bool> OnCast;

		/// <summary>
		/// Each type is spawned once and then reused; it is reactivated every time it is requested.
		/// </summary>
		private ThingAction GetAction(ThingAction.Type t) {
			if (!_actions.ContainsKey(t)) {
				_actions.Add(t, ThingActions.Spawn(t));
			}

			ThingAction action = _actions[t];

			action.gameObject.SetActive(true);

			return action;
		}

		protected override void RecalculatePositionUpdate() {
			if (rigidbody == null)
				return;

			// Magnitude drives the swim sound and obstacle ray length; the touch-bending speed
			// follows it smoothly.
			Magnitude = rigidbody.velocity.magnitude;

			if (Touch != null)
				Touch.maxSpeed = Mathf.Lerp(Touch.maxSpeed, Magnitude * 2f + 10, 0.1f);

			base.RecalculatePositionUpdate();
		}

		/// <summary>
		/// The Command relays the text to every client through RpcSayMessage.
		/// </summary>
		[Command]
		public void CmdSendChatMessage(string s) {
			CallRpcSayMessage (s);
		}

		public void CallCmdSendChatMessage(string s) {
			SendCommand("CmdSendChatMessage", s);
		}

		public void CallRpcSayMessage(string s) {
			SendRPC("RpcSayMessage", s);
		}

		[ClientRpc]
		public void RpcSayMessage(string s) {
			if (Assets.Code.GameLogic.UI.Dialogues.Chat.ChatInterfaces.Instance != null)
				Assets.Code.GameLogic.UI.Dialogues.Chat.ChatInterfaces.Instance.AddMessage(s);

			GameObject bubbleGO = Instantiate(Resources.Load("Chat/Bubble")) as GameObject;
			var bubble = bubbleGO.GetComponent<Bubble>();

			// The bubble shows the part of the message after the ":^c9999 " marker.
			string text = s.Split(new string[] { ":^c9999 " }, StringSplitOptions.None)[1];
			bubble.Text = text;
			bubble.velocity = transform.forward * 5;
			bubble.transform.localScale = Vector3.zero;

			Vector3 spawnPosition = transform.position;

			// The bubble appears at the mouth when there is one, otherwise at the body.
			if (_eater != null)
				spawnPosition = _eater.transform.position;

			bubble.transform.position = spawnPosition;
		}
	}
}
