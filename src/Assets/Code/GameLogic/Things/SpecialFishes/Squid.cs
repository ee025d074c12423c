/*
 * A tentacled predator whose thrust direction is the sign of GoVector.z, so it can swim nose-first
 * or tail-first; torque steers it toward TargetRotation. AttemptToTentacleGrab makes a joint to
 * the prey through ActionUtils and hands over RandomVectors by ref. While that joint holds a body,
 * Update aims each FABRIK chain at those victim-local points and fades it in once it is within
 * reach. Every 0.75 s it then pulls the victim closer and deals damage added up per touching
 * tentacle. EatTarget picks between the damage and consume actions from the angle, the distance
 * and how the target compares in size.
 */
using Assets.Code.Generic;
using Assets.Code.Things;
using Assets.Code.GameLogic.Things.Actions;
using Assets.Code.GameLogic.Things.Foods;
using Assets.Code.GameLogic.UI.Settings;
using Assets.Code.Libaries;
using RootMotion.FinalIK;
using UnityEngine;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class Squid : Predator
    {
        public Transform MidTentacleTargetL;
        public Transform MidTentacleTargetR;
        public Transform LowTentacleTargetL;
        public Transform LowTentacleTargetR;
        public Transform TopTentacleTarget;

        public Transform TopTentacleTargetL;

        public Transform TopTentacleTargetR;

        public Transform MouthTransform;

        /// <summary>
        /// One FABRIK chain per tentacle; index i also reads RandomVectors[i], so RandomVectors
        /// must be at least as long as IKs.
        /// </summary>
        public FABRIK[]  IKs;

        /// <summary>
        /// Seconds left until the next tentacle damage tick; it only counts down while a grab is
        /// held.
        /// </summary>
        private float DmgDelay;
        public Vector3[] RandomVectors = new Vector3[7];

        protected override void Start()
        {
            base.Start();
            // Layer 1 plays the attack clips over the swim and idle blends, at AttackSpeed/3, e.g.
            // AttackSpeed 1.5 gives speed 0.5.
            Animation["TentacleAttack"].layer = 1;
            Animation["TentacleAttack"].speed = AttackSpeed/3f;

            Animation["TentacleAttack-Prepare"].layer = 1;
            Animation["TentacleAttack-Prepare"].speed = AttackSpeed/3f;
            for (int i = 0; i < IKs.Length; i++)
            {
                // Mixing transforms limit both attack clips to the tentacle chains, so the body
                // keeps its swim animation.
                Animation["TentacleAttack"].AddMixingTransform(IKs[i].transform);
                Animation["TentacleAttack-Prepare"].AddMixingTransform(IKs[i].transform);
            }
        }

        protected override void RandomMovement(float ACTION = 1)
        {
            base.RandomMovement(ACTION);
            // There is a 70% chance of swimming on each roam step.
            IsSwimming = Chance(70f);
            Vector3 euler;
            // Above y = -30 the target heading gets a random pitch offset of 0 to -90 degrees and
            // a yaw offset of ±30. That is blended toward Home by 0.3 - RoamStrenght, clamped to
            // 0..1, so RoamStrenght 0.1 pulls 20% toward home. The result then moves halfway from
            // the current target.
            if (Position.y > -30f)
            {
            euler = TargetRotation.eulerAngles;
            TargetRotation = Quaternion.Lerp(TargetRotation,
                Quaternion.Lerp(Quaternion.Euler(new Vector3(euler.x + Random.Range(0f, -90f), euler.y + Random.Range(-30f, 30f), euler.z)), 
                Quaternion.LookRotation(Home - Position + Vector3.forward), (0.3f - RoamStrenght)), 0.5f);

            }
            if (Chance(3f))
            { 
                // Random.Range(0,100) yields 0..99, so only 91..99 choose forward. When a switch
                // happens it is forward 9% of the time and backward 91%.
                GoVector = Random.Range(0, 100)>90 ? Vector3.forward : -Vector3.forward;
            }
        }

        protected override void OnAttemptToSwim()
        {
            if (IsSwimming && !IsAboveWaterLevel)
            {
                
                // Sprinting multiplies thrust by 3*(0.33+Energy)*clamp(_scale, 0.7, 1.3). Energy
                // 0.5 at scale 1 gives about 2.5 times the thrust, and the whole boost is drained
                // from Energy.
                float boost = DragBoost*GlobalFishSpeed*CurrentSpeed*(IsSprinting ? 3f*(0.33f + Energy)*Mathf.Clamp(_scale, 0.7f, 1.3f) : 1f)*TotalSpeedModfier;
                if (IsSprinting)
                {
                    Energy -= boost;
                }
                // Swimming forward gets 66% of the thrust, so backing away is the faster gait.
                if(GoVector.z > 0.1)
                {
                    boost *= 0.66f;
                }

                // A relative force, so GoVector is taken in local space; VelocityChange ignores
                // mass, and Slow of 1 cancels it.
                rigidbody.AddRelativeForce(GoVector*boost*FixedDeltaTime()*500f*(1f - Slow), ForceMode.VelocityChange);
           
            }
        }

        protected override void RedirectVelocity()
        {
            // Each fixed step keeps (1 - 1.5dt) of the velocity and adds 1.5dt of the current
            // speed along ±forward. At dt 0.02 that is 97% old and 3% redirected, so the squid
            // slides into its facing without gaining speed.
            rigidbody.velocity = rigidbody.velocity*(1f - FixedDeltaTime()*1.5f) + (FixedDeltaTime()*1.5f)*(GoVector.z*transform.forward)*rigidbody.velocity.magnitude;
        }
       

        protected override void DodgeObtacle()
        {
            float chance = 10f;
            float angle = 30f;
            // Defaults are a 10% chance and 30 degrees; while seeking food, 20% and 55.
            if (state == State.SeekingFood)
            {
                chance += 10f;
                angle += 25f;
            } 
            if (Chance(chance))
            {
                RaycastHit hit;
                // The ray follows the direction of travel, backward when GoVector.z is negative.
                if ( Physics.Raycast( new Ray(Position, Forward*GoVector.z),
                    out hit, 1.5f*Scale + 1f + Magnitude, 256 ) )
                {
                    Vector3 normal = hit.normal;
                    // Multiplying the normal by GoVector.z makes a backing squid point its nose
                    // into the wall, so its tail, the side it moves toward, turns away.
                    TargetRotation = Quaternion.RotateTowards( TargetRotation, Quaternion.LookRotation( normal*GoVector.z, Vector3.up ), angle );
                    TargetRotation = Quaternion.RotateTowards( TargetRotation, Quaternion.LookRotation( normal*GoVector.z, Vector3.down ), angle );
                }
            }    
        }


        protected override void Update ()
        {
            base.Update();
            // A joint with a connected body means a tentacle grab is in progress.
            if (_joint != null && _joint.connectedBody != null)
            {
                // This points from the victim to the squid, so the impulse further down pulls the
                // victim toward the squid.
                Vector3 fwd = transform.position - _joint.connectedBody.transform.position;
                DmgDelay -= Time.deltaTime;
                float dmg = 0f;
                for (int i = 0; i < IKs.Length; i++)
                {
                    // Targets are victim-local offsets, so the tentacles follow the victim as it
                    // moves.
                    IKs[i].solver.target.position = _joint.connectedBody.transform.TransformPoint(RandomVectors[i]);
                    // Reach shrinks down the chain: at _scale 1 chain 0 needs 2.5 units and chain
                    // 3 needs 1.9.
                    bool cond = Vector3.Distance(IKs[i].transform.position, IKs[i].GetIKSolver().GetIKPosition()) <
                                (2.5f - i*0.2f)*_scale;
                    if (cond)
                    {
                        // The weight eases toward 0.9 at a rate of Time.deltaTime per frame rather
                        // than snapping on.
                        IKs[i].GetIKSolver().SetIKPositionWeight(Mathf.Lerp(IKs[i].GetIKSolver().GetIKPositionWeight(), .9f, 
                            Time.deltaTime)); 
                        if (DmgDelay < 0f)
                        {
                            // Each touching tentacle adds a seventh of the full damage, so seven
                            // in reach deal the whole CalculateDamage.
                            dmg += CalculateDamage(_scale)/7f;
                        }
                    }
                    else
                    {
                        IKs[i].GetIKSolver().SetIKPositionWeight(Mathf.Lerp(IKs[i].GetIKSolver().GetIKPositionWeight(), 0f, 
                            Time.deltaTime));  
                    }
                    // A solver is switched off once its weight falls below 0.01 and back on when
                    // it rises above.
                    IKs[i].enabled = IKs[i].GetIKSolver().GetIKPositionWeight() > 0.01f;
                }
                // The tick resets to 0.75 s, then pulls the victim with an impulse of 15*Scale.
                // The summed damage goes to BittenInto, so a tick with no tentacle in reach deals
                // 0.
                if (DmgDelay < 0f)
                {
                    DmgDelay = 0.75f;
                    _joint.connectedBody.AddForce(fwd.normalized*15f*Scale, ForceMode.Impulse);
                    DealDamage(BittenInto, dmg);
                }
            }
            else
            {
                // With no grab, every chain fades out and switches off.
                for (int i = 0; i < IKs.Length; i++)
                {
                    IKs[i].GetIKSolver().SetIKPositionWeight(Mathf.Lerp(IKs[i].GetIKSolver().GetIKPositionWeight(), 0f, 
                        Time.deltaTime));  
                    IKs[i].enabled = IKs[i].GetIKSolver().GetIKPositionWeight() > 0.01f;
                }
            }
        }

        protected override void UpdateSwimAnim()
        {
            // The target blend value is 0 when idle, or 0.25 plus a speed term plus 0.5 when
            // sprinting. SwimSpeed chases it at a rate of 5 per second.
            float value = IsSwimming
                ? 0.25f + Magnitude/MovemSpeed/MovemSpeed + (IsSprinting ? 0.5f : 0f)
                : 0f;
            SwimSpeed = SwimSpeed + (value - SwimSpeed)*Time.deltaTime*5f;
            Animation.Blend("Idle",
                1f - SwimSpeed);
            // The sign of GoVector.z picks which swim clip gets the blend; the other clip is set
            // to 0.
            if (GoVector.z > 0f)
            {
                Animation.Blend("SwimForward", SwimSpeed);
                Animation.Blend("SwimBackward", 0f);
            }
            else
            {
                Animation.Blend("SwimForward", 0f);
                Animation.Blend("SwimBackward", SwimSpeed);
            }
            // Playback slows with size: Scale 3 halves it. Backward uses the same speed as
            // forward.
            Animation["SwimForward"].speed =
                ((1f + SwimSpeed + (IsSprinting ? 2f : 0f))/(1f + Scale/3f))*SwimAnimSpeedModifier;
            Animation["SwimBackward"].speed = Animation["SwimForward"].speed;
        }

        protected override void TorqueRigid()
        {
            // The target drifts toward the current rotation by 4*dt each step, so steering goals
            // decay unless they are renewed.
            TargetRotation = Quaternion.Lerp(TargetRotation, transform.rotation, FixedDeltaTime()*4f);
            // Torque is only applied when |cos| of the error is above 0.3, that is, under about
            // 72.5 degrees or over about 107.5 degrees. The cross product gives the turning axis.
            if (Mathf.Abs(Vector3.Dot(Forward, TargetRotation*Vector3.forward)) > 0.3f)
            {
                rigidbody.AddTorque(Vector3.Cross(transform.forward, TargetRotation*Vector3.forward)*2f*DragBoost, ForceMode.VelocityChange);
            } 
            if (Mathf.Abs(Vector3.Dot(transform.up, TargetRotation*Vector3.up)) > 0.3f)
            {
                rigidbody.AddTorque(Vector3.Cross(transform.up, TargetRotation*Vector3.up)*2f*DragBoost, ForceMode.VelocityChange);
            }
        }
        
        protected override void EatTarget()
        {
            if (TargetToEat != null)
            {
               
                // Each call has a 5% chance to start sprinting and a 5% chance to stop.
                if (Chance(5f))
                {
                    IsSprinting = true;
                }
                if (Chance(5f))
                {
                    IsSprinting = false;
                }
                
                Vector3 delta = TargetToEat.Position - Position;
                float mag = delta.magnitude;
                // While the target is already held it backs away and lets the tentacles do the
                // work.
                if (BittenInto == TargetToEat)
                {
                    GoVector = -Vector3.forward;
                    IsSwimming = true;
                    return;
                } 
                var food = TargetToEat as Food;
                RaycastHit hit;
                // There is a 10% chance per call to check line of sight; an obstacle ends the
                // hunt.
                if (Chance(10f) && Physics.Raycast( new Ray(Position, delta.normalized), out hit, mag, 256 ))
                {
                    StopHunting(TargetToEat);
                    return;
                }
                if (TargetToEat is Food)
                {
                    TargetRotation = Quaternion.LookRotation(delta, Vector3.up);
                }
                if (Chance(33f*Skill))
                {
                    TargetRotation = Quaternion.LookRotation(delta, Vector3.up);
                }
                float attackangle = 35f;
                float currentangle = Vector3.Angle(Forward, TargetToEat.Position - Position);
                if (currentangle > 180f)
                {
                    GoVector = Vector3.back;
                    IsSwimming = true;
                    TargetRotation = Quaternion.LookRotation(delta, Vector3.up); 
                    // Consume if the target is below Scale*EAT_SCALE*EatModifier, is a
                    // PassiveFloater, or is food that can be sucked in under the current mode;
                    // otherwise damage it. The same choice repeats in each branch.
                    if (TargetToEat.GetScale < Scale*EAT_SCALE*EatModifier || TargetToEat is PassiveFloater ||
                        (food != null &&
                         (Gameplay.Instance.GameMode == Gameplay.Mode.Survival
                             ? food.CanBeSuckedInSurvival
                             : food.CanBeSuckedIn)))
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
                else if (currentangle > attackangle*2f)            
                {
                    GoVector = Vector3.forward;
                    IsSwimming = false; 
                    TargetRotation = Quaternion.LookRotation(delta, Vector3.up); 
                    if (TargetToEat.GetScale < Scale*EAT_SCALE*EatModifier || TargetToEat is PassiveFloater ||
                        (food != null &&
                         (Gameplay.Instance.GameMode == Gameplay.Mode.Survival
                             ? food.CanBeSuckedInSurvival
                             : food.CanBeSuckedIn)))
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
                else if (currentangle > attackangle)
                {
                    GoVector = Vector3.forward;
                    if (Chance(5f))
                    {
                        IsSwimming = !IsSwimming; 
                    } 
                    if (TargetToEat.GetScale < Scale*EAT_SCALE*EatModifier || TargetToEat is PassiveFloater ||
                        (food != null &&
                         (Gameplay.Instance.GameMode == Gameplay.Mode.Survival
                             ? food.CanBeSuckedInSurvival
                             : food.CanBeSuckedIn)))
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
                    // With the target roughly ahead, it swims if it is far (beyond 2*Scale) with
                    // Energy above 90, or if Energy is below 20.
                    if (mag > 2f*Scale && Energy > 90f)
                    {
                        IsSwimming = true;
                    }
                    else if (Energy < 20f)
                    {
                        IsSwimming = true;
                    }
                    // Within 5*Scale, e.g. 10 units at Scale 2, it closes in.
                    if (mag <= 5f*Scale) 
                    {
                        IsSwimming = true;
                        // A new action only starts when none is active, with a chance of
                        // 10*AttackSpeed*Skill percent.
                        if ((Action == null || !Action.gameObject.activeSelf) && Chance(10f*AttackSpeed*Skill))
                        {
                            
                            if (TargetToEat.GetScale < Scale*EAT_SCALE*EatModifier || TargetToEat is PassiveFloater ||
                                (food != null &&
                                 (Gameplay.Instance.GameMode == Gameplay.Mode.Survival
                                     ? food.CanBeSuckedInSurvival
                                     : food.CanBeSuckedIn)))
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
                        else if (_eater.thingsIn.Contains(TargetToEat) || Chance(20f))
                        {
                            Cast(DamageAction, false);
                            Cast(ConsumeAction, false);
                        }
                    }
                }
            }
            else
            {
                // With no target it drops the damage action and roams.
                Cast(DamageAction, false);
                RandomMovement();
            } 
        }

        public void AttemptToTentacleGrab(ActiveThing thing, Vector3 velocity)
        {
            if (Dead)
            {
                return;
            }
    // PassiveFloaters are never grabbed.
    if (thing is PassiveFloater)
    {
        return;
    }
            if (thing != null)
            {
                float dmg = CalculateDamage(Scale);
                dmg *= CalculateDefence(thing.Skin, Mouth, this, thing,
                                                                (thing.Position - _eater.transform.position).normalized);
                // Only one grab is held at a time: a new joint is made only while _joint is null.
                if (_joint == null)
                {
                    RigidControll = true;
                    // It turns halfway toward the prey and pushes it along the squid-to-prey line,
                    // scaled by distance and Scale.
                    rigidbody.MoveRotation(Quaternion.Lerp(transform.rotation, 
                                      Quaternion.LookRotation(thing.transform.position - transform.position, transform.up), 
                                      0.5f));
                    thing.rigidbody.AddForce((thing.rigidbody.position - rigidbody.position) * Scale,
                        ForceMode.Force);
                    BittenInto = thing;
                    // RandomVectors goes in by ref; Update reads those offsets to place each IK
                    // target.
                    ActionUtils.CreateTentacleJoint(this, thing, _eater, Bitten, out _joint, MediumDetail, ref RandomVectors);
                }
            } 
        }
    }
}
