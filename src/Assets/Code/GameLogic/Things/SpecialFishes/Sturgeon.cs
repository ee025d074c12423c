/*
 * A fish that only eats what it can swallow whole. It hunts visible food and drifts toward it
 * slowly, but for other prey within 3 units it commits to a sprinting lunge with lead aim. If that
 * lunge has not bitten within 2 seconds, it gives up. Damaging SwampHiddenFood switches on a
 * ground-filtering state, shown by the EatGround clip and particles until a random roll ends it.
 * How often final bites are tried depends on difficulty.
 */
using System.Collections.Generic;
using Assets.Code.GameLogic.Things.Actions;
using Assets.Code.GameLogic.UI.Settings;
using Assets.Code.GameLogic.Things.Foods;
using Assets.Code.Generic;
using Assets.Code.Libaries;
using Assets.Code.Things;
using UnityEngine;

namespace  Assets.Code.GameLogic.Things.SpecialFishes
{
    public class Sturgeon : Fish
    {
        /// <summary>
        /// Set when it commits to a lunge; cleared only by StartHunting, so one lunge is tried per
        /// hunt.
        /// </summary>
        private bool goingIn;
        private bool finishing;
        /// <summary>
        /// The pending give-up timer; while it is non-null, no second timer is scheduled.
        /// </summary>
        private Coroutine c;
        public List<ParticleSystem> FilteringParticleSystems; 
        public bool IsCloseToTerrain;
        public bool IsFiltering;

        

        protected override void Start()
        {
            base.Start();
            // The EatGround clip on layer 1 only moves the eater's parent bone, so it overlays
            // swimming.
            Animation["EatGround"].AddMixingTransform(_eater.transform.parent); 
            Animation["EatGround"].layer = 1;
        }

        public override void StartHunting(IEatable t)
        {
            base.StartHunting(t);
            goingIn = false;
        }

        public override bool CanEatThisTing(ActiveThing thing)
        {
            // Both checks must pass: swallowable whole, and allowed by the base rules.
            return CanBeSwallowedWhole(thing) && base.CanEatThisTing(thing);
        }

        protected override void RandomMovement(float ACTION = 1)
        {
            base.RandomMovement(ACTION);
            // There is a 5% chance per roam step to go from idle to seeking food.
            if (Chance(5f) && state == State.Idle)
            {
                state = State.SeekingFood;
            } 
              
            // When merely roaming away from terrain, pitch moves halfway toward 10 degrees,
            // keeping yaw and roll.
            if (state != State.Killing && state != State.SeekingFood && !IsCloseToTerrain)
            {
                Vector3 euler = TargetRotation.eulerAngles;
                TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.Euler(10f, euler.y, euler.z), 0.5f);
            } 

        }

        protected override void DoIdle()
        { 
            IsSprinting = false;
            RandomMovement();
            // Order matters: the later rolls override the earlier ones, so the final 5% stop roll
            // wins even after low energy or the Activity roll.
            if (Energy < 0.5f)
            {
                IsSwimming = false;
            }
            if (Chance(2f*Activity))
            {
                IsSwimming = true;
            }
            if (Chance(5f))
            {
                IsSwimming = false;
            }
        }

        protected override void UpdateSwimAnim()
        {
            base.UpdateSwimAnim();
            // Filtering only shows at MediumDetail and ends on a 1% roll per update. Particles
            // only start at HighDetail, and the else branch stops them, including after a detail
            // drop.
            if (IsFiltering && MediumDetail)
            {
                if (Random.value < 0.01f)
                {
                    IsFiltering = false;
                }
                Animation.Blend("EatGround", 1f);
                for (int i = 0; i < FilteringParticleSystems.Count; i++)
                {
                    if (FilteringParticleSystems[i].isStopped && HighDetail)
                    {
                        FilteringParticleSystems[i].Play();
                    }
                }
            }
            else
            {
                Animation.Blend("EatGround", 0f);
                for (int i = 0; i < FilteringParticleSystems.Count; i++)
                {
                    if (FilteringParticleSystems[i].isPlaying)
                    {
                        FilteringParticleSystems[i].Stop();
                    } 
                }
            }
        }

       

        protected override void FixedUpdate()
        {

            base.FixedUpdate();
            

            // In a networked session only the instance with authority continues.
            if ((CustomNetworkManager.IsClient || CustomNetworkManager.IsServer))
            {
                if (!this.hasAuthority)
                {
                    return;
                }
            }
            if (Dead)
            {
                return;
            }
        }

        protected override void DodgeObtacle()
        {
            // Idle gives a 10% chance and 40 degrees, seeking 40% and 65, and killing 2% and 20.
            float chance = 10f;
            float angle = 40f;
            if (state == State.SeekingFood)
            {
                chance += 30f;
                angle += 25f;
            } 
            else if (state == State.Killing)
            {
                chance -= 8f;
                angle -= 20f;
            }
            if (Chance(chance))
            {
                RaycastHit hit;
                float dist = 1.5f*Scale + 1f + Magnitude;
                if (state == State.Killing && TargetToEat != null)
                {
                    // While killing, the ray stops at 90% of the distance to the target, short of
                    // the target's position.
                    dist = Vector3.Distance(Position, TargetToEat.Position)*0.9f;
                }
                // The ray is tilted upward by 0.3 of Upward.
                if (Physics.Raycast( new Ray(Position, Forward + Upward*0.3f),
                    out hit, dist, 256 ) )
                {
                    Vector3 normal = hit.normal;
                    TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(normal, Vector3.up), angle); 
                    TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(normal, Vector3.down), angle); 
                } 
            }
        }

        protected override void FindFoodDM()
        {
            for (int i = 0; i < View.thingsIn.Count; i++)
            {
                // Only Food counts. A preferred-type match is hunted at once, before the Sardine,
                // plate and line-of-sight filters below.
                var thing = View.thingsIn[i] as Food;
                if (thing == null)
                {
                    continue;
                }
                if (thing.GetType() == PrefFoodType)
                {
                    StartHunting(thing);
                    break;
                }
                if (thing is Sardine && !thing.Dead)
                {
                    continue;
                }
                if (thing.Skin == SkinType.Plate && Mouth != MouthType.Beak)
                {
                    continue;
                }
                Vector3 delta = thing.Position - Position;
                float mag = delta.magnitude;
                RaycastHit hit;
                // Items whose line of sight is blocked within 80% of the distance are skipped; the
                // first item left is hunted.
                if (Physics.Raycast(new Ray(Position, delta.normalized), out hit, mag * 0.8f,
                    GameConfig.Asset.BlockVisionLayerMask)) continue;
                StartHunting(thing);
                break;
            }
        }

        /// <summary>
        /// An empty override means the base long-distance search never runs for this fish.
        /// </summary>
        protected override void SeekFoodLongDistance()
        {
        }

        protected override void EatTarget()
        {
            if (TargetToEat != null && TargetToEat.GetRigidbody != null)
            {

                // Food, simple food or an already bitten target is handled with the slow approach.
                if (TargetToEat is SimpleFood || TargetToEat is Food || BittenInto == TargetToEat)
                {
                    EatTargetChilling();
                    return;
                }
                Vector3 delta = TargetToEat.Position - Position;
                float mag = delta.magnitude;

                float currentangle = Vector3.Angle(Forward, TargetToEat.Position - Position);
                // When the target is farther than 3 units or more than 30 degrees off, it stops
                // sprinting. It swims on a 60% roll and turns on a 50% roll at a fifth of its turn
                // speed.
                if (mag > 3f || currentangle > 30f)
                {
                    IsSprinting = false;
                    IsSwimming = Chance(60f);

                    if (Chance(50f))
                    {
                        TargetRotation = Quaternion.RotateTowards(TargetRotation,  Quaternion.LookRotation(delta, Vector3.up), FixedRoatationSpeed()/5f);
                    }
                }
                if (mag < 3f && Energy > 0.9f && !goingIn)
                {
                    goingIn = true;
                    // After 2 s without biting the target, the hunt stops. The Unity null check
                    // covers a destroyed fish.
                    if (c == null)
                    c = RunOnUnity.RunDelayed(2f, () =>
                    {
                        if (this != null && TargetToEat != null && BittenInto != TargetToEat)
                        {
                            StopHunting(TargetToEat);
                        }
                        c = null;
                    });
                }
                if (goingIn)
                {
                    if (Action == null || (!Action.gameObject.activeSelf && BittenInto == null))
                    {
                        Cast(ConsumeAction, true);
                    }
                    // Lead aim: 3 units away with the target moving 5 units/s gives 5*3/15 = 1
                    // unit of lead.
                    TargetRotation = Quaternion.RotateTowards(TargetRotation,  Quaternion.LookRotation(delta + TargetToEat.GetRigidbody.velocity*mag/15f, Upward), FixedRoatationSpeed());
                    IsSprinting = true;
                    IsSwimming = true;
                }
                // Once the target is inside the eater trigger, the consume cast is turned off.
                if (_eater.thingsIn.Contains(TargetToEat) && Action != null)
                {
                    Cast(ConsumeAction, false);
                }
            }
        }

        public override void DealDamage(ActiveThing thing, float damage, DamageType type = DamageType.Normal)
        {
            base.DealDamage(thing, damage, type);
            // Damage to SwampHiddenFood switches on the filtering visuals.
            if (thing is SwampHiddenFood)
            {
                IsFiltering = true;
            }
        }

        private void EatTargetChilling()
        {
            if (TargetToEat == null)
            { 
                return;
            }
            IsSprinting = false;
            Vector3 delta = TargetToEat.Position - Position;
            float mag = delta.magnitude;
            // delta is not normalized, so this compares |Forward|·distance·cos(angle) with 0.9.
            // Close targets therefore stop swimming even straight ahead.
            if (Vector3.Dot(Forward, delta) < 0.9f)
            { 
                IsSwimming = false;
            }
            else
            {
                if (mag > Scale)
                {
                    IsSwimming = true; 
                } 
            }
            var food = TargetToEat as Food;
            RaycastHit hit;
            // There is a 1% chance per call to test line of sight, ending the hunt if it is
            // blocked.
            if (Chance(1f) && Physics.Raycast(new Ray(Position, delta.normalized), out hit, mag * 0.8f,
                GameConfig.Asset.BlockVisionLayerMask))
            {
                StopHunting(TargetToEat);
                return;
            }
            float currentangle = Vector3.Angle(Forward, delta);
            TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(delta, Vector3.up),
                RoatationSpeed());
            FinalEatingBehaviour(food, mag, currentangle, 35f);
        }

        protected override void FinalEatingBehaviour(Food food, float distance, float currentAngle, float attackangle)
        {
            var inrangeeat = Action != null && Action.gameObject.activeSelf;
            // A target counts as one to consume if it can be swallowed whole, is simple food or a
            // floater, or is food that can be sucked in under the current mode.
            var isgonnaconsume = CanBeSwallowedWhole(TargetToEat as ActiveThing) || TargetToEat is SimpleFood || TargetToEat is PassiveFloater || (food != null && (Gameplay.GM == Gameplay.Mode.Survival ? food.CanBeSuckedInSurvival : food.CanBeSuckedIn)); 
            if (IsMotherOfPlayer)
            {
                // Random.Range(0,100) > 90 passes for 91..99, a 9% chance to bite instead of
                // swallow.
                if (Random.Range(0, 100) > 90)
                {
                    isgonnaconsume = false;
                }
            }
            float chance = 100f;
            // Easy gives 50 of 0..99 rolls, Normal 66, other levels every roll.
            if (Gameplay.Diff == Gameplay.Difficult.Easy)
            {
                chance *= 0.5f;
            }
            else if (Gameplay.Diff == Gameplay.Difficult.Normal)
            {
                chance *= 0.66f;
            }
            if (Random.Range(0, 100) < chance)
            {
                // Within 2.3*Scale and under 70 degrees, or on a 10% roll, it tries to start an
                // action.
                if (distance < 2.3f * Scale)
                {
                    if (currentAngle < attackangle * 2f || Chance(10f))
                    {
                        if (!inrangeeat && Chance(60f * AttackSpeed * Skill))
                        {
                            if (isgonnaconsume)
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
                        else if (_eater.thingsIn.Contains(TargetToEat) || Chance(40f))
                        {
                            Cast(DamageAction, false);
                            Cast(ConsumeAction, false);
                        }

                    }
                }
                // While an action is active and the target is inside the eater, both actions are
                // turned off.
                if (inrangeeat && _eater.thingsIn.Contains(TargetToEat))
                {
                    Cast(DamageAction, false);
                    Cast(ConsumeAction, false);
                }
            }
        }
    }

}
