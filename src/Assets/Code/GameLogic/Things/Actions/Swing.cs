/*
 * Drives a swing attack for the owning LivingEntity. LateUpdate advances a mouth-open animation
 * each frame, and FixedUpdate hits eligible things inside the eater volume once the attack is
 * released and enough time has passed. Each hit goes out either as a network command or straight
 * to the PirateCrab swing routine. Damaged and damagedThings carry over between frames until the
 * base reset runs, which happens when Progress passes 1.
 */
using Assets.Code.GameLogic.Things.Crabs;
using Assets.Code.GameLogic.Things.SpecialFishes;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System;

namespace Assets.Code.GameLogic.Things.Actions {
    public class Swing : ThingAction {
        /// <summary>
        /// Set by the first hit; it stops later frames from searching for targets until reset,
        /// though the loop that sets it still finishes the current frame's list.
        /// </summary>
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
        /// Clears the per-swing hit state on top of the base rewind and deactivation, so the next
        /// swing can hit the same targets again.
        /// </summary>
        public override void reset() {
            base.reset();
            Damaged = false;
            damagedThings.Clear();
            _somethingIn = false;
        }

        override protected void FixedUpdate() {
            // With networking active only the copy with authority runs hit detection; offline play
            // always runs it.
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
                    // The hit window opens once _lenght reaches half the minimal length divided by
                    // attack speed: with _minimalLenght 0.75 and AttackSpeed 1.5 that is 0.75 / 2
                    // / 1.5 = 0.25 s.
                    if (_lenght >= _minimalLenght / 2 / Thing.AttackSpeed) {
                        if (collection.Count > 0) {
                            bool hadErr = false;
                            // The loop does not stop at the first hit, so every eligible thing in
                            // the eater during this tick is struck.
                            foreach (var item in collection) {
                                var thing = item as ActiveThing;
                                // Null entries cannot be removed while the list is being
                                // enumerated, so they are flagged and purged after the loop.
                                if (item == null) {
                                    hadErr = true;
                                } else {
                                    if (thing == null) {
                                        continue;
                                    }
                                    if (Thing is RedCrab && thing is RedCrab) {
                                        continue;
                                    }
                                    if (Thing is GreenCrab && thing is GreenCrab) {
                                        continue;
                                    }
                                    if (Thing is EvilCrab && thing is EvilCrab) {
                                        continue;
                                    }

                                    // Eggs that would hatch into the swinger's own type, or into a
                                    // swinging baby's adult type, are spared.
                                    if (thing is EggSphere) {
                                        var egg = thing as EggSphere;
                                        if (Thing is Baby && (Thing as Baby).AdultFish.GetType() == egg.ToHatchAdultType) {
                                            continue;
                                        }
                                        if (egg.ToHatchAdultType == Thing.GetType()) {
                                            continue;
                                        }
                                    }

                                    if (thing is Baby) {
                                        var baby = thing as Baby;
                                        if (baby.AdultFish.GetType() == Thing.GetType()) {
                                            continue;
                                        }
                                    }

                                    // Compares exact runtime types, so a subclass of the swinger's
                                    // type still counts as a different type and can be hit.
                                    if (thing.GetType() == Thing.GetType()) {
                                        continue;
                                    }

                                    if (damagedThings.Contains(thing)) {
                                        continue;
                                    }

                                    // Things without a rigidbody are skipped.
                                    if (thing.rigidbody == null) {
                                        continue;
                                    }

                                    try {
                                        if (CustomNetworkManager.IsClient || CustomNetworkManager.IsServer) {
                                            // Networked hits are sent as a command carrying both
                                            // NetworkIdentity components; offline the owner is
                                            // cast to PirateCrab and swings directly with its own
                                            // velocity.
                                            Thing.CallCmdEvent(Thing.GetComponent<NetworkIdentity>(), thing.GetComponent<NetworkIdentity>(), ThingAction.Type.Swing);
                                        } else {
                                            (Thing as PirateCrab).AttemptToSwing(thing, Thing.rigidbody.velocity);
                                        }
                                    } catch (Exception exc) {
                                        // A failed hit is logged, but the target is still recorded
                                        // as damaged, so it is not retried during this swing.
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

                // After a hit the mouth is marked closed and _lenght is pinned each tick to half
                // the minimal length, 0.375 s for the default 0.75.
                if (Damaged) {
                    Thing.OpenMouth = false;
                    _lenght = _minimalLenght / 2;
                }
            }
        }

        /// <summary>
        /// Runs only on the first Thing assignment and makes each LivingEntity currently in the
        /// owner's view confront the owner.
        /// </summary>
        override protected void Setup() {
            base.Setup();

            foreach (ActiveThing item in Thing.View.thingsIn) {
                LivingEntity life = item as LivingEntity;
                if (life != null) {
                    life.Confront(Thing);
                }
            }
        }

        override protected void LateUpdate() {
            base.LateUpdate();
            // The mouth counts as open while the animation is in its first half, below 0.5.
            Thing.OpenMouth = Thing.OpenMouthAnim < 0.5 ? true : false;

            float increase = Time.deltaTime * Thing.AttackSpeed;
            // The opening half advances at AttackSpeed per second, raises Anger by 0.5 each frame
            // and drains Focus by 10 per second; with AttackSpeed 1, going from 0 to 0.5 takes 0.5
            // s.
            if (Thing.OpenMouth) {
                Progress += increase;
                Thing.OpenMouthAnim += increase;
                Thing.Anger = Mathf.Clamp01(Thing.Anger + 0.5f);
                Thing.Focus -= Time.deltaTime * 10;
            } else {
                // While charging, the closing half stays frozen. After Continue it plays at a
                // fixed 2 per second, so going from 0.5 to 1 takes 0.25 s.
                if (_continue) {
                    Progress += Time.deltaTime * 2;
                    Thing.OpenMouthAnim += Time.deltaTime * 2;
                }
            }
            Thing.OpenMouthAnim = Mathf.Clamp01(Thing.OpenMouthAnim);
        }

        override protected void OnDisable() {
            base.OnDisable();
            // Leaves the mouth fully closed whenever the action is disabled, reset included.
            Thing.OpenMouthAnim = 0;
        }
    }
}
