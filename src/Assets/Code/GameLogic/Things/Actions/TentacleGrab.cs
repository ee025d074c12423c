/*
 * Drives a squid's tentacle grab: the action charges while a prepare animation plays, lunges
 * backward on release, and grabs things inside the eater volume once enough time has passed. It
 * follows the same frame flow as the swing, with LateUpdate advancing the mouth animation and
 * Progress and FixedUpdate picking targets. Unlike the swing it applies no type filtering, so any
 * ActiveThing with a rigidbody in Thing._eater.thingsIn can be grabbed.
 */
using Assets.Code.GameLogic.Things.SpecialFishes;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System;

namespace Assets.Code.GameLogic.Things.Actions {
    public class TentacleGrab : ThingAction {
        private bool Damaged = false;
        private List<ActiveThing> damagedThings = new List<ActiveThing>();
        bool _somethingIn = false;

        bool SomethingIn {
            get {
                return _somethingIn;
            }
            set {
                if (_somethingIn != value) {
                    _somethingIn = value;
                }
            }
        }

        /// <summary>
        /// Cast once in Setup with "as", so it stays null when the owner is not a Squid.
        /// </summary>
        Squid squid { get; set; }

        override protected void Setup() {
            base.Setup();

            squid = Thing as Squid;
        }


        public override void reset() {
            base.reset();
            Damaged = false;
            damagedThings.Clear();
            _somethingIn = false;
        }

        /// <summary>
        /// Only the call that ends charging rewinds the attack clip and applies a velocity change
        /// of Scale * 3 against local forward, for example 6 units per second at Scale 2; later
        /// calls only set _continue again.
        /// </summary>
        public override void Continue() {
            if (!_continue) {
                squid.Animation["TentacleAttack"].time = 0;
                squid.rigidbody.AddRelativeForce(-Vector3.forward * Thing.Scale * 3, ForceMode.VelocityChange);
            }
            base.Continue();
        }

        override protected void FixedUpdate() {
            if (CustomNetworkManager.IsClient || CustomNetworkManager.IsServer) {
                if (!Thing.hasAuthority) {
                    return;
                }
            }
            base.FixedUpdate();

            var collection = Thing._eater.thingsIn;

            SomethingIn = collection.Count > 0;

            if (_continue) {
                if (!Damaged) {
                    // Uses the same threshold as the swing, _minimalLenght / 2 / AttackSpeed,
                    // which gives 0.375 s at the default 0.75 and speed 1.
                    if (_lenght >= _minimalLenght / 2 / Thing.AttackSpeed) {
                        if (collection.Count > 0) {
                            bool hadErr = false;
                            foreach (var item in collection) {
                                var thing = item as ActiveThing;
                                // Null entries are flagged here and removed once enumeration ends.
                                if (item == null) {
                                    hadErr = true;
                                } else {
                                    if (thing == null) {
                                        continue;
                                    }
                                    if (damagedThings.Contains(thing)) {
                                        continue;
                                    }

                                    if (thing.rigidbody == null) {
                                        continue;
                                    }

                                    try {
                                        if (CustomNetworkManager.IsClient || CustomNetworkManager.IsServer) {
                                            squid.CallCmdEvent(Thing.GetComponent<NetworkIdentity>(), thing.GetComponent<NetworkIdentity>(), ThingAction.Type.TentacleGrab);
                                        } else {
                                            // An offline grab uses the owner's current velocity.
                                            squid.AttemptToTentacleGrab(thing, Thing.rigidbody.velocity);
                                        }
                                    } catch (Exception exc) {
                                        // A failed grab is logged and still recorded, so the
                                        // target is not retried during this charge.
                                        UnityEngine.Debug.LogException(exc);
                                    }
                                    Damaged = true;
                                    damagedThings.Add(thing);
                                }
                            }
                            if (hadErr) {
                                Thing._eater.thingsIn.RemoveAll(thing => thing == null);
                            }
                        }
                    }
                }

                if (Damaged) {
                    Thing.OpenMouth = false;
                    _lenght = _minimalLenght / 2;
                    // Zeroing OpenMouthAnim makes the next LateUpdate see a value below 0.5, so
                    // the open branch runs again and Progress keeps rising at AttackSpeed until it
                    // passes 1 and triggers reset.
                    Thing.OpenMouthAnim = 0;
                }
            }
        }

        override protected void LateUpdate() {
            base.LateUpdate();
            Thing.OpenMouth = Thing.OpenMouthAnim < 0.5 ? true : false;

            float increase = Time.deltaTime * Thing.AttackSpeed;


            // While charging, the prepare clip fades in over 1.7 s at a third of attack speed and
            // the attack clip fades out. After release the blends stay unchanged until the hit
            // threshold, and then the attack clip plays at AttackSpeed and takes over within 0.1
            // s.
            if (!_continue) {
                Thing.Animation["TentacleAttack-Prepare"].speed = Thing.AttackSpeed / 3;
                Thing.Animation.Blend("TentacleAttack-Prepare", 1, 1.7f);
                Thing.Animation.Blend("TentacleAttack", 0, 0.5f);
            } else if (_lenght >= _minimalLenght / 2 / Thing.AttackSpeed) {
                Thing.Animation["TentacleAttack"].speed = Thing.AttackSpeed;
                Thing.Animation.Blend("TentacleAttack-Prepare", 0, 0.3f);
                Thing.Animation.Blend("TentacleAttack", 1, 0.1f);
            }
            // Same mouth timing as the swing: AttackSpeed per second while open, 2 per second once
            // released and past the midpoint, and frozen while charging past the midpoint.
            if (Thing.OpenMouth) {
                Progress += increase;
                Thing.OpenMouthAnim += increase;
                Thing.Anger = Mathf.Clamp01(Thing.Anger + 0.5f);
                Thing.Focus -= Time.deltaTime * 10;
            } else {
                if (_continue) {
                    Progress += Time.deltaTime * 2;
                    Thing.OpenMouthAnim += Time.deltaTime * 2;
                }
            }
            Thing.OpenMouthAnim = Mathf.Clamp01(Thing.OpenMouthAnim);
        }
    }
}
