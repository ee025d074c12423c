/*
 * Klej predator that uses the base predator eating logic for targets it can suck in, and a
 * lunge-and-bite approach for all other targets. A target counts as suckable if it can be
 * swallowed whole, is a SimpleFood or PassiveFloater, or is Food flagged as suckable for the
 * current mode. In a lunge, the Klej closes to within 4 units and 15 degrees with high energy,
 * sets goingIn, and schedules a one-second callback that drops the target unless it is bitten
 * into. While goingIn, it leads the moving target and sprints with the damage action cast.
 * FinalEatingBehaviour then decides when to turn the damage and consume actions on or off, and
 * holds position once the target is bitten.
 */
using Assets.Code.GameLogic.UI.Settings;
using Assets.Code.Things.Extensions;
using Assets.Code.Things.Foods;
using UnityEngine;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class Klej : Predator
    {
        /// <summary>
        /// Set when a lunge starts; cleared only by the delayed callback.
        /// </summary>
        private bool goingIn;
        private bool finishing;
        /// <summary>
        /// Handle of the pending one-second callback, or null when none is pending. This keeps at
        /// most one callback scheduled.
        /// </summary>
        private Coroutine c;

        protected override void DoIdle()
        {
            base.DoIdle();
            // Idling also calls Cast with false for the damage action.
            Cast(DamageAction, false);
        }

        protected override void DecisionEatingBehaviour(float currentAngle, float attackangle, float distance,
            Vector3 differenceVector)
        {
            // Targets without a rigidbody are ignored, because the lunge reads their velocity.
            if (TargetToEat.GetRigidbody == null)
                return;
            var food = TargetToEat as Assets.Code.Things.Food;
            // The same suckable rule appears in FinalEatingBehaviour, so both must change
            // together.
            var shouldBeSucked = CanBeSwallowedWhole(TargetToEat as ActiveThing) || TargetToEat is SimpleFood || 
                TargetToEat is PassiveFloater || food != null && (Gameplay.GM == Gameplay.Mode.Survival ? food.CanBeSuckedInSurvival : food.CanBeSuckedIn);
            if (shouldBeSucked)
            {
                base.DecisionEatingBehaviour(currentAngle, attackangle, distance, differenceVector);
            }
            else
            {
                // Approach phase. With no sprint, it swims only while beyond 4 units and turns up
                // to 15 degrees toward the target. It always turns when off by more than 15
                // degrees, and otherwise only when Chance(50) passes.
                if (distance > 4f || currentAngle > 15f)
                {
                    IsSprinting = false;
                    IsSwimming = distance > 4f;
                    if (Chance(50f) || currentAngle > 15f)
                        TargetRotation = Quaternion.RotateTowards(TargetRotation,
                            Quaternion.LookRotation(differenceVector, Vector3.up), 15f);
                }
                else if (Energy > 0.899999976158142 && !goingIn)
                {
                    goingIn = true;
                    TargetRotation = Quaternion.LookRotation(differenceVector, Vector3.up);
                    // The callback checks this != null because the Klej may be destroyed within
                    // the second. It abandons the target unless it is biting it, then allows a new
                    // lunge.
                    if (c == null)
                        c = RunOnUnity.RunDelayed(1f, () =>
                          {
                              if (this != null && TargetToEat != null && BittenInto != TargetToEat)
                                  StopHunting(TargetToEat);
                              goingIn = false;
                              c = null;
                          });
                }

                if (goingIn)
                {
                    // Aim leads the target by velocity / 10 * distance; at distance 3 and speed 2,
                    // the aim point is 0.6 ahead of the target.
                    differenceVector = TargetToEat.Position + TargetToEat.GetRigidbody.velocity / 10f * distance -
                                       Position;
                    // The damage action is cast when none exists, or when its object is inactive
                    // and nothing is bitten yet.
                    if (Action == null || (!Action.gameObject.activeSelf && BittenInto == null))
                        Cast(DamageAction);
                    TargetRotation = Quaternion.RotateTowards(TargetRotation,
                        Quaternion.LookRotation(differenceVector, Vector3.up), FixedRoatationSpeed() * 3f);
                    IsSprinting = true;
                    IsSwimming = true;
                }
            }
            
        }

        protected override void FinalEatingBehaviour(Assets.Code.Things.Food food, float distance, float currentAngle, float attackangle)
        {
            bool isNomming = Action != null && Action.gameObject.activeSelf;
            var isShouldBeSucked = CanBeSwallowedWhole(TargetToEat as ActiveThing) || TargetToEat is SimpleFood || TargetToEat is PassiveFloater ||
                                   food != null && (Gameplay.GM == Gameplay.Mode.Survival
                                       ? food.CanBeSuckedInSurvival
                                       : food.CanBeSuckedIn);
            bool isGettingBitten = false;
            if (isShouldBeSucked)
            {
                base.FinalEatingBehaviour(food, distance, currentAngle, attackangle);
                return;
            }
            else if (TargetToEat is ActiveThing)
            {
                isGettingBitten = BittenInto == TargetToEat as ActiveThing;
            }
            if (!isGettingBitten)
            {
                // Within 2.5 * Scale it sprints if Energy is above 0.7. Within 1.5 * Scale it acts
                // when inside twice the attack angle, or when Chance(10) passes.
                if (distance < 2.5 * (double) Scale)
                {
                    if (Energy > 0.7f)
                        IsSprinting = true;
                    if (distance < 1.5 * (double) Scale && (currentAngle < (double) attackangle * 2 || this.Chance(10f)))
                    {
                        // The attack roll scales with AttackSpeed * Skill. If the roll fails, both
                        // actions are cast off once the target is inside the eater or Chance(20)
                        // passes.
                        if (!isNomming && this.Chance(40f * AttackSpeed * Skill))
                        {
                            if (isShouldBeSucked)
                            {
                                this.Cast(DamageAction, false);
                                this.Cast(ConsumeAction);
                            }
                            else
                            {
                                this.Cast(DamageAction);
                                this.Cast(ConsumeAction, false);
                            }
                        }
                        else if (_eater.thingsIn.Contains(TargetToEat) || this.Chance(20f))
                        {
                            this.Cast(DamageAction, false);
                            this.Cast(ConsumeAction, false);
                        }
                    }
                }

                // Once the action is active and the target is inside the eater, both actions are
                // switched off.
                if (isNomming && _eater.thingsIn.Contains(TargetToEat))
                {
                    this.Cast(DamageAction, false);
                    this.Cast(ConsumeAction, false);
                }
            }
            else
            {
                // While the target is bitten it stops moving, and occasionally recasts damage
                // (Chance 10), moves randomly (Chance 20) or dodges (Chance 10).
                IsSprinting = false;
                IsSwimming = false;
                if (this.Chance(10f))
                    this.Cast(DamageAction);
                if (this.Chance(20f))
                    this.RandomMovement();
                if (!this.Chance(10f))
                    return;
                this.DodgeObtacle();
            }
        }
    }
}
