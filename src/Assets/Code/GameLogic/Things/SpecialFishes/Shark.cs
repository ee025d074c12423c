/*
 * Shark is a Predator with its own movement and attack loop. It keeps drifting forward when not
 * swimming, turns more slowly the larger it is, and takes the first edible living thing in view
 * when the base search finds nothing. Each EatTarget step may give up at random or when sight is
 * blocked. It then aims, chooses a light or heavy approach by relative size and distance, and at
 * biting range casts either the consume or the damage action.
 */
using Assets.Code.GameLogic.Things.Foods;
using Assets.Code.GameLogic.UI.Settings;
using Assets.Code.Things;
using Assets.Code.Things.Foods;
using DigitalSalmon;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class Shark : Predator
    {
        
        #region Bring it

        protected override void OnAttemptToSwim()
        {
            base.OnAttemptToSwim();
            // Even when not swimming, a small forward acceleration is applied, scaled by (1 −
            // Slow). At Slow 1 there is no push.
            if(!IsSwimming)
            {
                GoVector = Vector3.forward;
                rigidbody.AddRelativeForce(Vector3.forward * 0.1f * FixedDeltaTime() * 100 * (1 - Slow), ForceMode.Acceleration);
            }
        }

        protected override void RotateToTargetFree()
        {
            base.RotateToTargetFree();
            if(state == State.Killing || state == State.Idle)
            {
                // The rate is 2 × deltaTime ÷ clamp(_scale², 0.5, 3). _scale 1 gives 2 × dt,
                // _scale 2 is clamped to 3 and gives about 0.67 × dt, and the smallest sharks are
                // capped at 4 × dt.
                rigidbody.MoveRotation(Quaternion.Lerp(rigidbody.rotation, TargetRotation, Time.deltaTime * 2 / Mathf.Clamp(_scale * _scale, 0.5f, 3)));
            }
        }

        protected override void RandomMovement(float ACTION = 1)
        {
            base.RandomMovement(ACTION);
            // After each random move there is a Chance(30) of stopping swimming, which leaves only
            // the forward drift from OnAttemptToSwim.
            if(Chance(30))
            {
                IsSwimming = false;
            }
        }

        protected override void FindTargetToEat()
        {
            base.FindTargetToEat();
            // Runs only when the Predator search found nothing. The first edible entity in View
            // order is taken, not the most valuable one.
            if(TargetToEat == null)
            {
                for(int i = 0; i < View.thingsIn.Count; i++)
                {
                    LivingEntity ent = View.thingsIn[i] as LivingEntity;
                    if(CanEatThisTing(ent))
                    {

                        StartHunting(ent);
                        return;
                    }
                }
            }
        }

        protected override void EatTarget()
        {
            if(TargetToEat != null)
            {
                Vector3 dir = TargetToEat.Position - Position;
                if(TargetToEat is LivingEntity && !(TargetToEat as LivingEntity).Dead)
                {
                    dir = GetAttackPosition(0, TargetToEat);
                }
                float magnitude = dir.magnitude;
                // Chance(3) on each call drops the hunt, so long chases end on their own.
                if(Chance(3))
                {
                    StopHunting(TargetToEat);
                    return;
                }

                Food foodTarget = TargetToEat as Food;

                RaycastHit hit;
                // With Chance(5), a ray along the attack direction up to the target's distance
                // tests the vision-blocking layers, and the hunt is dropped if anything is in the
                // way.
                if(Chance(5) && Physics.Raycast(new Ray(Position, dir.normalized), out hit, magnitude, AutoSerializedAsset<GameConfig>.Asset.BlockVisionLayerMask))
                {
                    StopHunting(TargetToEat);
                    return;
                }

                // This is the forward projection of the raw offset, not a cosine, so it grows with
                // distance. The thresholds 0.5 and 0.8 below therefore compare distances ahead.
                float angle360 = Vector3.Dot(Forward, TargetToEat.Position - Position);

                bool LightAttack = true;

                // Heavy approach: for a non-food target over 0.66 × this Scale that is farther
                // than 3 + 2 × its scale. For example, a Scale 3 shark against a scale 2.5 target
                // beyond 8 units aims through GetAttackPosition(2) and stops sprinting.
                if(foodTarget == null && TargetToEat.GetScale > Scale * 0.66f && magnitude > 3 + TargetToEat.GetScale * 2)
                {
                    dir = GetAttackPosition(2, TargetToEat);
                    LightAttack = false;
                }

                TargetRotation = Quaternion.LookRotation(dir + Forward * 0.001f, Vector3.up);

                IsSwimming = angle360 > 0.5f;
                if(angle360 > 0.8f || magnitude < 3 + Scale * 1.5f)
                {
                    if(Energy > 0.85f && LightAttack)
                    {
                        IsSprinting = true;
                    }
                    if(!LightAttack)
                    {
                        IsSprinting = false;
                    }

                    // Food is handled at any distance; other targets only within 1.5 × Scale.
                    if(magnitude <= 1.5f * Scale || foodTarget != null )
                    {

                        if(BittenInto == null || foodTarget != null)
                        {
                            if(Action == null || !Action.gameObject.activeSelf)
                            {
                                // Consume is used for things swallowable whole, passive floaters,
                                // or food that can be sucked in, with Survival mode using its own
                                // flag. Otherwise the shark bites with the damage action.
                                if(CanBeSwallowedWhole(TargetToEat as ActiveThing) || TargetToEat is PassiveFloater || (foodTarget!=null && (Gameplay.GM==Gameplay.Mode.Survival? foodTarget.CanBeSuckedInSurvival: foodTarget.CanBeSuckedIn)))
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
                            {
                                // While an action object is active and the target is already
                                // inside the eater, both actions are cast with false.
                                if(_eater.thingsIn.Contains(TargetToEat))
                                {
                                    Cast(DamageAction, false);
                                    Cast(ConsumeAction, false);
                                }
                            }
                        }
                    }

                }
            }
            else
            {
                Cast(DamageAction, false);
                RandomMovement();
            }
        }

        /// <summary>
        /// Returns the plain offset to the target and ignores f here. Overrides can use f, which is
        /// 0 for a live target and 2 for the heavy approach.
        /// </summary>
        protected virtual Vector3 GetAttackPosition(float f, IEatable targetToEat)
        {
            ActiveThing at = targetToEat as ActiveThing;
            return targetToEat.Position - Position;
        }

        #endregion

        #region UNET
        private void UNetVersion() {}

        /// <summary>
        /// No shark state is written, so the base result is returned.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool flgRet = false;
            bool flg = base.OnSerialize(writer, forceAll);
            return flgRet | flg;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
        }
        #endregion
    }
}
