/*
 * Implements a crab that walks harder the drunker it is, fights with a sabre or its mouth, drinks
 * rum bottles and collects coins. The `CoinsDeposited` setter shows a notice, calls
 * `PlayerPrefs.Save` and raises `OnCoinDeposited`. `Start` subscribes to that event to unlock the
 * hat at 5 coins and the sword at 10, and also restores both from achievements already earned.
 * `FixedUpdate` fades a looping drunk sound for the local player's crab. On the authoritative side
 * it also keeps rum and coins supplied on the map and switches between two sword-hold poses.
 * `AttepmtToDrink` puts a bottle in the left hand and starts `ReleaseRum`, which raises
 * `PassiveValue` in steps and later drops and destroys the bottle.
 */
using Assets.Code;
using Assets.Code.GameLogic.Audio;
using Assets.Code.GameLogic.Things;
using Assets.Code.GameLogic.Things.Actions;
using Assets.Code.Generic;
using Assets.Code.Maps;
using Assets.Code.Things;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Code.GameLogic.Things.Crabs
{
    public class PirateCrab : Crab
    {
        /// <summary>
        /// Raised by the `CoinsDeposited` setter with the new total; `Start` adds the handler that
        /// grants the hat and sword.
        /// </summary>
        public Action<int> OnCoinDeposited;
        /// <summary>
        /// Static, so one count is shared by every `PirateCrab` instance rather than kept per crab.
        /// </summary>
        private static int _coinsDeposited;

        public int CoinsDeposited
        {
            get { return _coinsDeposited; }
            set
            {
                _coinsDeposited = value;
                // The notice is shown only while a `PlayerController` instance exists; the save
                // and the event run either way.
                if (PlayerController.Instance != null)
                    NotifyDialogue.ShowNotify("Coins gathered: " + value + "x", 1.5f);
                PlayerPrefs.Save();

                if ((OnCoinDeposited != null))
                    OnCoinDeposited(value);
            }
        }
        public Rum rumPrefab;
        public PirateCoin coinPrefab;

        public GameObject Sabre;
        public GameObject Hat;
        public Transform LeftHandHoldPoint;
        public List<Transform> Legs;

        private ActiveThing _currentDrink;
        private bool IsDrinking = false;
        private bool _hasSword = false;

        public bool HasSword
        {
            get { return _hasSword; }
            set
            {
                // Acts only on a real change, so setting the same value again does not re-run the
                // sabre toggle or the `Cast` call.
                if (_hasSword != value)
                {
                    _hasSword = value;
                    Sabre.gameObject.SetActive(value);
                    // Swing drives the `SwordSwing` clips in `AttackAnimation`, while Bite drives
                    // `OpenMouth`.
                    DamageAction = value ? ThingAction.Type.Swing : ThingAction.Type.Bite;
                    Cast(ThingAction.Type.Claw, false);
                }
            }
        }

        private bool _hasHarpoon;
        private int holdSwordId;

        protected override void AddWalkForce()
        {
            // Worked example: `CurrentSpeed` 2 and `PassiveValue` 0.3 give 10 * 2 * 1.3 = 26.
            // Drinking rum raises `PassiveValue`, so a drunk crab pushes harder, and `LegTime`
            // advances by the same amount.
            var force = 10f * CurrentSpeed * (1 + PassiveValue);
            LegTime += force;
            rigidbody.AddRelativeForce(GoVector * Time.fixedDeltaTime * force, ForceMode.VelocityChange);
        }

        /// <summary>
        /// Does nothing for a dead crab or a null target. Damage is `CalculateDamage(Scale)` times
        /// a defence factor built from the target's skin and the direction from `_eater` to the
        /// target; afterwards both bodies are pushed apart.
        /// </summary>
        public void AttemptToSwing(ActiveThing thing, Vector3 velocity)
        {
            if (Dead)
                return;

            if (thing != null)
            {
                var dmg = CalculateDamage(Scale);
                dmg *= CalculateDefence(thing.Skin, Mouth, this, thing, (thing.Position - _eater.transform.position).normalized);

                DealDamage(thing, dmg, DamageType.Normal);

                // `(bool)thing` is Unity's alive check, so the sword sound is skipped for a target
                // whose object has been destroyed.
                if (HasSword && (bool)thing)
                {
                    Audiomanager.Instance.PlaySoundEffectMixer("pirate_crab_hit_sword_0" + UnityEngine.Random.Range(1, 4), 1f, "crab_sword_hit", 0f);
                }
                // The target is pushed away from this crab, plus this crab's velocity, with factor
                // 0.5 + clamp01(Scale ratio). Equal scales give 1.5; a target twice as big gives
                // 1.0. The recoil on this crab uses the mass ratio the same way.
                thing.rigidbody.AddForceAtPosition(((thing.transform.position - transform.position).normalized + rigidbody.velocity)
                    * (0.5f + Mathf.Clamp01(Scale / thing.Scale)), transform.position, ForceMode.VelocityChange);
                rigidbody.AddForceAtPosition(-((thing.transform.position - transform.position).normalized + thing.rigidbody.velocity)
                    * (0.5f + Mathf.Clamp01(thing.rigidbody.mass / rigidbody.mass)), thing.transform.position, ForceMode.VelocityChange);
            }
        }

        protected override void Start()
        {
            base.Start();

            // Higher legacy animation layers override lower ones: `OpenMouth` 1, `Drink` 2,
            // `SwordHold` 3, `SwordSwing` 5. `AddMixingTransform` limits a clip to that bone
            // subtree, and with `false` to that single transform only.
            Animation["Drink"].layer = 2;

            Animation["SwordHold0"].layer = 3;
            Animation["SwordHold0"].AddMixingTransform(Sabre.transform.parent.parent);
            Animation["SwordHold1"].layer                = 3;
            Animation["SwordHold1"].AddMixingTransform(Sabre.transform.parent.parent);
            Animation["OpenMouth"].layer                 = 1;
            Animation["SwordSwing0"].layer               = 5;
            Animation["SwordSwing0"].AddMixingTransform(Sabre.transform.parent.parent);
            Animation["SwordSwing0"].AddMixingTransform(Sabre.transform.parent.parent.parent, false);
            Animation["SwordSwing1"].layer = 5;
            Animation["SwordSwing1"].AddMixingTransform(Sabre.transform.parent.parent);
            Animation["SwordSwing1"].AddMixingTransform(Sabre.transform.parent.parent.parent, false);
            Animation["Drink"].AddMixingTransform(Sabre.transform.parent.parent);
            Animation["Drink"].AddMixingTransform(LeftHandHoldPoint.parent.parent);
            Animation["Drink"].AddMixingTransform(Sabre.transform.parent.parent.parent, false);

            // On death every rum bottle and coin is cleared through the static helpers on `Rum`
            // and `PirateCoin`.
            OnDeath += () =>
            {
                Rum.DestroyAllRum();
                PirateCoin.DestroyAllCoins();
            };

            OnCoinDeposited += (i) =>
            {
                // A total of 10 or more passes both checks, so the hat is shown as well. Each
                // achievement is granted only if not already achieved.
                if (i >= 5)
                {
                    Hat.gameObject.SetActive(true);
                    if(!SteamStatsAndAchievements.IsAchieved(SteamStatsAndAchievements.Achievement.ACH_PIRATE_HAT))
                        SteamStatsAndAchievements.Achieve(SteamStatsAndAchievements.Achievement.ACH_PIRATE_HAT);
                }

                if (i >= 10)
                {
                    HasSword = true;
                    if (!SteamStatsAndAchievements.IsAchieved(SteamStatsAndAchievements.Achievement.ACH_PIRATE_SABRE))
                        SteamStatsAndAchievements.Achieve(SteamStatsAndAchievements.Achievement.ACH_PIRATE_SABRE);
                }
            };

            // Restores the hat and sword from earned achievements, so the unlocks persist even
            // though the coin count starts over.
            if (SteamStatsAndAchievements.IsAchieved(SteamStatsAndAchievements.Achievement.ACH_PIRATE_HAT))
                Hat.gameObject.SetActive(true);
            if (SteamStatsAndAchievements.IsAchieved(SteamStatsAndAchievements.Achievement.ACH_PIRATE_SABRE))
                HasSword = true;
        }
        protected override void AttackAnimation()
        {
            // While the action object is active, the attack clip is blended fully in and frozen
            // (speed 0) at half of `OpenMouthAnim`. Otherwise it fades out and plays on.
            var isAttack = Action != null && Action.gameObject.activeSelf;

            if (Action is Eat || Action is Bite)
            {
                Animation.Blend("OpenMouth", isAttack ? 1 : 0);
                Animation["OpenMouth"].speed = isAttack ? 0 : 1;
                if (isAttack)
                {
                    Animation["OpenMouth"].time = OpenMouthAnim / 2;
                }
            }
            else
            {
                if (Action is Swing)
                {
                    Animation.Blend("SwordSwing" + holdSwordId, isAttack ? 1 : 0);
                    Animation["SwordSwing" + holdSwordId].speed = isAttack ? 0 : 1;
                    if (isAttack)
                    {
                        Animation["SwordSwing" + holdSwordId].time = OpenMouthAnim / 2;
                    }
                }
            }

            // The hold pose for the current `holdSwordId` is blended in while either the sword
            // flag or the harpoon flag is set.
            Animation.Blend("SwordHold" + holdSwordId, _hasSword || _hasHarpoon ? 1 : 0);

            if (Input.GetKeyDown(KeyCode.F1))
                HasSword = !HasSword;
        }
        /// <summary>
        /// `ReleaseRum` adds 0.3 per bottle, so starting from 0 with nothing else changing it, the
        /// third bottle (0.9) is the first to pass 0.8.
        /// </summary>
        public bool isDrunk { get { return PassiveValue > 0.8f; } }
        AudioSource drunkSource;
        float drunkVolume;

        protected override void FixedUpdate()
        {
            base.FixedUpdate();

            /////// SOUNDS

            if (IsMyPlayer)
            {
                // Created once, only on the local player's crab: non-spatial (`spatialBlend` 0),
                // looping, starting silent.
                if(drunkSource == null)
                {
                    drunkSource = gameObject.AddComponent<AudioSource>();
                    drunkSource.clip = Resources.Load<AudioClip>("Audio/Fish_movement/" + "crab_drunk");
                    drunkSource.outputAudioMixerGroup = Assets.Code.Generic.Monosingleton<Assets.Code.GameLogic.Audio.Audiomanager>.Instance.FindMixerGroup("crab_drunk");
                    drunkSource.loop = true;
                    drunkSource.spatialBlend = 0;
                    drunkSource.volume = 0;
                }

                // Volume rises to full in 3 s while drunk and falls back in 5 s when not. For
                // example, 1.5 s of being drunk gives 0.5.
                drunkVolume += (isDrunk ? Time.deltaTime / 3 : -Time.deltaTime / 5);
                drunkVolume = Mathf.Clamp01(drunkVolume);

                if (drunkVolume > 0)
                {
                    drunkSource.volume = drunkVolume;

                    if (!drunkSource.isPlaying)
                        drunkSource.Play();
                }
                else
                {
                    // At zero the loop is stopped, so the next drunk spell restarts it through
                    // `Play`.
                    drunkSource.volume = drunkVolume;
                    drunkSource.Stop();
                }
            }



            // In a networked session only the instance with authority goes on to spawning and pose
            // switching; offline play always continues.
            if (CustomNetworkManager.IsClient || CustomNetworkManager.IsServer)
            {
                if (!hasAuthority)
                {
                    return;
                }
            }

            if (Map.Instance != null)
                if (!Dead)
                {
                    // Each physics step while below the cap spawns one more item, so the map
                    // climbs back to 150 rum and 50 coins one item per step.
                    if (Rum.amount < 150)
                    {
                        FoodGenerator foodGen = Map.Instance.GetComponent<FoodGenerator>();
                        foodGen.SpawnLikeFood(rumPrefab.gameObject);
                    }
                    if (PirateCoin.amount < 50)
                    {
                        FoodGenerator foodGen = Map.Instance.GetComponent<FoodGenerator>();
                        foodGen.SpawnLikeFood(coinPrefab.gameObject);
                    }
                }




            // `Random.Range(0, 100)` returns 0–99, so only 96–99 pass, about 4% per step. The pose
            // alternates 0 and 1 only when no action is active, so it never changes mid-attack.
            if (UnityEngine.Random.Range(0, 100) > 95)
            {
                if (Action == null || !Action.gameObject.activeSelf)
                {
                    holdSwordId++;
                    if (holdSwordId == 2)
                        holdSwordId = 0;
                }
            }
        }

        public void AttepmtToDrink(Rum rum, Vector3 velocity)
        {
            // Disabling the bottle marks it as taken, so a second call for the same bottle returns
            // here.
            if (_currentDrink != null || !rum.enabled)
                return;
            rum.enabled = false;
            // With its rigidbody removed, the bottle stays fixed at the hand point instead of
            // being simulated.
            Destroy(rum.rigidbody);

            rum.transform.parent = LeftHandHoldPoint;
            rum.transform.localPosition = Vector3.zero;
            rum.transform.localRotation = Quaternion.identity;
            IsDrinking = true;
            Animation.Blend("Drink");

            // `Random.Range(1, 3)` returns 1 or 2, choosing one of two drinking sounds.
            Audiomanager.Instance.PlaySoundEffectMixer("crab_drinking_0" + UnityEngine.Random.Range(1, 3), transform.position, 1f, false, "crab_drinking", 0f);

            StartCoroutine(ReleaseRum(rum, 3f));
        }

        /// <summary>
        /// Splits `time` into five waits. With 3 s, `PassiveValue` gains 0.15 at 1.2 s, 0.1 at 1.8
        /// s and 0.05 at 2.4 s, a total of 0.3. After 3 s the bottle is released, and it is
        /// destroyed 15 s later if it still exists.
        /// </summary>
        IEnumerator ReleaseRum(Rum rum, float time)
        {
            yield return new WaitForSeconds(time / 5);
            yield return new WaitForSeconds(time / 5);
            PassiveValue += 0.15f;
            yield return new WaitForSeconds(time / 5);
            PassiveValue += 0.1f;
            yield return new WaitForSeconds(time / 5);
            PassiveValue += 0.05f;
            yield return new WaitForSeconds(time / 5);
            yield return new WaitForFixedUpdate();

            if (rum != null)
            {
                rum.transform.parent = transform.parent;
                // A fresh, very light rigidbody (mass 0.01) is added only if none exists, then
                // tossed back and up from the crab.
                if (rum.rigidbody == null)
                {
                    rum.rigidbody = rum.gameObject.AddComponent<Rigidbody>();
                    rum.rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
                    rum.rigidbody.useGravity = true;
                    rum.rigidbody.drag = 2;
                    rum.rigidbody.angularDrag = 1;
                    rum.rigidbody.AddForce((-transform.right + transform.up) * 50);
                    rum.rigidbody.AddTorque((-transform.right + transform.up) * 50);
                    rum.rigidbody.mass = 0.01f;
                }
            }
            // Drinking ends here, before the 15-second wait for the bottle's removal.
            IsDrinking = false;

            yield return new WaitForSeconds(15);
            if (rum != null)
            {
                Destroy(rum.gameObject);
            }
        }
    }
}
