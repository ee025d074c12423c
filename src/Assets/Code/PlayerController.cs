/*
 * Binds the local player to the LivingEntity or EggSphere on the same GameObject. It turns
 * keyboard, mouse and gamepad input into movement, actions, camera orbit and survival-mode mating
 * and egg laying, and shows on-screen feedback for damage, growth, experience and levels. Awake
 * registers the static Instance and finds the components, and Start hooks the entity's events and
 * places the camera. Each Update scores nearby threats into currentDanger, eases that into danger,
 * clamps the zoom and builds a camera position that sphere casts pull out of terrain and that is
 * kept on the entity's side of the water surface. FixedUpdate feeds movement and ability input and
 * makes predators randomly start hunting the player, with odds set by difficulty. OnDestroy resets
 * quest state, the respawn timer and music.
 */
using Assets.Code.GameLogic;
using Assets.Code.GameLogic.Things;
using Assets.Code.GameLogic.Things.SpecialFishes;
using Assets.Code.GameLogic.Things.Babies;
using Assets.Code.GameLogic.UI;
using Assets.Code.Generic;
using Assets.Code.Maps;
using Assets.Code.Scenarios;
using Assets.Code.Things;
using Assets.Code.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityStandardAssets.ImageEffects;
using XInputDotNetPure;
using Assets.Code.GameLogic.UI.Dialogues.Chat;
using Assets.Code.Libaries.Generic;
using DRAVOVIA.Adaptos;
using System.Linq;
using Assets.Code.GameLogic.UI.Settings;
using Assets.Code.GameLogic.Things.Crabs;
using Assets.Code.GameLogic.Things.Extensions;
using Assets.Code.UI.Settings;
using Assets.Code.GameLogic.Audio;
using Assets.Code.GameLogic.Things.Group;

namespace Assets.Code
{
	public partial class PlayerController : MonoBehaviour
	{
		public static int SessionDeaths;
		public static int SessionKills;
		public Camera Camera;
		/// <summary>
		/// Point the camera looks at. Update eases it toward its target with a Lerp factor of
		/// deltaTime*5, so the view trails the player instead of snapping.
		/// </summary>
		private Vector3 CameraLookAtPoint;
		public LivingEntity CurrentLivingEntity;
		public EggSphere CurrentEgg;
		/// <summary>
		/// Smoothed threat level, clamped to 0..1000 at the top of Update. ProcessMusic eases it
		/// toward currentDanger, and TakeDamage adds 200 at once when a living attacker hits.
		/// </summary>
		public float danger;
		/// <summary>
		/// Raw threat score of a single ProcessDanger pass. ProcessMusic zeroes it after blending
		/// it into danger, so it never carries over between frames.
		/// </summary>
		private float currentDanger;
		/// <summary>
		/// Camera offsets set in Start. The back offset is one unit behind and one unit up, and the
		/// front offset is 2.25 units forward. Both are rotated into place and multiplied by
		/// Scroll.
		/// </summary>
		private Vector3 defaultBackCamera;
		private Vector3 defaultFrontCamera;

		/// <summary>
		/// Static, so every instance shares it and it is built once. RaycastCameraPosition tries
		/// these directions, rotated toward the camera, when the direct camera ray hits something
		/// close.
		/// </summary>
		public static List<Vector3> ConeRaycastVectors = CameraRayCastHelper.GenerateConeVectors(5f, 45, 30f);

		private float timeLastPressedSprint;
		/// <summary>
		/// Handle to the running FallOffVibration. A new hit stops the old one before starting its
		/// own, and OnDestroy uses a non-null handle as the sign that rumble was ever started.
		/// </summary>
		private Coroutine VibrationCoroutine;

		/// <summary>
		/// A value of -1 means no prediction. ProcessDanger fills both fields only when a predator
		/// is killing the player, then resets them to -1 at the end of the same call.
		/// </summary>
		private float predictedTimeUntilGettingAttacked = -1;
		private float predictedDamagePercentage = -1;
		/// <summary>
		/// Zoom multiplier applied to the camera offsets. Update clamps it from the entity's scale
		/// every frame. Any value under 0.3 swaps the offset for -0.1, which places the camera a
		/// short way to the opposite side of the pivot.
		/// </summary>
		private float Scroll { get { return _scroll; } set { _scroll = value; } } float _scroll = 1;
		public static PlayerController Instance { get; set; }
		Vector3 targetRot = Vector3.zero;
		/// <summary>
		/// Up direction passed to LookAt. Free look and above-water views reset it to world up.
		/// Otherwise it drifts toward the entity's own up whenever the entity is barely rotating.
		/// </summary>
		private Vector3 upVector = Vector3.up;


		/// <summary>
		/// Margin below the water surface. The cone search rejects camera spots above WaterLevel
		/// minus this value, and FixWaterPosition uses it to decide when the camera has crossed the
		/// surface.
		/// </summary>
		private static float waterLevelOffset = 0.2f;

		/// <summary>
		/// Free orbit rotation used while the middle mouse button is held or an egg is controlled.
		/// Normal follow mode copies transform.rotation into it, so a new free look starts from
		/// straight behind.
		/// </summary>
		private Quaternion customLookAroundRotation = Quaternion.identity;

		/// <summary>
		/// Starts at 0, so the first Update plays the class's explore music. It is then set to
		/// 20000 seconds, so the music is not restarted again in practice.
		/// </summary>
		float ExploreDelay;

		/// <summary>
		/// Timestamps in unscaled time. Run is refreshed while a threat is predicted within 8
		/// seconds. Stopped and Peak act as 3-second cooldowns for starting and peaking.
		/// </summary>
		private float _timeUltraDangerStarted;
		private float _timeUltraDangerRun;
		private float _timeUltraDangerStopped;
		private float _timeUltraDangerPeak;

		/// <summary>
		/// Rate limit for the ultra-danger sound. It allows at most dangerConfig.countPerWindow
		/// plays in each dangerConfig.timeWindow seconds of game time.
		/// </summary>
		private float ultraDangerLastWindowTime = 0;
		private int ultraDangerCountPerWindow = 0;

		/// <summary>
		/// Result of the last mate scan. It persists between frames because the scan runs on only
		/// 4% of frames: Random.Range(0, 100) returns 0..99, and only 96..99 pass.
		/// </summary>
		bool hasMateAround;
		/// <summary>
		/// Set in OnDestroy to the entity that last damaged the player.
		/// </summary>
		LivingEntity _followTarget;

		private UltraDangerConfig dangerConfig;

		private Vector3 cameraVelocity;

		/// <summary>
		/// Time of the last LeftShift press. A second press within 0.2 seconds counts as a double
		/// tap.
		/// </summary>
		private float lshiftTimePressed;

		void Awake()
		{
			// Destroy on the old PlayerController removes only that component, not its GameObject,
			// so only the newest controller stays in charge.
			if (Instance != null)
				Destroy(Instance);
			Instance = this;
			if (Adaptos.Instance != null)
			{
				// dangerConfig is read only when Adaptos.Instance exists. PeakUltraDanger checks
				// the same instance before it reads the config.
				dangerConfig = Adaptos.Instance.ultraDangerConfig;
			}
			CurrentEgg = gameObject.GetComponent<EggSphere>();
			if (CurrentEgg != null)
			{
				// When playing as an egg, the hatch task is added 0.1 seconds later rather than
				// during Awake itself.
				RunOnUnity.RunDelayed(0.1f, () =>
				{
					MyTask.AddTask(AutoSerializedAsset<GameConfig>.Asset.HatchTask);
				});
			}
			CurrentLivingEntity = gameObject.GetComponent<LivingEntity>();
			// The as-cast yields null both when there is no LivingEntity and when the entity is
			// not a Baby.
			Baby baby = CurrentLivingEntity as Baby;
			if (CurrentLivingEntity != null)
			{
				CurrentLivingEntity.IsMyPlayer = true;
				// Continuous dynamic collision detection keeps the fast-moving player rigidbody
				// from passing through colliders between physics steps.
				CurrentLivingEntity.rigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
				if (Gameplay.GM == Gameplay.Mode.Survival)
				{
					TaskStack taskStack = CurrentLivingEntity.GetComponent<TaskStack>();
					// A baby uses the task list of its AdultFish instead of its own.
					if (baby != null) { taskStack = baby.AdultFish.GetComponent<TaskStack>(); }
					if (taskStack)
					{
						float delay = 0.2f;
						// Tasks whose type is already active are skipped. The others are
						// staggered: the first comes at 0.2 seconds and each later one 0.5 to 0.7
						// seconds after the previous, so three tasks arrive at about 0.2, 0.8 and
						// 1.4 seconds.
						foreach (MyTask.GameTask task in taskStack.Stack)
						{
						
							if (MyTask.HasTaskTypeOf(task)) { continue; }
							// Each closure captures its own task variable.
							MyTask.GameTask gameTask = task;
							RunOnUnity.RunDelayed(delay, () =>
							{
								// Re-checks at run time that this controller and the entity still
								// exist and the entity is alive, since either may be gone by then.
								if (this && CurrentLivingEntity && !CurrentLivingEntity.Dead)
								{
									MyTask.AddTask(gameTask);
								}
							});
							delay += UnityEngine.Random.Range(0.5f, 0.7f);
						}
					}
				}

				// The passive and active ability HUD widgets are shown only when the entity has
				// that ability.
				MyPassive.Instance.gameObject.SetActive(CurrentLivingEntity.Passive != null);
				MyActive.Instance.gameObject.SetActive(CurrentLivingEntity.Active != null);
			}
			
			// Each new player starts with dynamic difficulty 0. FixedUpdate then raises it by 0.3
			// per second, and LevelUp adds 10 per level change.
			Assets.Code.Libaries.Generic.JsonMonoSingleton<Gameplay, Gameplay.B, Gameplay.S, Gameplay.I, Gameplay.F>.Instance.DynamicDifficulty = 0f;
		}

		void OnDisable()
		{
			if (Map.Instance != null && Map.Instance.gameObject.activeSelf)
			{
				// The one-second delay runs on Map's coroutine runner. After it, a still-living
				// entity is reparented under the map root.
				Map.Instance.StartCoroutine(ChristmasGift.DelayAction(1f, () =>
				{
					if (CurrentLivingEntity != null && !CurrentLivingEntity.Dead)
					{
						CurrentLivingEntity.transform.parent = Map.Instance.Root.transform;
					}
				}));
			}
		}

		protected void Start()
		{
			Camera = Camera.main;
			Scroll = 0.5f;

			//	Player Perspective
			defaultBackCamera = Vector3.back + Vector3.up;
			defaultFrontCamera = Vector3.forward * 2.25f;
			// The look-at point starts one unit ahead of the player.
			CameraLookAtPoint = transform.position + transform.forward;
			Camera.GetComponent<DepthOfField>().focalTransform = transform;

			SpectateButton.IsSpectating = false;
			Assets.Code.UI.PlaytimeMenu.Instance.Turn(true);

			Map.Instance.GetComponentInChildren<MapQuadTree>().ForceRefresh();


			if (CurrentLivingEntity != null)
			{
				CurrentLivingEntity.Position = transform.position;
				Camera.transform.position = CurrentLivingEntity.Position + defaultBackCamera;
				CurrentLivingEntity.ProcessLOD(true);
				// Aperture is 9 divided by scale, clamped to 4..5, plus the map's extra aperture.
				// Scale 1 gives 9, clamped to 5. Scale 2 gives 4.5. Scale 3 gives 3, raised to 4.
				Camera.GetComponent<DepthOfField>().aperture = Mathf.Clamp(9f / CurrentLivingEntity.Scale, 4f, 5f) + Map.Instance.AdditionalAperture;
				// Death handler. It sends analytics only when offline, unhooks TakeDamage and
				// releases the player flag, switches to spectating the killer, changes music and
				// sound, plays the camera death animations and clears all tasks.
				CurrentLivingEntity.OnDeath += () =>
				{
					if (!CustomNetworkManager.isServer && !CustomNetworkManager.IsClient)
					{
						Dictionary<string, object> dict = new Dictionary<string, object>();
						dict.Add("Player Entity", CurrentLivingEntity.name);
						dict.Add("Player Lvl", CurrentLivingEntity.Level);
						dict.Add("Position", CurrentLivingEntity.Position);
						if (CurrentLivingEntity.LastDamage != null)
							dict.Add("Killer Entity", CurrentLivingEntity.LastDamage.name);
						dict.Add("Map", LoadingScreen.SceneName);
						dict.Add("Difficulty", Gameplay.Diff);
						dict.Add("Mode", Gameplay.GM);
						Analytics.CustomEvent("Player Died", dict);
					}

					CurrentLivingEntity.OnTakeDamage -= TakeDamage;
					CurrentLivingEntity.IsMyPlayer = false;
					// The controller is removed only when health is below zero. Otherwise it stays
					// attached, with the entity no longer marked as the player.
					if (CurrentLivingEntity.Health < 0)
						Destroy(this);
					SpectateButton.IsSpectating = true;

					//	Prevention - safetly, if there is a bug not showing the camera to whom killed us
					if (CurrentLivingEntity.LastDamage != null)
						SpectateController.Instance.SpectatingEntity = CurrentLivingEntity.LastDamage;

					//	Player Perspective
					Assets.Code.UI.PlaytimeMenu.Instance.Turn(true);

					if (MyQuest.Instance != null)
					{
						MyQuest.Instance.SetState(MyQuest.SurvivalQuestState.None);
					}

					if (Monosingleton<Audiomanager>.Instance && Gameplay.Instance.GameMode != Gameplay.Mode.Halloween)
					{
						Monosingleton<Audiomanager>.Instance.Music.Play("Menu", 4f, true);
					}

					// Unity's overloaded equality treats a destroyed component as null, so the
					// sound and camera steps are skipped once this component is gone.
					if (this == null) { return; }

					if (Monosingleton<Audiomanager>.Instance)
					{
						AudioSoundEffect audio = Monosingleton<Audiomanager>.Instance.PlaySoundEffectMixer("death_01", 1f, false, "player_fish_on_death", 0f);
						// Priority 0 is the highest AudioSource priority, so voice limits do not
						// cut the death sound.
						audio.AudioSource.priority = 0;
					}

					if (Adaptos.Instance != null)
					{
						Adaptos.Instance.lastTimeDanger = -1000;
						Adaptos.Instance.StopPlayingSong(true, 5f, 0);
					}

					Camera.GetComponent<Animation>().Blend("CameraDeathAnimation");
					Monosingleton<Assets.Code.UI.UICamera>.Instance.GetComponent<Animation>().Blend("UICameraDeathAnimation");
					MyTask.ClearAllTasks();
				};
				CurrentLivingEntity.OnGrow += Grow;
				CurrentLivingEntity.OnDealDamage += DealDamage;
				CurrentLivingEntity.OnHeal += HealDamage;
				CurrentLivingEntity.OnTakeDamage += TakeDamage;
				// Zombies get no experience popups.
				if (!(CurrentLivingEntity is Zombie)) CurrentLivingEntity.OnExperience += Experience;
				CurrentLivingEntity.OnLevel += LevelUp;
				CurrentLivingEntity.OnStun += Stun;

				//	Multiplayer
				CurrentLivingEntity.IsContolledExternaly = true;

				CurrentLivingEntity.Position = transform.position;
				CurrentLivingEntity.MaxSwimVolume = 0.7f;
				// The starting zoom is scale + 0.2. Update then keeps it between 0.7*scale+0.05
				// and 4*scale+0.2.
				Scroll = CurrentLivingEntity.Scale + 0.2f;

				if (CurrentLivingEntity is Fish)
					(CurrentLivingEntity as Fish).RecalculateRotationSpeed();
			}
		}

		/// <summary>
		/// Scores every visible living entity that has an _eater and is within 8 + 12*scale units
		/// (20 units at scale 1). The base score is 3/distance² clamped to 0.1..3. It gains +1 when
		/// the entity prefers the player's type, gains the scale difference, is multiplied by the
		/// defence factor and is clamped again. An entity that can eat or targets the player then
		/// adds 10× the score, plus another 10× each for facing the player, seeking food and
		/// killing, and 40× more when it is killing the player.
		/// </summary>
		void ProcessDanger()
		{
			if (CurrentLivingEntity == null || CurrentLivingEntity.rigidbody == null || CurrentLivingEntity.Branch == null)
				return;

			List<ActiveThing> things = CurrentLivingEntity.Branch.ObjectsVisible;

			LivingEntity dangerTarget = null;
			float dangerDistance = 9999;

			float distance = 9999;

			for (int i = 0; i < things.Count; i++)
			{
				ActiveThing thing = things[i];
				LivingEntity entity = thing as LivingEntity;

				if (entity && entity._eater != null && entity)
				{
					try
					{
						distance = Vector3.Distance(entity.Position, CurrentLivingEntity.Position);
						if (distance < 8f + (12f * CurrentLivingEntity.Scale) && !entity.Dead) //even when we lose sight of predator, we want to remember their intention to kill us
						{
							// Example: at distance 2 the base is 3/4 = 0.75. A predator of scale 2
							// against a player of scale 1 adds 1, giving 1.75. With defence 1, an
							// entity that is facing, killing and targeting the player adds
							// (10+10+10+40)*1.75 = 122.5.
							float danger = Mathf.Clamp(3 / Mathf.Pow(distance, 2), 0.1f, 3f);

							// The offset is not normalized, so the 0.5 facing threshold is easier
							// to pass the farther away the entity is.
							float product = Vector3.Dot(entity.Forward, CurrentLivingEntity.Position - entity.Position);

							bool lookAtPlayer = product > 0.5f;

							if (entity.PrefFoodType == CurrentLivingEntity.GetType())
							{
								danger += 1;
							}
							danger += entity.Scale - CurrentLivingEntity.Scale;

							if (entity && CurrentLivingEntity)
							{
								danger *= LivingEntity.CalculateDefence(CurrentLivingEntity.Skin, entity.Mouth, entity, CurrentLivingEntity, (CurrentLivingEntity.Position - entity._eater.transform.position).normalized);
							}
							danger = Mathf.Clamp(danger, 0.1f, 3f);
							if (entity.CanEatThisTing(CurrentLivingEntity) || (entity.TargetToEat is LivingEntity && (LivingEntity)entity.TargetToEat == CurrentLivingEntity))
							{
								currentDanger += 10f * danger;

								if (lookAtPlayer)
								{
									currentDanger += 10f * danger;
								}

								if (entity.state == LivingEntity.State.SeekingFood)
								{
									currentDanger += 10f * danger;
								}

								if (entity.state == LivingEntity.State.Killing)
								{
									currentDanger += 10f * danger;

									if (entity.TargetToEat is LivingEntity && (entity.TargetToEat as LivingEntity) == CurrentLivingEntity)
									{
										currentDanger += 40f * danger;
										// Among entities killing the player, the nearest one is
										// kept for the attack prediction.
										if (dangerTarget == null || distance < dangerDistance)
										{
											dangerTarget = entity;
											dangerDistance = distance;
										}
									}
								}
							}
						}
					}
					catch (System.Exception ex)
					{
						Debug.LogError(entity + " " + ex);
					}
				}
			}
			if (dangerTarget != null)
			{
				float product = Vector3.Dot(dangerTarget.Forward, CurrentLivingEntity.Position - dangerTarget.Position);
				float otherProduct = dangerTarget.Magnitude - CurrentLivingEntity.Magnitude;
				// The predicted time is |distance − facing − magnitude difference × facing| / 3.
				// Example: distance 9, facing product 3 and equal magnitudes give |9 − 3| / 3 = 2,
				// which starts ultra danger but does not peak it.
				predictedTimeUntilGettingAttacked = dangerDistance - (1f * product) - (otherProduct * product);
				predictedTimeUntilGettingAttacked = Mathf.Abs(predictedTimeUntilGettingAttacked) / 3;
				float damage = dangerTarget.DamageMultiplier * LivingEntity.CalculateDamage(dangerTarget.Scale);
				damage *= LivingEntity.CalculateDefence(CurrentLivingEntity.Skin, dangerTarget.Mouth, dangerTarget, CurrentLivingEntity, (CurrentLivingEntity.Position - dangerTarget._eater.transform.position).normalized);
				predictedDamagePercentage = (damage / CurrentLivingEntity.MaxHealth) * 100;
			}
			else
			{
				// With no attacker, ultra danger is marked stopped once 3 unscaled seconds have
				// passed since a threat was last predicted within range.
				if (Time.unscaledTime - _timeUltraDangerRun > 3)
				{
					StopUltraDanger();
				}
			}
			
			// A threat under 8 seconds refreshes the run time. It starts ultra danger only if
			// ultra danger did not stop in the last 3 seconds.
			if(predictedTimeUntilGettingAttacked > 0 && predictedTimeUntilGettingAttacked < 8)
			{
				_timeUltraDangerRun = Time.unscaledTime;
				if(Time.unscaledTime - _timeUltraDangerStopped > 3)
				{
					StartUltraDanger();
				}
			}
			// A threat under 2 seconds peaks at most once every 3 seconds.
			if(predictedTimeUntilGettingAttacked > 0 && predictedTimeUntilGettingAttacked < 2)
			{
				if(Time.unscaledTime - _timeUltraDangerPeak > 3)
				{
					PeakUltraDanger();
				}
			}
			// Both predictions are reset, so the next frame must find the attacker again.
			predictedTimeUntilGettingAttacked = -1;
			predictedDamagePercentage = -1;
		}

		private void StartUltraDanger()
		{
			_timeUltraDangerStarted = Time.unscaledTime;
		}

		private void PeakUltraDanger()
		{
			if(Adaptos.Instance == null)
			{
				return;
			}
			// Opens a new counting window once the previous one has expired in game time.
			if (ultraDangerLastWindowTime + dangerConfig.timeWindow < Time.time)
			{
				ultraDangerLastWindowTime = Time.time;
				ultraDangerCountPerWindow = 0;
			}
			// The sound plays only if the player took no damage in the last 10 seconds and the
			// window's count is not used up. Random.Range(1, 5) on integers picks a suffix from 1
			// to 4.
			if (Time.unscaledTime - 10 > CurrentLivingEntity.lastDamageTime && ultraDangerCountPerWindow < dangerConfig.countPerWindow)
			{
			    Monosingleton<Audiomanager>.Instance.PlaySoundEffectMixer("ultra_danger_spotted_0" + UnityEngine.Random.Range(1, 5), 1f, false, "ultra_danger_spotted", 0f);
				ultraDangerCountPerWindow++;
			}
			// Updated even when no sound played, so the 3-second peak cooldown applies either way.
			_timeUltraDangerPeak = Time.unscaledTime;
		}

		private void StopUltraDanger()
		{
			_timeUltraDangerStopped = Time.unscaledTime;
		}

		private void ProcessMusic()
		{
			// The factor is unscaledDeltaTime*0.35, about 0.006 per frame at 60 fps, so danger
			// takes several seconds to follow the raw score. It must run after ProcessDanger,
			// which fills currentDanger.
			danger = Mathf.Lerp(danger, currentDanger, Time.unscaledDeltaTime * 0.35f);
			currentDanger = 0;
		}

		protected void Update()
		{
			// The clamp runs before the early returns, so it still applies while the menu or chat
			// blocks input.
			danger = Mathf.Clamp(danger, 0, 1000);

			if (!Assets.Code.UI.PlaytimeMenu.STATE)
				return;

			if (Assets.Code.GameLogic.UI.Dialogues.Chat.ChatInterfaces.Active)
				return;

			if (CurrentLivingEntity != null)
			{
				if (Input.GetMouseButton(2))
				{
					// At scale 1 the zoom stays in 0.75..4.2. Holding the middle mouse button
					// raises the upper limit to 15. Without an entity, as with an egg, zoom stays
					// in 0.3..0.5.
					Scroll = Mathf.Clamp(Scroll, CurrentLivingEntity.Scale * 0.7f + 0.05f, 15f);
				}
				else
				{
					Scroll = Mathf.Clamp(Scroll, CurrentLivingEntity.Scale * 0.7f + 0.05f, CurrentLivingEntity.Scale * 4 + 0.2f);
				}
			}
			else
			{
				Scroll = Mathf.Clamp(Scroll, 0.3f, 0.5f);
			}
				

			if (CurrentLivingEntity != null)
			{
				ProcessDanger();
				ProcessMusic();

				// Offline cheat, L held and U pressed: adds 0.1 stomach in survival, otherwise
				// adds one full level of experience and flags cheat use.
				if (!CustomNetworkManager.IsServer && !CustomNetworkManager.IsClient && PlayerCurrency.CheatsAllowed)
					if (Gameplay.Instance.GameMode != Gameplay.Mode.Halloween && Input.GetKey(KeyCode.L) && Input.GetKeyDown(KeyCode.U))
					{
						if (Gameplay.GM == Gameplay.Mode.Survival)
						{
							CurrentLivingEntity.Stomach += 0.1f;
						}
						else
						{
							PlayerCurrency.UsedCheat = true;
							CurrentLivingEntity.Experience += CurrentLivingEntity.GetRequiredExp();
						}
					}
			}

			ExploreDelay -= Time.unscaledDeltaTime;

			if (ExploreDelay < 0)
			{
				ExploreDelay = 20000;
				if (Gameplay.Instance.GameMode != Gameplay.Mode.Halloween && CurrentLivingEntity != null)
				{
					Monosingleton<Audiomanager>.Instance.Music.Play(CurrentLivingEntity.GetClass() + " - Explore", 4f, true);
				}
			}

			if (CurrentLivingEntity is PirateCrab)
			{
				// Fisheye turns on above PassiveValue 0.6. The target strength is (PassiveValue −
				// 0.6)*2.5, which Lerp limits to 0..1, so 0.8 gives 0.5 and 1.0 gives 1. The
				// current strength eases toward it by fixedDeltaTime each frame.
				Instance.Camera.GetComponent<Fisheye>().enabled = CurrentLivingEntity.PassiveValue > 0.6;
				Instance.Camera.GetComponent<Fisheye>().strengthX = Mathf.Lerp(
					Instance.Camera.GetComponent<Fisheye>().strengthX,
					Mathf.Lerp(0, 1, (CurrentLivingEntity.PassiveValue - 0.6f) * 2.5f),
					Time.fixedDeltaTime
				);
				Instance.Camera.GetComponent<Fisheye>().strengthY = Mathf.Lerp(
					Instance.Camera.GetComponent<Fisheye>().strengthY,
					Mathf.Lerp(0, 1, (CurrentLivingEntity.PassiveValue - 0.6f) * 2.5f),
					Time.fixedDeltaTime
				);
			}
			else
			{
				Camera.main.GetComponent<Fisheye>().enabled = false;
			}

			if (CurrentLivingEntity is Fish fish)
			{
				// The double tap is checked before the press time is updated. Reversing the two
				// would make the difference always 0.
				if (Time.time - lshiftTimePressed < 0.2f && Input.GetKeyDown(KeyCode.LeftShift))
				{
					fish.SlapTail();
				}
				if (Input.GetKeyDown(KeyCode.LeftShift))
				{
					lshiftTimePressed = Time.time;
				}

				if (PlayerCurrency.CheatsAllowed)
				{
					if (Input.GetKeyDown(KeyCode.F4))
					{
						// Cheat that hands the fish back to its own control, or returns it to the
						// player.
						fish.IsContolledExternaly = !fish.IsContolledExternaly;
						fish.IsMyPlayer = !fish.IsMyPlayer;
					}
					if (Input.GetKeyDown(KeyCode.F5))
					{
						fish.Stomach = 1;
					}
				}
			}

			if (CurrentEgg != null && Input.GetKey(KeyCode.Space))
			{
				// Holding Space advances hatching once per frame.
				CurrentEgg.DoHatchTick();
			}

			Vector3 desiredCamPos = Vector3.zero;
			Vector3 extraHeight = Vector3.zero;
			if (CurrentLivingEntity is Penguin || CurrentLivingEntity is BabyPenguin)
			{
				// Penguins raise the camera pivot by their scale.
				extraHeight = Vector3.up * CurrentLivingEntity.Scale;
			}
			// Free-look, egg and above-water view. Above water without the middle button, the
			// camera sits behind along the target rotation. Otherwise it orbits with the front
			// offset under customLookAroundRotation, looking at a point 0.1 above the pivot.
			if (Input.GetMouseButton(2) || CurrentEgg != null || CurrentLivingEntity.IsAboveWaterLevel)
			{
				//If player is above waterlevel. Look at surroundings
				if (CurrentLivingEntity && CurrentLivingEntity.IsAboveWaterLevel && !Input.GetMouseButton(2))
				{
					desiredCamPos = transform.position + extraHeight + CurrentLivingEntity.TargetRotation * defaultBackCamera * ((Scroll < 0.3f) ? -0.1f : Scroll);
				}
				else
				{
					desiredCamPos = transform.position + extraHeight + customLookAroundRotation * defaultFrontCamera * ((Scroll < 0.3f) ? -0.1f : Scroll);
				}
				CameraLookAtPoint = Vector3.Lerp(CameraLookAtPoint, transform.position + extraHeight + Vector3.up * 0.1f, Time.deltaTime * 5);

				upVector = Vector3.up;
			}
			else
			{
				// The follow view looks ahead of the entity along a blend of target and current
				// rotation. The blend factor is 0.25 + CameraDynamics*0.5, and the distance is the
				// scale, at least 1.
				CameraLookAtPoint = Vector3.Lerp(CameraLookAtPoint, transform.position + extraHeight + Quaternion.Lerp(CurrentLivingEntity.TargetRotation, transform.localRotation,0.25f + Monosingleton<Assets.Code.UI.Settings.Controls>.Instance.CameraDynamics * 0.5f) * Vector3.forward * Mathf.Clamp(CurrentLivingEntity.Scale, 1, 999), Time.deltaTime * 5f);

				desiredCamPos = transform.position + extraHeight + CurrentLivingEntity.TargetRotation * defaultBackCamera * ((Scroll < 0.3f) ? -0.1f : Scroll);

				//Sync Custom look around with straight angle again
				customLookAroundRotation = transform.rotation;


				if(CurrentLivingEntity != null)
				{
					float distance = Vector3.Distance(desiredCamPos, CurrentLivingEntity.transform.position);
					// Keeps the camera from crossing the water surface to the other side of the
					// entity.
					desiredCamPos = FixWaterPosition(desiredCamPos, distance);
				}
			}
			
			
			if (CurrentLivingEntity is MarineLizardWalkable)
			{
				//raycast in desired camera position and only set if we hit a location which we can move to
				if (Physics.SphereCast(transform.position + transform.up + extraHeight, 0.2f, desiredCamPos - (transform.position + extraHeight + transform.up), out var hit, Vector3.Distance(desiredCamPos, transform.position + extraHeight + transform.up), 256))
				{
					desiredCamPos = hit.point + (transform.position - hit.point).normalized * 0.02f;
				}
			}
			else
			{
				// All other entities use the multi-ray search, which can route around close
				// obstacles.
				desiredCamPos = RaycastCameraPosition(extraHeight, desiredCamPos);
			}

			//Move to Camera pos
			Camera.transform.position = Vector3.Lerp(Camera.transform.position, desiredCamPos, Time.deltaTime * (Input.GetMouseButton(2) ? 30 : 5));
			Camera.transform.LookAt(CameraLookAtPoint, upVector);

			// Zoom input is applied after the camera moves, so it takes effect, and is clamped, on
			// the next frame.
			Scroll += Input.mouseScrollDelta.y / 10;

			Scroll += (Input.GetKeyDown(KeyCode.KeypadPlus) ? 0.5f : 0);
			Scroll += (Input.GetKeyDown(KeyCode.KeypadMinus) ? -0.5f : 0);

			if (JsonMonoSingleton<Gameplay, Gameplay.B, Gameplay.S, Gameplay.I, Gameplay.F>.Instance.GameMode == Gameplay.Mode.Survival)
			{
				if (CurrentLivingEntity != null)
				{
					// Babies and entities below mate level have no quest. Those that can mate look
					// for a partner. The rest move on to laying eggs or gathering nutrients.
					if (CurrentLivingEntity is Baby || CurrentLivingEntity.Level < CurrentLivingEntity.SurvivalSettings.GetMateLevel)
					{
						if (MyQuest.Instance._currentState != MyQuest.SurvivalQuestState.None) { MyQuest.Instance.SetState(MyQuest.SurvivalQuestState.None); }
					}
					else if (MyQuest.CanMate)
					{
						if (UnityEngine.Random.Range(0, 100) > 95)
						{
							hasMateAround = false;
							// Picks the first visible entity of exactly the same type whose mate
							// delay is below 1.
							for (int i = 0; i < CurrentLivingEntity.View.thingsIn.Count; i++)
							{
								ActiveThing thing = CurrentLivingEntity.View.thingsIn[i];
								if (thing != null && thing.GetType() == CurrentLivingEntity.GetType())
								{
									LivingEntity l = thing as LivingEntity;
									if (l.GetMateDelay() < 1)
									{
										CurrentLivingEntity._currentMate = l;
										hasMateAround = true;
										break;
									}
								}
							}
						}
						if (hasMateAround && CurrentLivingEntity._currentMate != null)
						{
							if (MyQuest.Instance._currentState != MyQuest.SurvivalQuestState.Love) { MyQuest.Instance.SetState(MyQuest.SurvivalQuestState.Love); }
							if (Input.GetKey(KeyCode.Q))
							{
								CurrentLivingEntity.AttemptToMate(CurrentLivingEntity._currentMate);
								CurrentLivingEntity.state = LivingEntity.State.Mating;
							}
							// A partner more than 15 units away is forgotten.
							if (Vector3.Distance(CurrentLivingEntity.Position, CurrentLivingEntity._currentMate.Position) > 15f)
							{
								CurrentLivingEntity._currentMate = null;
							}
						}
						else
						{
							if (MyQuest.Instance._currentState != MyQuest.SurvivalQuestState.None) { MyQuest.Instance.SetState(MyQuest.SurvivalQuestState.None); }
						}
					}
					else
					{
						CurrentLivingEntity._currentMate = null;
						if (MyQuest.Instance._currentState == MyQuest.SurvivalQuestState.LayEggs)
						{
							if (MyQuest.Instance._layEggsDelay < 1 && Input.GetKeyDown(KeyCode.Q) && MyQuest.EggsInside > 0)
							{
                                // A SeaTurtle must be above water to lay. The return ends this
                                // whole Update early, skipping the rest of this frame's camera
                                // input.
                                if (CurrentLivingEntity is SeaTurtle && !CurrentLivingEntity.IsAboveWaterLevel)
                                {
                                    NotifyDialogue.ShowNotify("You need to be on land to lay eggs.", 1.5f);
										return;
                                }

								MyQuest.EggsInside--;
								Baby baby = null;
								// Egg layers spawn their prefab as an EggSphere and mark the egg
								// and its Baby as the player's. The baby count is not increased
								// here.
								if (CurrentLivingEntity.SpawnType == LivingEntity.SurvivalSpawnType.Egg)
								{
									var thing = NpcGenerator.Instance.Spawn(CurrentLivingEntity.Refe.Prefab.GetComponent<LivingEntity>(), CurrentLivingEntity.transform.position, false);
									var e = thing as EggSphere;
									baby = e.ToHatch as Baby;
									baby.IsPlayersBaby = CurrentLivingEntity;
									e.IsPlayersEgg = true;
								}

								MyQuest.EggsLaid++;
								MyQuest.TotalEggsLaid++;

								// Live bearers spawn a Baby directly and count it as alive at
								// once.
								if (CurrentLivingEntity.SpawnType == LivingEntity.SurvivalSpawnType.LiveBirth)
								{
									MyQuest.BabiesAlive++;
									var sayHello = NpcGenerator.Instance.Spawn(CurrentLivingEntity.Refe.Prefab.GetComponent<LivingEntity>(), CurrentLivingEntity.transform.position, false);
									baby = sayHello as Baby;
									baby.IsPlayersBaby = CurrentLivingEntity;
								}

								// Without a group, a new one is built around the player and the
								// baby. It is locked with the player as permanent leader, and any
								// member that is neither the player nor a baby is removed.
								if (CurrentLivingEntity.Group == null)
								{
									LivingEntityGroup.CreateGroup(CurrentLivingEntity, baby);
									CurrentLivingEntity.Group.PermanentLeader = true;
									CurrentLivingEntity.Group.Locked = true;
									CurrentLivingEntity.Group.DontLeaveBehind = true;
									CurrentLivingEntity.Group.DensityIntensity = 0.1f;
									CurrentLivingEntity.Group.Leader = CurrentLivingEntity;
									foreach (LivingEntity livingEntity in CurrentLivingEntity.Group.LivingEntityes)
									{
										if (livingEntity != CurrentLivingEntity && !(livingEntity is Baby))
											CurrentLivingEntity.Group.RemoveLivingEntity(livingEntity);
									}
								}
								else
								{
									CurrentLivingEntity.Group.AddLivingEntity(baby);
									// Density grows with group size: the player plus three babies
									// gives 4 × 0.1 = 0.4.
									CurrentLivingEntity.Group.Density = CurrentLivingEntity.Group.LivingEntityes.Count * 0.1f;
									CurrentLivingEntity.Group.PermanentLeader = true;
									CurrentLivingEntity.Group.Locked = true;
									CurrentLivingEntity.Group.DontLeaveBehind = true;
									CurrentLivingEntity.Group.DensityIntensity = 0.1f;
									CurrentLivingEntity.Group.Leader = CurrentLivingEntity;
								}
							}
						}
						else if (!MyQuest.GatheredNutrients)
						{
							if (MyQuest.Instance._currentState != MyQuest.SurvivalQuestState.GatherNutrients) { MyQuest.Instance.SetState(MyQuest.SurvivalQuestState.GatherNutrients); }
						}
					}
					if (MyQuest.BabiesAlive > 0)
					{
						if (MyQuest.Instance._currentState != MyQuest.SurvivalQuestState.Babies) { MyQuest.Instance.SetState(MyQuest.SurvivalQuestState.Babies); }
						if (Input.GetKeyDown(KeyCode.Q) && CurrentLivingEntity != null && CurrentLivingEntity.Group != null)
						{
							// Q toggles stay and follow for every group member, and each member's
							// home becomes the player's current position.
							bool stay = !CurrentLivingEntity.StayAtHome;
							for (int i = 0; i < CurrentLivingEntity.Group.LivingEntityes.Count; i++)
							{
								LivingEntity l = CurrentLivingEntity.Group.LivingEntityes[i];
								l.StayAtHome = stay;
								l.Home = CurrentLivingEntity.Position;
							}

							NotifyDialogue.ShowNotify(stay ? "Stay" : "Follow", 1.5f);
						}
					}
				}
			}

			Quaternion cameraMove = Quaternion.identity;

			if (JsonMonoSingleton<Gameplay, Gameplay.B, Gameplay.S, Gameplay.I, Gameplay.F>.Instance.ControllerOn)
			{
				// On a controller, pitch is ±2 × Vertical and yaw is 3 × Horizontal. An INVERT_Y
				// setting above 0.5 flips the pitch sign.
				cameraMove = Quaternion.Euler(new Vector3((Assets.Code.GameLogic.UI.Settings.Graphics.Get(Assets.Code.GameLogic.UI.Settings.Graphics.Setting.INVERT_Y) > 0.5f ? 2f : -2f) * Input.GetAxis("Vertical"), Input.GetAxis("Horizontal") * 3));
				if(CurrentLivingEntity != null)
				{
					if(Input.GetKeyDown(KeyCode.Joystick1Button8))
					{
						CurrentLivingEntity.IsSprinting = true;
					}
					if (Input.GetKeyUp(KeyCode.Joystick1Button8))
					{
						CurrentLivingEntity.IsSprinting = false;
					}
				}
			}
			else
			{
				// With a mouse, both axes are scaled by 0.5 + MouseIntensity, and pitch follows
				// the same invert rule.
				cameraMove = Quaternion.Euler(new Vector3((Assets.Code.GameLogic.UI.Settings.Graphics.Get(Assets.Code.GameLogic.UI.Settings.Graphics.Setting.INVERT_Y) > 0.5f ? 1f : -1f) * Input.GetAxis("Mouse Y") * (0.5f + Monosingleton<Assets.Code.UI.Settings.Controls>.Instance.MouseIntensity), Input.GetAxis("Mouse X") * (0.5f + Monosingleton<Assets.Code.UI.Settings.Controls>.Instance.MouseIntensity)));
				if (CurrentLivingEntity != null)
				{
					if (Input.GetKeyDown(Monosingleton<Assets.Code.UI.Settings.Controls>.Instance.Get(Assets.Code.UI.Settings.Controls.Setting.Sprint)))
					{
						CurrentLivingEntity.IsSprinting = true;
					}
					if (Input.GetKeyUp(Monosingleton<Assets.Code.UI.Settings.Controls>.Instance.Get(Assets.Code.UI.Settings.Controls.Setting.Sprint)))
					{
						CurrentLivingEntity.IsSprinting = false;
					}
				}
			}

			if (Input.GetMouseButton(2) || CurrentEgg != null)
			{
				// The orbit turns at most deltaTime × (0.5 + MouseIntensity) × 1000 degrees per
				// frame toward the input.
				customLookAroundRotation = Quaternion.RotateTowards(customLookAroundRotation, customLookAroundRotation * cameraMove, Time.deltaTime * (0.5f + Monosingleton<Assets.Code.UI.Settings.Controls>.Instance.MouseIntensity) * 1000);

				if (CurrentEgg == null)
				{
					// Roll is removed so the horizon stays level.
					customLookAroundRotation = Quaternion.Euler(new Vector3(customLookAroundRotation.eulerAngles.x, customLookAroundRotation.eulerAngles.y, 0));
				}
				else
				{
					// For an egg, the pitch stays within 300–330 degrees (−60 to −30), which keeps
					// the orbit on an upper arc.
					customLookAroundRotation = Quaternion.Euler(new Vector3(Mathf.Clamp(customLookAroundRotation.eulerAngles.x, 300, 330), customLookAroundRotation.eulerAngles.y, 0));
				}
			}


			if (CurrentLivingEntity != null)
			{
				//Update Rotation
				if (!Input.GetMouseButton(2))
				{
					// Without free look, mouse or stick input steers the entity's target rotation.
					CurrentLivingEntity.TargetRotation *= cameraMove;
					float angle = Quaternion.Angle(CurrentLivingEntity.transform.rotation, CurrentLivingEntity.TargetRotation);
					if(angle > 150)
					{
						// A target more than 150 degrees from the body is pulled back to 100
						// degrees: at 170 degrees it turns 70 toward the body.
						CurrentLivingEntity.TargetRotation = Quaternion.RotateTowards(CurrentLivingEntity.TargetRotation, CurrentLivingEntity.transform.rotation,angle - 100);
					}
				}

				//Adjust Field of View
				Camera.fieldOfView = Mathf.Lerp(Camera.fieldOfView, Mathf.Clamp(70f + CurrentLivingEntity.Magnitude * 3 - Scroll * 10, 50, 120), Time.deltaTime);

				if (CurrentLivingEntity.rigidbody != null)
				{
					// The camera's up direction follows the entity's up only while the entity
					// spins slower than 0.1 rad/s.
					if (CurrentLivingEntity.rigidbody.angularVelocity.magnitude < 0.1f)
						upVector = Vector3.Lerp(upVector, CurrentLivingEntity.transform.up, Time.deltaTime);
				}
			}
		}

		/// <summary>
		/// Hit buffer reused by every cast in RaycastCameraPosition.
		/// </summary>
		RaycastHit hit;

		private Vector3 RaycastCameraPosition(Vector3 offset, Vector3 desiredPos)
		{
			// targetOffset is the wanted camera distance from the pivot. look turns the cone
			// directions, defined around back, toward the camera direction.
			float targetOffset = Vector3.Distance(desiredPos, transform.position + offset);
			Vector3 camDir = (desiredPos - transform.position).normalized;
			Quaternion look = Quaternion.FromToRotation(Vector3.back, camDir);

			Vector3 aimPoint = transform.position;
	
			Vector3 optimalPos = aimPoint + offset + camDir * targetOffset;
			
			// If the direct cast reaches the desired position unblocked, that position is returned
			// unchanged.
			if (Physics.SphereCast(aimPoint + offset, 0.1f, camDir + offset, out hit, targetOffset, 256))
			{
				float bestValue = hit.distance;
				
				// The camera is placed 0.05 units from the hit point toward the player.
				optimalPos = hit.point + (transform.position - hit.point).normalized * 0.05f;

				//only ray around point if we are close enough to the object; if it is just a small object (like a rock) or a didstant object (a mountain) we don't need to find a better position
				if (bestValue < (targetOffset / 3))
				{
					for (int i = 0; i < ConeRaycastVectors.Count; i++)
					{
						if (Physics.SphereCast(aimPoint + offset, 0.1f, look * ConeRaycastVectors[i] + offset, out hit, targetOffset, 256))
						{
							if (hit.distance > bestValue)
							{
								// Spots above the water margin are skipped so the camera stays
								// underwater.
								if (hit.point.y > ActiveThing.WaterLevel - waterLevelOffset)
									continue;

								// Keeps the farthest clear hit found so far, and stops once it
								// passes a third of the wanted distance.
								bestValue = hit.distance;
								optimalPos = hit.point + (transform.position - hit.point).normalized * 0.05f;

								if (hit.distance > (targetOffset / 3))
								{
									break;
								}
							}
						}
						else
						{
							// A cone ray that hits nothing gives a full-length spot, which is used
							// at once unless it lies above the water margin.
							Vector3 potentialPos = aimPoint + offset + (look * ConeRaycastVectors[i] + offset) * targetOffset;

							if (potentialPos.y > ActiveThing.WaterLevel - waterLevelOffset)
								continue;

							optimalPos = potentialPos;
							break;
						}
					}
				}

				desiredPos = optimalPos;
			}

			return desiredPos;
		}

		// Where the line through point1 and point2 crosses the circle around (cx, cy); returns how many points it found.
		private static int FindLineCircleIntersections(float cx, float cy, float radius, Vector3 point1, Vector3 point2, out Vector3 intersection1, out Vector3 intersection2)
		{
			// Solves a·t² + b·t + c = 0 along the line. Example: center (0,0), radius 5, a line at
			// y = 3 from (0,3) to (1,3) gives a=1, b=0, c=−16, det=64, t=±4, so the points are
			// (4,3) and (−4,3).
			float dx = point2.x - point1.x;
			float dy = point2.y - point1.y;
			float a = dx * dx + dy * dy;
			float b = 2 * (dx * (point1.x - cx) + dy * (point1.y - cy));
			float c = (point1.x - cx) * (point1.x - cx) + (point1.y - cy) * (point1.y - cy) - radius * radius;
			float det = b * b - 4 * a * c;
			intersection1 = intersection2 = new Vector3(float.NaN, float.NaN);
			// A zero-length line or a negative discriminant returns 0, leaving both outputs as
			// NaN.
			if (a <= 0.0000001f || det < 0)
				return 0;
			float t1 = (-b + Mathf.Sqrt(det)) / (2 * a);
			float t2 = (-b - Mathf.Sqrt(det)) / (2 * a);
			intersection1 = new Vector3(point1.x + t1 * dx, point1.y + t1 * dy);
			intersection2 = new Vector3(point1.x + t2 * dx, point1.y + t2 * dy);
			// Returns 1 only when the discriminant is exactly zero, the tangent case.
			return det == 0 ? 1 : 2;
		}

		private Vector3 FixWaterPosition(Vector3 desiredPos,float len) 
		{
			Vector3 position = transform.position;
			// Acts only when the camera would end up on the other side of the surface from the
			// entity, allowing the 0.2 margin.
			if (((position.y < ActiveThing.WaterLevel && desiredPos.y > ActiveThing.WaterLevel - waterLevelOffset) || (position.y > ActiveThing.WaterLevel && desiredPos.y < ActiveThing.WaterLevel + waterLevelOffset)))
			{
				float waterLevel = ActiveThing.WaterLevel - waterLevelOffset;
				Vector3 x0 = Vector3.zero;
				Vector3 x1 = Vector3.zero;
				// Works in a vertical 2D plane, where x is horizontal distance and y is height. A
				// circle of radius len around the entity's height meets the line just below the
				// surface.
				int intersections = FindLineCircleIntersections(0,position.y,len,new Vector3(0,waterLevel),new Vector3(1,waterLevel), out x0, out x1);

				if (intersections == 2)
				{
					Vector3 finalPoint = new Vector3(x0.x,waterLevel,0);
					// Rotating +X by yaw + 90 degrees about Y points opposite the heading, so the
					// camera ends up behind the entity.
					Quaternion q = Quaternion.AngleAxis(CurrentLivingEntity.TargetRotation.eulerAngles.y + 90, Vector3.up);

					// If the circle does not reach the line, the desired position is returned
					// unchanged.
					desiredPos = new Vector3(position.x, 0, position.z) + q * finalPoint;
				}
			}
			return desiredPos;
		}

		protected void FixedUpdate()
		{
			if (!Assets.Code.UI.PlaytimeMenu.STATE)
				return;

			// Difficulty rises by 0.3 per second of play, reaching 100 after about 333 seconds.
			JsonMonoSingleton<Gameplay, Gameplay.B, Gameplay.S, Gameplay.I, Gameplay.F>.Instance.DynamicDifficulty += 0.3f * Time.fixedDeltaTime;

			if (JsonMonoSingleton<Gameplay, Gameplay.B, Gameplay.S, Gameplay.I, Gameplay.F>.Instance.ControllerOn)
			{
				if (CurrentLivingEntity != null)
				{
					// Cast runs every step with the pressed state, so both press and release reach
					// the entity.
					CurrentLivingEntity.Cast(CurrentLivingEntity.ConsumeAction, Input.GetAxis("Eat") > 0.5f);
					CurrentLivingEntity.Cast(CurrentLivingEntity.DamageAction, Input.GetAxis("Bite") > 0.5f);

					if (CurrentLivingEntity.Active != null && CurrentLivingEntity.ActiveCooldown <= 0.1f && Input.GetKey(KeyCode.Joystick1Button3))
					{
						CurrentLivingEntity.Active.Activate(CurrentLivingEntity);
					}

					if (Mathf.Abs(Input.GetAxis("Forward")) > 0.1f)
					{
						CurrentLivingEntity.IsSwimming = true;
						// The stick's Forward axis is negated, so a negative value swims forward.
						CurrentLivingEntity.GoVector = Vector3.forward * -Input.GetAxis("Forward");
					}
					else
					{
						CurrentLivingEntity.IsSwimming = false;
					}
				}
			}
			else
			{
				// The keyboard path runs only while IsMyPlayer is set, which the F4 cheat can
				// clear.
				if (CurrentLivingEntity != null && CurrentLivingEntity.IsMyPlayer)
				{
					CurrentLivingEntity.Cast(CurrentLivingEntity.ConsumeAction, Input.GetKey(Monosingleton<Assets.Code.UI.Settings.Controls>.Instance.Get(Assets.Code.UI.Settings.Controls.Setting.Action0)));
					CurrentLivingEntity.Cast(CurrentLivingEntity.DamageAction, Input.GetKey(Monosingleton<Assets.Code.UI.Settings.Controls>.Instance.Get(Assets.Code.UI.Settings.Controls.Setting.Action1)));

					if (CurrentLivingEntity.Active != null && CurrentLivingEntity.ActiveCooldown <= 0.1f && Input.GetKey(Monosingleton<Assets.Code.UI.Settings.Controls>.Instance.Get(Assets.Code.UI.Settings.Controls.Setting.Action2)))
					{
						CurrentLivingEntity.Active.Activate(CurrentLivingEntity);
					}

					if (Input.GetKey(Monosingleton<Assets.Code.UI.Settings.Controls>.Instance.Get(Assets.Code.UI.Settings.Controls.Setting.Forward)))
					{
						CurrentLivingEntity.IsSwimming = true;
						CurrentLivingEntity.GoVector = Vector3.forward;
					}
					else
					{
						CurrentLivingEntity.IsSwimming = false;
					}

					// Backward is checked after Forward, so holding both swims backward.
					if (Input.GetKey(Monosingleton<Assets.Code.UI.Settings.Controls>.Instance.Get(Assets.Code.UI.Settings.Controls.Setting.Backward)))
					{
						CurrentLivingEntity.IsSwimming = true;
						CurrentLivingEntity.GoVector = Vector3.back;
					}

					if (CurrentLivingEntity is Crab)
					{
						if (Input.GetKey(KeyCode.A))
						{
							CurrentLivingEntity.IsSwimming = true;
							// Crabs strafe by adding a sideways unit to half of the current
							// direction. Forward plus A gives (−1, 0, 0.5), which normalizes to
							// about (−0.89, 0, 0.45).
							CurrentLivingEntity.GoVector = (CurrentLivingEntity.GoVector * 0.5f + Vector3.left).normalized;
						}
						if (Input.GetKey(KeyCode.D))
						{
							CurrentLivingEntity.IsSwimming = true;
							CurrentLivingEntity.GoVector = (CurrentLivingEntity.GoVector * 0.5f + Vector3.right).normalized;
						}
					}

					Sail sail = CurrentLivingEntity.GetComponent<Sail>();
					// A sail that turns on movement keeps swimming while more than 1 degree from
					// its target rotation.
					if (sail && sail.RotateOnMove && Quaternion.Angle(CurrentLivingEntity.rigidbody.rotation, CurrentLivingEntity.TargetRotation) > 1)
					{
						CurrentLivingEntity.IsSwimming = true;
					}
				}
			}

			if (CurrentLivingEntity != null)
			{
				if (JsonMonoSingleton<Gameplay, Gameplay.B, Gameplay.S, Gameplay.I, Gameplay.F>.Instance.GameMode == Gameplay.Mode.Halloween)
				{
					if (CurrentLivingEntity != null && !CurrentLivingEntity.Invisible && CurrentLivingEntity.Branch != null)
					{
						List<ActiveThing> things = CurrentLivingEntity.Branch.ObjectsVisible;
						for (int i = 0; i < things.Count; i++)
						{
							if (UnityEngine.Random.Range(0f, 100f) > 50)
							{
								Predator victim = things[i] as Predator;
								// In Halloween, each visible Predator other than the player has a
								// 50% chance per step to hunt when within (candy + 160)/160 ×
								// (magnitude/2 + 2.5). With no candy and magnitude 2 that is 3.5
								// units. With 160 candy it is 7.
								if (victim != null && victim != CurrentLivingEntity && victim.state != LivingEntity.State.Killing && Vector3.Distance(victim.Position, CurrentLivingEntity.Position) < (PlayerCurrency.CandyAmount + 160f) / 160f * (CurrentLivingEntity.Magnitude / 2f + 2.5f))
								{
									victim.StartHunting(CurrentLivingEntity);
								}
							}
						}
					}
				}
				else
				{
					// Normal difficulty fires about 1% of steps at difficulty 0, rising by 0.5
					// percentage points per 100 difficulty. Each visible predator then joins with
					// about 1.5% odds. Only predators that can eat the player and are of another
					// type hunt.
					if (Gameplay.Instance.Difficulty == Gameplay.Difficult.Normal && UnityEngine.Random.Range(0f, 100f) > 99f - Gameplay.Instance.DynamicDifficulty / 200)
					{
						if (CurrentLivingEntity != null && !CurrentLivingEntity.Invisible && CurrentLivingEntity.Branch != null)
						{
							List<ActiveThing> things = CurrentLivingEntity.Branch.ObjectsVisible;
							for (int j = 0; j < things.Count; j++)
							{
								if (UnityEngine.Random.Range(0f, 100f) > 98.5f - Gameplay.Instance.DynamicDifficulty / 100)
								{
									Predator victim = things[j] as Predator;
									if (victim != null && victim.CanEatThisTing(CurrentLivingEntity) && victim.GetType() != CurrentLivingEntity.GetType())
									{
										victim.StartHunting(CurrentLivingEntity);
									}
								}
							}
						}
					}
					// Hard difficulty fires about 10% of steps, and each predator joins with about
					// 5% odds. Other difficulty values start no hunts here.
					if (Gameplay.Instance.Difficulty == Gameplay.Difficult.Hard && UnityEngine.Random.Range(0f, 100f) > 90f - Gameplay.Instance.DynamicDifficulty / 100)
					{
						if (CurrentLivingEntity != null && !CurrentLivingEntity.Invisible && CurrentLivingEntity.Branch != null)
						{
							List<ActiveThing> things = CurrentLivingEntity.Branch.ObjectsVisible;
							for (int i = 0; i < things.Count; i++)
							{
								if (UnityEngine.Random.Range(0f, 100f) > 95 - Gameplay.Instance.DynamicDifficulty / 50)
								{
									Predator victim = things[i] as Predator;
									if (victim != null && victim.CanEatThisTing(CurrentLivingEntity) && victim.GetType() != CurrentLivingEntity.GetType())
									{
										victim.StartHunting(CurrentLivingEntity);
									}
								}
							}
						}
					}
				}

				// Holding Q while mating keeps the entity swimming.
				if (CurrentLivingEntity.state == LivingEntity.State.Mating && Input.GetKey(KeyCode.Q))
				{
					CurrentLivingEntity.IsSwimming = true;
				}
			}
		}

		public void Grow(float damage)
		{
			// Shows the value in tenths: 0.0567 becomes 56, shown as +5.6.
			BonusROOT.Instance.Show(Color.green, "+" + (int)(damage * 1000) / 10f);
		}

		public void HealDamage(float damage)
		{
		}

		/// <summary>
		/// Feedback for hits the player lands. It sets the target marker and pops text over the
		/// victim: a yellow star for sardines, a gray minus for negative damage, suckable food,
		/// coins and rum, and otherwise a damage number styled by mouth against skin.
		/// </summary>
		public void DealDamage(ActiveThing thing, float damage, LivingEntity.DamageType type)
		{
			Color c = Color.red;
			if (type == LivingEntity.DamageType.Poison) { c = Color.green; }
			if (type == LivingEntity.DamageType.Electricity) { c = Color.blue; }

			if (Target.Instance != null)
				Target.Instance.Thing = thing;

			if (thing is Assets.Code.GameLogic.Things.Foods.Sardine)
			{
				BonusROOT.Instance.Show(Color.yellow, "*", thing, true, 1f);
			}
			if (damage < 0)
			{
				BonusROOT.Instance.Show(Color.gray / 2, "-", thing, true, 1f);
			}
			else
			if (thing is Assets.Code.Things.Food && (JsonMonoSingleton<Gameplay, Gameplay.B, Gameplay.S, Gameplay.I, Gameplay.F>.Instance.GameMode == Gameplay.Mode.Survival ? (thing as Assets.Code.Things.Food).CanBeSuckedInSurvival : (thing as Assets.Code.Things.Food).CanBeSuckedIn))
			{
				BonusROOT.Instance.Show(Color.gray / 2, "-", thing, true, 1f);
			}
			else
			if (thing is PirateCoin || thing is Assets.Code.GameLogic.Things.Rum)
			{
				BonusROOT.Instance.Show(Color.gray / 2, "-", thing, true, 1f);
			}
			else
			{
				string text = string.Empty + (int)(damage * 100);
				// Damage below 0.04 shows one decimal, so 0.035 shows as 3.5 instead of 3.
				if (damage < 0.04) { text = (damage * 100).ToString("F1"); }

				// A normal mouth on normal skin or a beak on plate looks critical: lighter and
				// 1.5× larger. A normal mouth on plate is dimmed and shrunk to 0.75×.
				bool lookCrit = CurrentLivingEntity.Mouth == ActiveThing.MouthType.Normal && thing.Skin == ActiveThing.SkinType.Normal || CurrentLivingEntity.Mouth == ActiveThing.MouthType.Beak && thing.Skin == ActiveThing.SkinType.Plate;
				bool look50 = CurrentLivingEntity.Mouth == ActiveThing.MouthType.Normal && thing.Skin == ActiveThing.SkinType.Plate;
				// Size is the ratio of damage to base damage for the player's scale, clamped to
				// 0.85..1.5 and squared, giving 0.7225..2.25.
				float scale = Mathf.Pow(Mathf.Clamp(damage / LivingEntity.CalculateDamage(CurrentLivingEntity.Scale), 0.85f, 1.5f), 2f);
				BonusROOT.Instance.Show(((c + Color.yellow) / 2 + (lookCrit ? Color.white / 4 : Color.black)) * (look50 ? 0.5f : 1), text, thing, true, scale * (lookCrit ? 1.5f : 1f) * (look50 ? 0.75f : 1f));
			}

			if (JsonMonoSingleton<Gameplay, Gameplay.B, Gameplay.S, Gameplay.I, Gameplay.F>.Instance.GameMode == Gameplay.Mode.Survival && thing is Food && CurrentLivingEntity != null && CurrentLivingEntity.Group != null && !(CurrentLivingEntity is Baby))
			{
				foreach (LivingEntity entity in CurrentLivingEntity.Group.LivingEntityes)
				{
                    // In survival, babies in the group that are neither idle nor killing go after
                    // the food the parent hit.
                    if (entity is Baby baby && baby.state != LivingEntity.State.Idle && baby.state != LivingEntity.State.Killing) { baby.StartHunting(thing); }
				}
			}

			if (VibrationCoroutine != null) StopCoroutine(VibrationCoroutine);
			// Rumble strength and duration are damage × 3 divided by the target's health.
			// FallOffVibration clamps them.
			VibrationCoroutine = StartCoroutine(FallOffVibration((damage * 3) / thing.Health, (damage * 3) / thing.Health));
		}

		public void TakeDamage(float damage, ActiveThing attacker, LivingEntity.DamageType type)
		{
			if (attacker && attacker is LivingEntity)
			{
				danger += 200;
			}

			Color c = Color.red;
			if (type == LivingEntity.DamageType.Poison) { c = Color.green; }
			// Electric and physical hits also trigger full-screen effects.
			if (type == LivingEntity.DamageType.Electricity) { c = Color.blue; BonusROOT.Instance.ShowElectricity(); }
			if (type == LivingEntity.DamageType.Physical) { BonusROOT.Instance.ShowBlood(); }

			string text = "-" + (int)(damage * 100);

			// Damage under 0.02 shows one decimal.
			if (damage < 0.02)
			{
				text = "-" + (damage * 100).ToString("F1");
			}

			if (attacker is LivingEntity)
			{
				LivingEntity a = attacker as LivingEntity;

				bool lookCrit = a.Mouth == ActiveThing.MouthType.Normal && CurrentLivingEntity.Skin == ActiveThing.SkinType.Normal || a.Mouth == ActiveThing.MouthType.Beak && CurrentLivingEntity.Skin == ActiveThing.SkinType.Plate;
				bool look50 = a.Mouth == ActiveThing.MouthType.Normal && CurrentLivingEntity.Skin == ActiveThing.SkinType.Plate;
				float scale = Mathf.Pow(Mathf.Clamp(damage / LivingEntity.CalculateDamage(CurrentLivingEntity.Scale), 0.85f, 1.5f), 2f);

				// Uses the same crit styling as DealDamage, with the attacker's mouth against the
				// player's skin.
				BonusROOT.Instance.Show((c + (lookCrit ? Color.white / 4 : Color.black)) * (look50 ? 0.5f : 1), text, attacker, false, scale * (lookCrit ? 1.5f : 1f) * (look50 ? 0.75f : 1f));
			}
			else
			{
				BonusROOT.Instance.Show(c, "-" + (int)(damage * 100), attacker, false, 1f);
			}

			if (VibrationCoroutine != null) StopCoroutine(VibrationCoroutine);
			VibrationCoroutine = StartCoroutine(FallOffVibration((damage * 3) / CurrentLivingEntity.Health, (damage * 3) / CurrentLivingEntity.Health));

			if (Gameplay.GM == Gameplay.Mode.Survival)
			{
				// Survival health condition drops by 0.16 × the fraction of max health lost, so
				// losing 25% of max health costs 0.04.
				MyEnergy.HealthCondition -= (damage / CurrentLivingEntity.MaxHealth) * 0.16f;
			}
		}

		public void Stun(float t) { 
		}

		public void Experience(float val)
		{
			// Experience is shown as val × 2000, truncated and at least 1, so the prefix is always
			// "+". For example, 0.01 shows as 20 xp. The integer jitter Random.Range(−4, 4) gives
			// −4..3.
			val = (int)(val * 2000);
			val = Mathf.Clamp(val, 1, 1000000000);
			BonusROOT.Instance.Show(Color.white, (val > 0 ? "+" : string.Empty) + val + " xp.", MyExperience.Instance.transform.position + Vector3.forward + Vector3.up + Vector3.right * UnityEngine.Random.Range(-4, 4), 0.5f, 1.1f);
		}

		public void LevelUp(int val)
		{
			// Compares the current Level with the new value: when the current level is lower it
			// shows Level UP, otherwise Level DOWN.
			if (CurrentLivingEntity.Level < val)
			{
				BonusROOT.Instance.Show(Color32.Lerp(Color.white, Color.blue, 0.25f), "Level UP!", MyExperience.Instance.transform.position + Vector3.forward, 1.5f, 2f);
				PopupAnimation.ShowLevelUp(0f);
			}
			else
			{
				BonusROOT.Instance.Show(Color32.Lerp(Color.white, Color.blue, 0.25f), "Level DOWN!", MyExperience.Instance.transform.position + Vector3.forward, 1.5f, 2f);
			}

			JsonMonoSingleton<Gameplay, Gameplay.B, Gameplay.S, Gameplay.I, Gameplay.F>.Instance.DynamicDifficulty += 10f;

			//Update Depth Of Field
			if (CurrentLivingEntity)
			{
				// Same aperture formula as in Start, refreshed because scale may have changed.
				Camera.GetComponent<DepthOfField>().aperture = Mathf.Clamp(9f / CurrentLivingEntity.Scale, 4f, 5f) + Map.Instance.AdditionalAperture;
			}
		}

		void OnDestroy()
		{
			MyQuest.Reset();
			if (MyQuest.Instance != null)
			{
				MyQuest.Instance.SetState(MyQuest.SurvivalQuestState.None);
			}


			// Online games wait 5 seconds to respawn, offline games 3.
			if (CustomNetworkManager.IsClient || CustomNetworkManager.IsServer)
				MyFishState.RespawnTimer = 5;
			else
				MyFishState.RespawnTimer = 3;

			if (Camera != null)
			{
				// The camera is detached so it is not destroyed along with a parent.
				Camera.transform.parent = null;
			}

			if (Monosingleton<Audiomanager>.Exists && Gameplay.Instance.GameMode != Gameplay.Mode.Halloween)
			{
				Monosingleton<Audiomanager>.Instance.Music.Play("Menu", 1f, true);
			}

			if (CurrentLivingEntity)
			{
				_followTarget = CurrentLivingEntity.LastDamage;
			}

			if (VibrationCoroutine != null)
			{
				// If any rumble was ever started, the motors are zeroed so they do not stay on.
				GamePad.SetVibration(PlayerIndex.One, 0f, 0f);
			}
		}

		IEnumerator FallOffVibration(float val, float time)
		{
			// Strength is limited to 0.2..1 and duration to 0.1..1 seconds.
			val = Mathf.Clamp(val, 0.2f, 1); time = Mathf.Clamp(time, 0.1f, 1);
			float t = 0;
			while (t < time)
			{
				t += Time.unscaledDeltaTime;
				// Fades linearly in unscaled time: 0.6 over 0.6 seconds is 0.3 at the midpoint.
				// Lerp clamps past the end, so the last pass sets 0.
				float vibration = Mathf.Lerp(val, 0f, (t / (time)));
				GamePad.SetVibration(PlayerIndex.One, vibration, vibration);

				yield return new WaitForEndOfFrame();
			}
		}
	}
}
