/*
 * Defines a predator fish that keeps creeping forward when idle, backs away facing larger threats,
 * and attacks from the side or from behind larger prey rather than head-on. EatTarget sets the
 * rotation, swim, sprint and damage or consume actions on each call. It first turns in place until
 * the target is ahead. It then aims at an offset point from GetAttackPosition, and along the way
 * it may give up on random rolls or on blocked sight. Escape and FixedUpdate share GoVector:
 * Escape may set it to back, and FixedUpdate resets it to forward outside the Attacking state.
 */
using Assets.Code.Libaries.Generic;
using Assets.Code.Things;
using Assets.Code.Things.Foods;
using DigitalSalmon;
using DigitalSalmon.Extensions;
using UnityEngine;
using UnityEngine.Scripting;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class Placoderm : Predator
    {
        protected override void OnAttemptToSwim()
        {
            base.OnAttemptToSwim();
            // Even when not swimming, the fish gets a small forward acceleration of
            // 25·FixedDeltaTime, scaled down by Slow.
            if (!IsSwimming)
                rigidbody.AddRelativeForce(Vector3.forward * 0.05f * FixedDeltaTime() * 500f * (1 - Slow), ForceMode.Acceleration);
        }

        protected override void RandomMovement(float ACTION = 1)
        {
            base.RandomMovement(ACTION);
            // After each random movement step, a Chance(30) roll stops the swimming.
            if (Chance(30))
                IsSwimming = false;
        }

        protected override void RotateToTargetFree()
        {
            base.RotateToTargetFree();
            // Adds an extra pull toward TargetRotation each frame, with a lerp factor of
            // Time.deltaTime, on top of whatever the base rotation does.
            rigidbody.MoveRotation(Quaternion.Lerp(rigidbody.rotation, TargetRotation, Time.deltaTime));
        }

        protected override void Escape()
        {
            // When the threat is larger, the fish backs away while facing it, and it casts the
            // damage action on and off on separate Chance(25) rolls. Otherwise it escapes forward
            // using the base logic.
            if (TargetToEscape.Scale > Scale)
            {
                GoVector = Vector3.back;
                IsSwimming = true;

                if (Chance(25))
                    Cast(DamageAction, true);
                if (Chance(25))
                    Cast(DamageAction, false);
                IsSprinting = false;
                // Turns 10% of the remaining way toward the threat on each call.
                TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.LookRotation(TargetToEscape.Position - Position, transform.up), 0.1f);
            } else
            {
                GoVector = Vector3.forward;
                base.Escape();
            }
        }

        protected override void FixedUpdate() {
            base.FixedUpdate();
            // Undoes the Vector3.back that Escape sets, once the state is no longer Attacking.
            if(state != State.Attacking)
                GoVector = Vector3.forward;
        }

        protected override void EatTarget()
        {
            if (TargetToEat != null)
            {
                Vector3 targetVectorDirection = TargetToEat.Position - Position;
                float directionDot = Vector3.Dot(Forward, targetVectorDirection.normalized);

                // A dot product above 0.7 means the target is within about 45.6° of straight
                // ahead. Outside that cone the fish stops and only turns toward the target.
                if (directionDot > 0.7f)
                {
                    if (Energy > 0.9f)
                        IsSprinting = true;
                } else
                {
                    TargetRotation = Quaternion.LookRotation(targetVectorDirection, Vector3.up);
                    IsSwimming = false;
                    IsSprinting = false;
                    return;
                }

                // For a living target that is not dead, the aim becomes the offset vector from
                // GetAttackPosition with f set to 0.
                if ((TargetToEat is LivingEntity) && !(TargetToEat as LivingEntity).Dead)
                    targetVectorDirection = GetAttackPosition(0);

                var distanceToTarget = targetVectorDirection.magnitude;

                // When chasing the player's own fish, the predator may give up on a Chance(5) roll
                // at Normal difficulty or below, or on a Chance(3) roll at Hard.
                if (PlayerController.Instance != null && PlayerController.Instance.CurrentLivingEntity == TargetToEat) {
                    if (UI.Settings.Gameplay.Instance.Difficulty <= UI.Settings.Gameplay.Difficult.Normal) {
                        if (Chance(5)) {
                            StopHunting(TargetToEat);
                            return;
                        }
                    } else if (UI.Settings.Gameplay.Instance.Difficulty == UI.Settings.Gameplay.Difficult.Hard) {
                        if (Chance(3)) {
                            StopHunting(TargetToEat);
                            return;
                        }
                    }
                }

                var food = TargetToEat as Food;

                //check visibility
                RaycastHit h;
                // On a Chance(10) roll it casts a ray against the vision-blocking layers. Any hit
                // before the target makes it give up.
                if (Chance(10) && Physics.Raycast(new Ray(Position, targetVectorDirection.normalized), out h, distanceToTarget, (int)AutoSerializedAsset<GameConfig>.Asset.BlockVisionLayerMask))
                {
                    StopHunting(TargetToEat);
                    return;
                }

                bool isFacingMouthAtTarget = true;
                // For non-food prey larger than two thirds of its own scale and farther than four
                // times the prey's scale, it aims 2 prey-scales to the side or behind instead.
                // While doing that it does not count as facing the prey with its mouth.
                if (food == null && TargetToEat.GetScale > Scale * 0.66f && distanceToTarget > TargetToEat.GetScale * 4)
                {
                    targetVectorDirection = GetAttackPosition(2);
                    isFacingMouthAtTarget = false;
                }

                    TargetRotation = Quaternion.LookRotation(targetVectorDirection, Vector3.up);
                    var ang = Vector3.Angle(Forward, targetVectorDirection);
                    // It swims only while the aim lies in the front hemisphere, within 90°.
                    IsSwimming = ang < 90;

                    isFacingMouthAtTarget = isFacingMouthAtTarget && IsSwimming;
                    // A target can be eaten whole if it can be swallowed whole, if it is
                    // SimpleFood or a PassiveFloater, or if it is Food flagged as suckable.
                    // Survival mode checks the survival-specific flag.
                    bool canBeEaten = CanBeSwallowedWhole(TargetToEat as ActiveThing)
                        || (TargetToEat is SimpleFood || TargetToEat is PassiveFloater || (food != null && (UI.Settings.Gameplay.GM == UI.Settings.Gameplay.Mode.Survival ? food.CanBeSuckedInSurvival : food.CanBeSuckedIn)));

                    // The attack is considered only when the fish is within 15° of its aim or
                    // closer than 3·Scale.
                    if (ang < 15 || distanceToTarget < Scale * 3)
                    {
                        if (Energy > 0.5f && isFacingMouthAtTarget)
                            IsSprinting = true;
                        if (!isFacingMouthAtTarget)
                            IsSprinting = false;

                        if (distanceToTarget <= 5 * Scale && isFacingMouthAtTarget)
                        {
                            // While it is latched onto something, only food can start a new
                            // action.
                            if ((BittenInto == null) || food != null)
                            {
                                if (Action == null || (!Action.gameObject.activeSelf))
                                {
                                    // Swallowable targets get the consume action, and others get
                                    // the damage action. In both cases the other action is cast
                                    // with false.
                                    if (canBeEaten)
                                    {
                                        Cast(DamageAction, false);
                                        Cast(ConsumeAction, true);
                                    }
                                    else
                                    {
                                        Cast(DamageAction, true);
                                        Cast(ConsumeAction, false);
                                    }
                                }
                            else
                                    if (_eater.thingsIn.Contains(TargetToEat) || Chance(20))
                                    {
                                        // With an action already active, both actions are cast
                                        // with false once the target is inside the eater, or on a
                                        // Chance(20) roll.
                                        Cast(DamageAction, false);
                                        Cast(ConsumeAction, false);
                                    }
                            }
                        }
                    }
            } else
            {
                // With no target, it casts the damage action with false and moves randomly.
                Cast(DamageAction, false);
                RandomMovement();
            }
        }

        /// <summary>
        /// Returns a vector from this fish to a point beside or behind the target. It does not
        /// return a world position. The vector is zero when the target is not an ActiveThing.
        /// </summary>
        private Vector3 GetAttackPosition(float f)
        {
            var attackable = TargetToEat as ActiveThing;
            var pos = Vector3.zero;
            if(attackable) {

                // True when this fish's forward is nearer the target's backward than its forward,
                // which means the two roughly face each other. In that case it aims at a flank.
                if(Vector3.Distance(Forward, attackable.Forward) > Vector3.Distance(Forward, -attackable.Forward)) {
                    var rgh = attackable.transform.right;
                    // When heading along the target's right axis, it aims f scales toward the
                    // target's left. This is the side it is approaching from.
                    if (Vector3.Distance(Forward, rgh) < Vector3.Distance(Forward, -rgh))
                        pos = TargetToEat.Position - f * rgh * attackable.Scale - Position;
                    else
                        pos = TargetToEat.Position + f * rgh * attackable.Scale - Position;
                }
                else
                {
                    if (TargetToEat is LivingEntity)
                        f -= (TargetToEat as LivingEntity).Magnitude * 0.3f;
                    pos = TargetToEat.Position - f * attackable.Forward * attackable.Scale - Position;
                }
            }

            return pos;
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
