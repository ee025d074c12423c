/*
 * Represents a networked physical unit in the world that has a scale, health, water state and
 * death, and can break into meat food items. Awake registers the unit with Map, and Start parents
 * it under the map root and sizes it from its transform scale, which also fills its health. Each
 * physics step, FixedUpdate refreshes position and orientation, tracks the water surface, applies
 * gravity above it and, once the unit is dead, sinks or floats it until it breaks into meat.
 * Networked clients hand meat breaking to the server through a command, and action events go
 * client to server to all clients. Remove unregisters the unit from Map and, except on clients,
 * destroys its GameObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Code.GameLogic;
using Assets.Code.GameLogic.Audio;
using Assets.Code.GameLogic.Things;
using Assets.Code.GameLogic.Things.Actions;
using Assets.Code.GameLogic.Things.Crabs;
using Assets.Code.GameLogic.Things.Referencing;
using Assets.Code.GameLogic.UI.Settings;
using Assets.Code.Generic;
using Assets.Code.Maps;
using Assets.Code.Things;
using Assets.Code.Things.Foods;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Code {
    /// <summary>
    ///     Concrete implementation of a unit in the game world.
    /// </summary>
    public class ActiveThing : NetworkBehaviour, IEatable {
        public enum SkinType {
            Leather,
            Scale,
            Plate,
            Fur,
            Normal
        }

        public enum MouthType {
            Teeth,
            Beak,
            Empty,
            Normal
        }

        public SkinType Skin;

        public float MinSize = .2f;
        public float MaxSize = 1.33f;
        /// <summary>
        /// Multiplies the result of CalculateMaxHP, so it scales max health linearly; the Inspector
        /// limits it to 0.01–2.
        /// </summary>
        [Range(0.01f, 2)]
        public float HealthStat = 1;

        /// <summary>
        /// Looked up in Awake, in Start and lazily in the Scale setter; while it is null,
        /// FixedUpdate stops after updating orientation.
        /// </summary>
        [HideInInspector]
        public Rigidbody rigidbody;

        /// <summary>
        /// Set when health first drops below zero, or by Remove for a LivingEntity; nothing in this
        /// class clears it again.
        /// </summary>
        [HideInInspector]
        public bool Dead;

        /// <summary>
        /// Start zeroes this before assigning Scale so that the setter's change check passes and
        /// its side effects run.
        /// </summary>
        protected float _scale = 1f;

        public Action<ActiveThing, float, LivingEntity.DamageType> OnDealDamage;
        public Action<ActiveThing, float, LivingEntity.DamageType> BeforeDealDamage;

        /// <summary>
        /// Static, so every instance compares against the same surface height.
        /// </summary>
        public static float WaterLevel;

        public List<ActiveThing> Bitten = new List<ActiveThing>();

        public event Action<float> OnGrow;
        public event Action<float> OnScale;
        public event Action<float, ActiveThing, LivingEntity.DamageType> OnTakeDamage;
        public event Action<List<Food>> onDestroyToFood;
        public Action OnEnterWater;
        public Action OnExitWater;
        public Action OnDeath;

        public float lastDamageTime;

        public LivingEntity LastDamage;

        protected float _defaultDrag;

        public Vector3 Position { get; set; }
        public Vector3 Forward { get; set; }
        public Vector3 Upward { get; private set; }

        public bool Invisible;

        private bool _isAboveWaterLevel;

        /// <summary>
        /// Events fire only on transitions: false to true raises OnExitWater, true to false raises
        /// OnEnterWater, and assigning the current value does nothing.
        /// </summary>
        public bool IsAboveWaterLevel {
            get { return _isAboveWaterLevel; }

            set {
                if (value && !_isAboveWaterLevel) {
                    _isAboveWaterLevel = value;
                    if (OnExitWater != null) OnExitWater();
                } else if (_isAboveWaterLevel && !value) {
                    _isAboveWaterLevel = value;
                    if (OnEnterWater != null) OnEnterWater();
                }
            }
        }

        public Action<float> OnHeal;


        private float _health = 1f;

        /// <summary>
        /// Changes under 1e-7 are ignored. OnHeal gets the raw difference before clamping, so
        /// setting 1.0 from 0.5 with MaxHealth 0.62 reports 0.5 but stores 0.62. Death needs a
        /// value strictly below zero, so exactly 0 stays alive; on death, mass is halved and drag
        /// and angular drag each rise by 3.
        /// </summary>
        public float Health {
            get { return _health; }
            set {
                if (Math.Abs(_health - value) > 1e-07f) {
                    var heal = value - _health;
                    if (heal > 0.001f && OnHeal != null) OnHeal(heal);
                    _health = Mathf.Clamp(value, -50000, MaxHealth);
                    if (!Dead && _health < 0) {
                        Dead = true;
                        if (rigidbody != null) {
                            rigidbody.mass /= 2f;
                            rigidbody.drag += 3f;
                            rigidbody.angularDrag += 3f;
                        }

                        if (OnDeath != null) OnDeath();
                    }
                }
            }
        }

        private float _maxHealth;
        public float MaxHealth { get { return _maxHealth; } }

        private Coroutine ScaleCoroutine;

        /// <summary>
        /// Survival mode grows with the cube of scale, and other modes with the square. With
        /// HealthStat 1 and scale 1, both give 0.62; at scale 2, Survival gives 4.12 and the others
        /// give 2.12.
        /// </summary>
        public static float CalculateMaxHP(float _scale, float HealthStat) {
            if (Gameplay.GM == Gameplay.Mode.Survival) {
                return (.12f + _scale * _scale * _scale * .5f) * HealthStat;
            }
            return (.12f + _scale * _scale * .5f) * HealthStat;
        }

        /// <summary>
        /// Clamps to 0.1–50 and recomputes MaxHealth without changing current health. Mass is 0.1 +
        /// scale² (divided by 20 for Food), so scale 2 gives 4.1, or 0.3 for Food. The first time
        /// scale exceeds 0.8, a SoundCollider is added.
        /// </summary>
        public virtual float Scale {
            get { return _scale; }

            set {
                if (Mathf.Abs(_scale - value) > 1e-07f) {
                    _scale = Mathf.Clamp(value, 0.1f, 50f);

                    _maxHealth = CalculateMaxHP(_scale, HealthStat);

                    if (OnScale != null) OnScale((_scale));

                    if (rigidbody == null) rigidbody = GetComponent<Rigidbody>();
                    if (rigidbody != null) rigidbody.mass = .1f + (_scale * _scale) / (this is Food ? 20 : 1);
                    transform.localScale = new Vector3(_scale, _scale, _scale);
                    if(_scale > 0.8f && !_addedSoundCollider) {
                        _addedSoundCollider = true;
                        gameObject.AddComponent<SoundCollider>();
                    }
                }
            }
        }

        public MapQuadTree Branch { get; set; }

        /// <summary>
        /// Registers with Map.Instance immediately, so a Map must already exist when a unit awakes.
        /// </summary>
        protected virtual void Awake() {
            Position = transform.position;
            rigidbody = GetComponent<Rigidbody>();
            Refe = GetComponent<ResourceReference>();
            CanBeEaten = true;
            Map.Instance.Add(this);
        }

        protected virtual void Start() {
            transform.parent = Map.Instance.Root.transform;
            rigidbody = GetComponent<Rigidbody>();
            // Forces the Scale setter to run even when localScale.x already equals 1, so mass,
            // MaxHealth and OnScale are initialised.
            _scale = 0f;
            Scale = transform.localScale.x;

            _maxHealth = CalculateMaxHP(_scale, HealthStat);
            // Fills health to the newly computed maximum.
            Health = _maxHealth;

            gameObject.layer = 10;
        }

        /// <summary>
        /// Resolves the component lazily if it was not found in Awake or was cleared.
        /// </summary>
        public ResourceReference Refe {
            get {
                if (_refe == null) _refe = GetComponent<ResourceReference>();
                return _refe;
            }

            set {
                _refe = value;
            }
        }

        /// <summary>
        /// Position updates before the authority check, so copies without authority still track
        /// their transform; only the authoritative or offline instance runs physics, water and
        /// death logic.
        /// </summary>
        protected virtual void FixedUpdate() {
            if(GetComponent<NetworkIdentity>() == null) {
                gameObject.AddComponent<NetworkIdentity>();
            }

            Position = transform.position;

            if (CustomNetworkManager.IsClient || CustomNetworkManager.IsServer) { 
                if (!hasAuthority) return;
            }

            RecalculatePositionUpdate();

            if (rigidbody == null) {
                return;
            }

            // Example: with scale 1.5 and WaterLevel 0, the unit counts as above water once y is
            // greater than -0.5.
            IsAboveWaterLevel = Position.y + Scale / 3f > WaterLevel;

            ApplyGravity();

            // Food does nothing more when dead, a Crab is pushed down and other units drift
            // upward. The unit breaks when health falls below -70% of max (below -0.434 for max
            // 0.62) or when it reaches the surface.
            if (Dead) {
                if (this is Food) return;

                if (this is Crab) rigidbody.AddForce(Vector3.down, ForceMode.Acceleration);
                else rigidbody.velocity += Vector3.up * Time.deltaTime * .25f;

                if (_health < -MaxHealth * 0.7f || IsAboveWaterLevel) {
                    // A client sends the break request as a command so that the server runs
                    // BreakIntoMeat.
                    if (CustomNetworkManager.IsClient) {
                        CallCmdBreakIntoMeat();
                    } else {
                        BreakIntoMeat();
                    }
                }
            }
        }

        [Command]
        void CmdBreakIntoMeat() {
            BreakIntoMeat();
        }

        public void CallCmdBreakIntoMeat() {
            SendCommand("CmdBreakIntoMeat");
        }

        /// <summary>
        /// In Halloween mode the unit is simply removed. Otherwise meat is spawned until the
        /// remaining experience value is 0.01 or less: each piece is chosen by GetMeatName from
        /// what remains, and its BonusValue is subtracted, so large values yield big pieces first.
        /// All pieces share one random id and the source type, and they are passed to
        /// onDestroyToFood before removal.
        /// </summary>
        public virtual void BreakIntoMeat() {
            if (Gameplay.GM == Gameplay.Mode.Halloween) {
                Remove();
                return;
            }

            bool isPoisonous = IsPoisonous;
            var v = GetExpValue();
            var list = new List<Food>();
            // Random.Range with integers excludes the upper bound, so the suffix is 1 to 5; volume
            // and audible distance grow with scale.
            var clip = Monosingleton<Audiomanager>.Instance.PlaySoundEffectMixer("meat_on_break_0" + UnityEngine.Random.Range(1, 6), Position, 0.5f + Scale, false, "fish_attack");
            clip.maxDistance = 6f + (Scale * 5f);
            var originalRandomId = UnityEngine.Random.Range(0, 9999999);
            while (v > 0.01) {
                var level = "Meat4";
                level = GetMeatName(v, level);
                var generateMeat =
                    Instantiate(Resources.Load("Food/Meat/" + level), transform.position + Forward * UnityEngine.Random.Range(-Scale, Scale), Quaternion.identity) as GameObject;
                var meat = generateMeat.GetComponent<Meat>();
                v -= meat.BonusValue;
                list.Add(meat);

                if (CustomNetworkManager.IsServer) {
                    // The server spawns each piece with client authority given to the local client
                    // connection.
                    NetworkServer.SpawnWithClientAuthority(meat.gameObject, CustomNetworkManager.ServerToLocalClientConnection);
                }

                if (meat) {
                    if(isPoisonous) {
                        meat.GetComponentInChildren<MeshRenderer>().sharedMaterial = MaterialManager.Instance.PosionFoodMaterial;
                    }
                    meat.OriginalFishRandomId = originalRandomId;
                    meat.OriginalFishType = GetType();
                }
            }
            OnDestroyToFood(list);
            Remove();
        }

        protected void OnDestroyToFood(List<Food> v) {
            if (onDestroyToFood != null) onDestroyToFood(v);
        }

        /// <summary>
        /// Thresholds are checked in ascending order, so the last match wins: 30 gives Meat1, 6
        /// gives Meat3, and 3 returns the passed default unchanged.
        /// </summary>
        protected virtual string GetMeatName(float value, string level) {
            if (value > 5)
                level = "Meat3";
            if (value > 8)
                level = "Meat2";
            if (value > 25)
                level = "Meat1";
            if (value > 70)
                level = "BigMeat";
			return level;
        }

        /// <summary>
        /// The base is EXTRAFOODVALUE, plus 0.25 on Normal or 0.5 on Hard, times 15. Survival mode
        /// multiplies by scale³; other modes multiply by scale² × scale clamped to 0.2–2.5. On Hard
        /// at scale 4, Survival gives 1440 and the others give 900.
        /// </summary>
        public virtual float GetExpValue() {
            var value = 1f * EXTRAFOODVALUE;
            if (Gameplay.Diff == Gameplay.Difficult.Normal) {
                value += .25f;
            }
            if (Gameplay.Diff == Gameplay.Difficult.Hard) {
                value += .5f;
            }
            if (Gameplay.GM == Gameplay.Mode.Survival) {
                return Scale * Scale * Scale * 15 * value;
            }
            return Scale * Scale * Mathf.Clamp(Scale, 0.2f, 2.5f) * 15 * value;
        }

        /// <summary>
        /// Mirrors the CanBeEaten field.
        /// </summary>
        public bool canBeEaten {
            get {
                return CanBeEaten;
            }

            set {
                CanBeEaten = value;
            }
        }

        public bool Enabled {
            // Unity's overloaded null comparison makes a destroyed component report false here.
            get { return this != null && enabled; }
            set { enabled = value; }
        }

        public virtual bool IsPoisonous { get { return false; } }

        public Rigidbody GetRigidbody {
            get {
				return rigidbody;

            }
        }

        public float GetScale {
            get {
                return Scale;
            }

            set {
                Scale = value;

            }
        }

        /// <summary>
        /// Adds a downward velocity change of 0.5 every physics step while above water.
        /// </summary>
        protected virtual void ApplyGravity() {
            if (IsAboveWaterLevel && rigidbody != null) rigidbody.AddForce(Vector3.down / 2f, ForceMode.VelocityChange);
        }

        /// <summary>
        /// Uses local rotation, which is relative to the map root that Start sets as parent.
        /// </summary>
        protected virtual void RecalculatePositionUpdate() {
            var rotation = transform.localRotation;
            Forward = rotation * Vector3.forward;
            Upward = rotation * Vector3.up;
        }

        protected virtual void Update() {
        }

        protected virtual void LateUpdate() {
        }

        /// <summary>
        /// The setter clamps the new scale, but OnGrow receives the unclamped delta.
        /// </summary>
        public virtual void Grow(float damage) {
            var deltaScale = damage;
            Scale = _scale + deltaScale;
            if (OnGrow != null) OnGrow(deltaScale);
        }

        /// <summary>
        /// Time and attacker are recorded before damage is applied. Damage is clamped to 0 through
        /// twice MaxHealth, so negative damage never heals; with max 0.62, a damage of 5 becomes
        /// 1.24, and OnTakeDamage receives that clamped amount.
        /// </summary>
        public virtual void TakeDamage(float damage, LivingEntity attacker, LivingEntity.DamageType damageType = LivingEntity.DamageType.Normal) {
            lastDamageTime = Time.unscaledTime;
            LastDamage = attacker;
            damage = Mathf.Clamp(damage, 0, MaxHealth * 2);
            Health -= damage;
            if (OnTakeDamage != null) OnTakeDamage(damage, attacker, damageType);
        }

        /// <summary>
        /// The coroutine runs on the Map, so the delay continues independently of this object, and
        /// the null check covers a unit destroyed in the meantime.
        /// </summary>
        public void DestroySelf(float time) {
            Map.Instance.StartCoroutine(_destroy(this, time));
        }

        private static IEnumerator _destroy(ActiveThing at, float time) {
            yield return new WaitForSeconds(time);
            if (at != null) at.Remove();
        }

        [Command(channel = Channels.DefaultUnreliable)]
        public void CmdEvent(NetworkIdentity caster, NetworkIdentity target, ThingAction.Type type) {
            if (caster == null || target == null) return;
            CallRpcEvent(caster, target, type);
        }

        public void CallCmdEvent(NetworkIdentity caster, NetworkIdentity target, ThingAction.Type type) {
            SendCommand("CmdEvent", caster, target, type);
        }

        public void CallRpcEvent(NetworkIdentity caster, NetworkIdentity target, ThingAction.Type type) {
            SendRPC("RpcEvent", caster, target, type);
        }

        [ClientRpc(channel = Channels.DefaultUnreliable)]
        void RpcEvent(NetworkIdentity caster, NetworkIdentity target, ThingAction.Type type) {
            if (caster == null || target == null) return;

            if (type == ThingAction.Type.Bite) {
                caster.GetComponent<LivingEntity>().AttemptToBite(target.GetComponent<ActiveThing>(), Vector3.zero);
            }

            if (type == ThingAction.Type.Eat) {
                caster.GetComponent<LivingEntity>().AttemptToEat(target.GetComponent<ActiveThing>());
            }

            if (type == ThingAction.Type.Devour) {
                caster.GetComponent<LivingEntity>().AttemptToDevour(target.GetComponent<ActiveThing>());
            }

            if (type == ThingAction.Type.Punch) {
                caster.GetComponent<LivingEntity>().AttemptToPunch(target.GetComponent<ActiveThing>(), Vector3.zero);
            }

            if (type == ThingAction.Type.Swing) {
                caster.GetComponent<LivingEntity>().AttemptToPunch(target.GetComponent<ActiveThing>(), Vector3.zero);
            }
        }

        /// <summary>
        /// Remove skips Map.Remove while the ID is still -1.
        /// </summary>
        public int ID = -1;

        /// <summary>
        /// Clients only unregister. Otherwise a living entity is marked dead and its OnDeath is
        /// raised, then the GameObject is destroyed; the Dead check stops OnDeath from firing again
        /// when OnDestroy calls Remove a second time.
        /// </summary>
        public void Remove() {

            if (Map.Instance && ID != -1) {
                Map.Instance.Remove(this);
            }

            if (CustomNetworkManager.IsClient) {
                return;
            }

            var v = this as LivingEntity;

            if (v != null && !v.Dead) {
                v.Dead = true;
                if (v.OnDeath != null) v.OnDeath();
            }

            if (gameObject != null) {
                Destroy(gameObject);
            }
        }

        protected virtual void OnDestroy() {
            // Limited to play mode so that editor teardown does not call Map.
            if (Application.isPlaying) {
                Remove();
            }
        }

        private ResourceReference _refe;

        public bool CanBeEaten = true;

        /// <summary>
        /// Base multiplier for GetExpValue, and therefore for how much meat a unit yields.
        /// </summary>
        public float EXTRAFOODVALUE = 1f;

        /// <summary>
        /// Ensures the Scale setter adds only one SoundCollider.
        /// </summary>
        private bool _addedSoundCollider;

        public bool IsSuperStatic;

        public Action<LivingEntity> OnGotBitten;
    }
}
