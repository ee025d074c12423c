/*
 * A punch action for an ActiveThing. In networked play only the owner with authority runs the
 * physics step. That step lunges the thing forward in the middle of the swing. Once the swing is
 * long enough, it strikes the eligible things in its eater once each, then closes the mouth.
 * LateUpdate opens the mouth and advances Progress by the attack speed. It also tints the local
 * player's teeth sprites. reset clears the per-punch state so the same component can punch again.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Networking;
using System;
using Assets.Code.GameLogic.Things.Crabs;
using Assets.Code.GameLogic.Things.SpecialFishes;

namespace Assets.Code.GameLogic.Things.Actions
{
    public class Punch : ThingAction
    {
        public tk2dSprite TopTeeth;
        public tk2dSprite BottomTeeth;
        /// <summary>
        /// Things already struck by this punch, so none is hit twice; reset empties it.
        /// </summary>
        List<ActiveThing> damagedThings = new List<ActiveThing>();
        /// <summary>
        /// Set by the first frame that lands a hit; after that no further frame of this punch
        /// strikes.
        /// </summary>
        bool Damaged = false;
        private bool _somethingIn;
        /// <summary>
        /// The setter only stores a changed value and has no other effect.
        /// </summary>
        private bool SomethingIn
        {
            get
            {
                return _somethingIn;
            }
            set
            {
                if (_somethingIn != value)
                {
                    _somethingIn = value;

                }
            }
        }
        public override void reset()
        {
            base.reset();
            Damaged = false;
            damagedThings.Clear();            
            _somethingIn = false;
        }
        protected override void FixedUpdate()
        {
            if (CustomNetworkManager.IsClient || CustomNetworkManager.IsServer)
            {
                // Copies without authority skip the whole step, base update included.
                if (!Thing.hasAuthority)
                {

                    return;
                }
            }
            base.FixedUpdate();
            List<IEatable> things = Thing._eater.thingsIn;
            SomethingIn = things.Count > 0;
            // While Progress is between 0.55 and 0.65, the thing gets a forward velocity change of
            // 3/Progress each physics step, for example 5 at Progress 0.6.
            if (Progress > .55f && Progress < .65f)
            {
                Thing.rigidbody.AddRelativeForce(Vector3.forward * 3 / Progress, ForceMode.VelocityChange);
            }
            // The strike threshold shrinks as attack speed grows: with _minimalLenght 1 and
            // AttackSpeed 2, hits start once _lenght reaches 0.25.
            if (_continue && !Damaged && _lenght >= _minimalLenght / 2 / Thing.AttackSpeed)
            {
                if (things.Count > 0)
                {
                    bool flag = false;
                    foreach (IEatable thi in things)
                    {
                        ActiveThing thing = thi as ActiveThing;
                        // Null entries cannot be removed while the list is being iterated, so they
                        // are only flagged here and cleared after the loop.
                        if (thi == null) flag = true;
                        else
                        {
                            if (thing == null) { continue; }
                            // Crabs of the same colour do not hit each other.
                            if (Thing is RedCrab && thing is RedCrab) continue;
                            if (Thing is GreenCrab && thing is GreenCrab) continue;
                            if (Thing is EvilCrab && thing is EvilCrab) continue;
                            if (thing is EggSphere)
                            {
                                EggSphere es = thing as EggSphere;
                                // Eggs that would hatch into this thing's kind, or into this
                                // baby's adult kind, are skipped.
                                if (Thing is Baby && (Thing as Baby).AdultFish.GetType() == es.ToHatchAdultType) continue;
                                if (es.ToHatchAdultType == Thing.GetType()) continue;
                            }
                            if (thing is Baby)
                            {
                                var baby = thing as Baby;
                                if (baby.AdultFish.GetType() == Thing.GetType()) continue;
                            }
                            if (thing.GetType() == Thing.GetType()) continue;
                            if (damagedThings.Contains(thing)) continue;
                            // The punch needs the target's rigidbody, so targets without one are
                            // passed over.
                            if (thing.rigidbody == null) continue;
                            try
                            {
                                // In networked play the hit is sent as a command carrying both
                                // network identities. Otherwise it is applied directly when the
                                // legacy Network is idle or both sides have authority.
                                if (CustomNetworkManager.IsClient || CustomNetworkManager.IsServer)
                                {
                                    Thing.CallCmdEvent(Thing.GetComponent<NetworkIdentity>(), thing.GetComponent<NetworkIdentity>(), Type.Punch);
                                }
                                else if (!(Network.isClient || Network.isServer) ||( Thing.hasAuthority && thing.hasAuthority))
                                    Thing.AttemptToPunch(thing, Thing.rigidbody.velocity);
                            }
                            catch (Exception e)
                            {
                                // A failing hit is only logged, so the target is still marked as
                                // struck below.
                                Debug.LogException(e);
                            }
                            // All eligible targets in this same frame are still hit, because the
                            // loop keeps running after this flag is set.
                            Damaged = true;
                            damagedThings.Add(thing);
                        }
                    }
                    if (flag) Thing._eater.thingsIn.RemoveAll(thing => thing == null);
                }
                if (Damaged)
                {
                    // After a hit the mouth closes and _lenght drops back to half of
                    // _minimalLenght.
                    Thing.OpenMouth = false;
                    _lenght = _minimalLenght / 2;                    
                    Thing.OpenMouthAnim = 0;
                }
            }
        }
        protected override void Setup()
        {
            base.Setup();
            // Starting a punch makes every living entity in view confront the puncher.
            foreach (ActiveThing t in Thing.View.thingsIn)
            {

                LivingEntity living = t as LivingEntity;
                if (living != null) living.Confront(Thing);
            }
        }
        protected override void LateUpdate()
        {
       
                // Each frame the rotation is set a quarter of the way from the thing's current
                // rotation toward its target rotation.
                transform.rotation = Quaternion.Lerp(Thing.transform.rotation, Thing.TargetRotation, .25f);
        
            base.LateUpdate();
            float speed = Time.deltaTime * Thing.AttackSpeed * Thing.AttackSpeedMultiplier;
            // The opening phase runs while the mouth animation is under 0.48. The clamp to 0.49
            // means one step past 0.48 moves the action into the closing branch on the next frame.
            if (Thing.OpenMouthAnim < .48f)
            {
                Thing.OpenMouth = true;
                Progress += speed;
                Thing.OpenMouthAnim += speed;
                // Anger rises by 0.5 per frame, capped at 1.
                Thing.Anger = Mathf.Clamp01(Thing.Anger + .5f);
                Thing.Focus -= Time.deltaTime * 10;
                Thing.OpenMouthAnim = Mathf.Clamp(Thing.OpenMouthAnim, 0, .49f);
            }
            else if (_continue)
            {
                Thing.OpenMouth = false;
                Thing.OpenMouthAnim += speed;                
                Progress += speed;
            }
            // Only the local player's teeth are tinted.
            if (Thing.IsMyPlayer)
            {
                Color col = TopTeeth.color;
                // The teeth fade toward invisible near the start and end of the swing (Progress
                // under 0.05 or over 0.95), and toward 0.5 alpha otherwise.
                col.a = Mathf.Lerp(col.a, (Progress > .95 || Progress < .05f) ? 0 : .5f, Time.deltaTime * 3);
                col.b = _somethingIn ? 0 : 1;
                // With something in the eater, the teeth lose their blue channel and are shown at
                // a fixed 0.5 alpha.
                if (_somethingIn) col.a = .5f;
                TopTeeth.color = col;
                BottomTeeth.color = col;
            }
        }
        protected override void OnDisable()
        {
            base.OnDisable();
            // Resetting the animation here keeps a disabled punch from leaving the mouth open.
            Thing.OpenMouthAnim = 0;
        }
    }
}
