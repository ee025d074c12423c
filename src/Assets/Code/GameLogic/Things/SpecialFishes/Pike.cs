/*
 * Defines a predator fish that hunts by first turning slowly to line up on a point where its
 * target is predicted to be. Once it is close, aligned and rested, it lunges at a sprint. A
 * one-second timer ends the hunt if the lunge has not bitten the target. The lunge state lives in
 * goingIn and the pending timer in c, and StartHunting resets the lunge. The file also holds rules
 * for eating and fearing other pike of different size, Halloween-mode fallbacks, and an extended
 * fin and blend-shape animation used when the model has the extra clips.
 */
using System;
using Assets.Code.Libaries.Generic;
using Assets.Code.Things;
using DigitalSalmon;
using DigitalSalmon.Extensions;
using UnityEngine;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class Pike : Predator
    {
        /// <summary>
        /// True once the lunge has started. It is cleared only by StartHunting.
        /// </summary>
        private bool goingIn;
        private bool finishing;
        /// <summary>
        /// Holds the pending one-second give-up timer, so that at most one timer is queued at a
        /// time.
        /// </summary>
        private Coroutine c;

        [SerializeField] private SkinnedMeshRenderer _renderer;
        [SerializeField] Transform[] _sideFins;

        public static HarmonicMotion.DampenedSpringMotionParams Params = DigitalSalmon.HarmonicMotion.CalcDampedSpringMotionParams(0.2f, 10);
        float _breathingDelta;
        float _turnDelta;
        float _turnVelocity;

        bool _hasExtendedAnimation;

        public override void StartHunting(IEatable t)
        {
            base.StartHunting(t);
            goingIn = false;
        }

        public override bool CanEatThisTing(ActiveThing thing)
        {
            // A pike eats another pike only if it can see it and the other is more than 0.3
            // smaller. For example, 1.0 against own 1.4 gives -0.4, which is below -0.3, so it can
            // eat.
            if (thing is Pike)
                return CheckVisibilityRaycast(thing) && thing.Scale - Scale < -0.3f;
            
            return base.CanEatThisTing(thing);
        }

        public override bool ShouldGetScared(LivingEntity other)
        {
            if (UI.Settings.Gameplay.GM == UI.Settings.Gameplay.Mode.Halloween)
                return false;

            // This mirrors the eating rule, so a pike flees another pike that is more than 0.3
            // larger.
            if (other is Pike)
                return other.Scale - Scale > 0.3f;
            
            return base.ShouldGetScared(other);
        }

        protected override void EatTarget()
        {
            if (UI.Settings.Gameplay.GM == UI.Settings.Gameplay.Mode.Halloween) {
                base.EatTarget();
                return;
            }

            if (TargetToEat != null && TargetToEat.GetRigidbody != null) {

                // On a Chance(3) roll the pike checks line of sight, and it drops a target it
                // cannot see.
                if (Chance(3) && !CheckVisibilityRaycast(TargetToEat)) {
                    StopHunting(TargetToEat);
                    return;
                }

                // Aims at where the target will be half a second from now, based on its rigidbody
                // velocity.
                var dirToEat = TargetToEat.Position + TargetToEat.GetRigidbody.velocity * 0.5f - Position;
                var distanceToEat = dirToEat.magnitude;

                // Hands over to the base eating logic for food, for something already bitten into,
                // or for anything closer than twice its own scale.
                if (TargetToEat is ActiveThing && (TargetToEat is Food || BittenInto == TargetToEat as ActiveThing || distanceToEat < 2 * Scale)) {
                    // A mother-of-player pike skips eating food on a Chance(95) roll and keeps
                    // chasing instead.
                    if (!(IsMotherOfPlayer && TargetToEat is Food && Chance(95))) {
                        base.EatTarget();
                        return;
                    }
                }
                
                var ang = Vector3.Angle(Forward, dirToEat);

                // Approach phase, used when far or more than 5° off. It turns at a third of its
                // fixed rotation speed and never sprints.
                if (distanceToEat > 5 + 3 * Scale || ang > 5) {
                    IsSprinting = false;
                    if (Chance(50))
                        IsSwimming = distanceToEat > 5 && ang < 30;
                        else if (ang > 30)
                            IsSwimming = false;

                    if (Chance(50) || ang > 5)
                        TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(dirToEat, Vector3.up), FixedRoatationSpeed() / 3f);
                }

                // The lunge starts only within 5 + 3·Scale, with Energy above 0.9, when not
                // already lunging, and within 5° of the aim.
                if (distanceToEat < 5 + 3 * Scale && Energy > 0.9f && !goingIn && ang < 5) {
                    goingIn = true;
                    TargetRotation = Quaternion.LookRotation(dirToEat, Vector3.up);

                    if (c == null)
                        c = RunOnUnity.RunDelayed(1, () =>
                        {
                            // The `this != null` check uses Unity's destroyed-object test, because
                            // the delayed callback can run after the pike is gone.
                            if (this != null && TargetToEat != null && BittenInto != TargetToEat)
                                StopHunting(TargetToEat);
                            // Clearing c lets a later lunge queue a new timer.
                            c = null;
                        });
                }

                if (goingIn) {
                    // During the lunge the lead grows with distance. At a distance of 10 it adds
                    // the full velocity, and at 5 it adds half.
                    dirToEat = TargetToEat.Position + TargetToEat.GetRigidbody.velocity / 10 * distanceToEat - Position;

                    if (Action == null || (!Action.gameObject.activeSelf && BittenInto == null)) {
                        Cast(DamageAction, true);
                        Cast(DamageAction, false);
                    }

                    TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(dirToEat, Upward), FixedRoatationSpeed() * 3);
                    IsSprinting = true;
                    IsSwimming = true;
                }

                // Once the target is inside the eater's volume, the damage action is cast with
                // false.
                if (_eater.thingsIn.Contains(TargetToEat) && Action != null)
                    Cast(DamageAction, false);
            }
        }

        protected override void Start() {
            base.Start();
            // The extended animation is used only when the model has a "SwimForward" clip.
            if (Animation["SwimForward"] != null) {
                _hasExtendedAnimation = true;
                Animation["SwimForward"].layer = 2;
                Animation["SwimRight"].layer = 2;
                Animation["SwimLeft"].layer = 2;

                for (int i = 0; i < _sideFins.Length; i++) {
                    // Passing false for recursive mixes only the fin transforms themselves and not
                    // their children.
                    Animation["SwimForward"].AddMixingTransform(_sideFins[i], false);
                    Animation["SwimRight"].AddMixingTransform(_sideFins[i], false);
                    Animation["SwimLeft"].AddMixingTransform(_sideFins[i], false);
                }
            }
        }

        protected override void UpdateSwimAnim() {
            if (!_hasExtendedAnimation) {
                base.UpdateSwimAnim();
                return;
            }
           
                Animation.Blend("Idle", 1f);
            var forwardDirection = TargetRotation * Vector3.forward;
            var forwardCordinator = Vector3.Dot(forwardDirection, transform.right);

            // As a worked case, forwardCordinator 0.1 gives SwimRight 0.5, SwimLeft -0.5 and
            // SwimForward 4.5. The weight on the opposite side goes negative.
            Animation.Blend("SwimRight", forwardCordinator * 5f);
            Animation.Blend("SwimLeft", -forwardCordinator * 5f);
            Animation.Blend("SwimForward", 5 - Mathf.Abs(forwardCordinator) * 5f);

                _renderer.SetBlendShapeWeight(0, 100f - _turnDelta * 100f);
                _renderer.SetBlendShapeWeight(1, Mathf.PingPong(Time.time + _breathingDelta, 1f) * 100f);
                _breathingDelta += (1 - Energy) * Time.deltaTime * 5;
                // This is the same spring-driven turn value as the base fish uses, but here it
                // only starts following steering above a Magnitude of 3.
                HarmonicMotion.Calculate(ref _turnDelta, ref _turnVelocity, Magnitude > 3 ? Mathf.Clamp01(Mathf.Abs(forwardCordinator * 15f)) : 1f, Params);
        }

        #region Unity / Unet Wrapper Funcs

        public override bool OnSerialize(UnityEngine.Networking.NetworkWriter writer, bool forceAll) {
            bool rtnValue = base.OnSerialize(writer, forceAll);

            return rtnValue;
        }

        public override void OnDeserialize(UnityEngine.Networking.NetworkReader reader, bool initialState) {
            base.OnDeserialize(reader, initialState);
        }

        private void UNetVersion() {
        }

        #endregion
    }
}
