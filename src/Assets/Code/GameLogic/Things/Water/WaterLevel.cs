/*
 * Moves the water surface over time along a curve and publishes its height in
 * ActiveThing.WaterLevel for other code to read. Awake registers the static instance and sets that
 * height early. Update then raises or lowers the surface and a material's wet-height value, and
 * FixedUpdate republishes the height for physics steps. When a living entity crosses the trigger
 * fast enough, a splash, a trailing effect and a sound picked by size class and direction are
 * spawned at the surface.
 */
using System;
using UnityEngine;
using Assets.Code.Generic;
using Assets.Code.GameLogic.Audio;

namespace Assets.Code.GameLogic.Things.Water
{
	public class WaterLevel : MonoBehaviour
	{
		public GameObject Bottom;
		public static WaterLevel Instance;
		public AnimationCurve LevelOverTime;
		private Vector3 _basePosition;
		public float Period = 120f;
		float _cPeriod = 0;
		public Material _wetHeightMaterial;
		public float _defaultWetHeight = -1;

		void Awake()//Awake happens before start so you can guarantee that var is set by the time Start is called on ANY object
		{
			Instance = this;
			// Set here so that objects reading the height in their own Start already see a value.
			ActiveThing.WaterLevel = transform.position.y;
			_basePosition = transform.position;


			// Reads the starting wet height from the material only when the serialized value is
			// below -1.
			if (_wetHeightMaterial != null && _defaultWetHeight < -1)
			{
				_defaultWetHeight = _wetHeightMaterial.GetFloat("_wetHeight");
			}
		}

		void Update()
		{
			// _cPeriod is never reset, so once it passes Period the curve's wrap mode decides the
			// offset.
			_cPeriod += Time.deltaTime;
			// The curve is sampled at the elapsed fraction of Period; after 60 s with Period 120
			// it is evaluated at 0.5, and the result is a vertical offset from the starting
			// position.
			transform.position = _basePosition + Vector3.up * LevelOverTime.Evaluate(_cPeriod / Period);

			if (_wetHeightMaterial != null)
			{
				// Uses the same curve offset as the surface, so the wet line on the material
				// follows the water.
				_wetHeightMaterial.SetFloat("_wetHeight", _defaultWetHeight + LevelOverTime.Evaluate(_cPeriod / Period));
			}

		}

		void FixedUpdate()
		{
			ActiveThing.WaterLevel = transform.position.y;
		}


		void OnTriggerEnter(Collider other)
		{
			if (other.attachedRigidbody != null)
			{
				var living = other.attachedRigidbody.GetComponent<LivingEntity>();

				var velocity = other.attachedRigidbody.velocity;
				// Only entities at medium detail moving vertically faster than 1 unit per second
				// get effects.
				if (living != null && living.MediumDetail && Mathf.Abs(velocity.y) > 1)
				{
					var pos = living.transform.position;
					// The splash sits 0.1 above the surface and takes the entity's scale, so
					// bigger creatures make bigger splashes.
					var splash = Monosingleton<GFX>.Instance.Spawn("SplashEffect10", new Vector3(pos.x, ActiveThing.WaterLevel + 0.1f, pos.z), Quaternion.LookRotation(Vector3.up));
					splash.transform.localScale = living.transform.localScale;

					if (other.attachedRigidbody.velocity.y < 0)
					{
						var local = Monosingleton<GFX>.Instance.Spawn("Downfall", new Vector3(pos.x, ActiveThing.WaterLevel, pos.z), Quaternion.LookRotation(Vector3.up));
						// Parenting makes the downfall effect follow the entity as it sinks.
						local.transform.parent = living.transform;
						local.transform.localScale = Vector3.one;
						local.transform.localRotation = Quaternion.identity;
					}

					LivingEntity.SizeClass sizeClass = living.GetSizeClass();

					// A vertical speed of exactly zero can't reach here, so one of the entry or
					// exit branches always runs.
					if (velocity.y < 0)
					{
						if (sizeClass == LivingEntity.SizeClass.Small)
						{
							// Random.Range with int bounds excludes 5, so the suffix is 01 to 04;
							// volume is half the entity's Magnitude.
							Monosingleton<Audiomanager>.Instance.PlaySoundEffectMixer("water_in_small_" + String.Format("0{0}", UnityEngine.Random.Range(1, 5)), pos, 0.5f * living.Magnitude, false, "fish_jump_enter_water_small");
						}
						else if (sizeClass == LivingEntity.SizeClass.Medium)
						{
							Monosingleton<Audiomanager>.Instance.PlaySoundEffectMixer("water_in_medium_" + String.Format("0{0}", UnityEngine.Random.Range(1, 5)), pos, 0.5f * living.Magnitude, false, "fish_jump_enter_water_medium");
						}
						else
						{
							Monosingleton<Audiomanager>.Instance.PlaySoundEffectMixer("water_in_big_" + String.Format("0{0}", UnityEngine.Random.Range(1, 5)), pos, 0.5f * living.Magnitude, false, "fish_jump_enter_water_big");
						}
					}

					if (velocity.y > 0)
					{
						// On the way out, the Large class gets its own clip and every other class
						// shares one.
						if (sizeClass == LivingEntity.SizeClass.Large)
						{
							Monosingleton<Audiomanager>.Instance.PlaySoundEffectMixer("my_fish_exit_water_small_" + String.Format("0{0}", UnityEngine.Random.Range(1, 5)), pos, 0.5f * living.Magnitude, false, "fish_jump_escape_water_smaller");
						}
						else
						{
							Monosingleton<Audiomanager>.Instance.PlaySoundEffectMixer("water_out_big_" + String.Format("0{0}", UnityEngine.Random.Range(1, 5)), pos, 0.5f * living.Magnitude, false, "fish_jump_escape_water_bigger");
						}
					}

				}
			}
		}
	}
}
