/*
 * Dwarf caiman behaviour on top of MarineLizardWalkable: it surfaces when submerged, eats almost
 * anything, is never scared, and turns to face its meal itself. It also stiffens rotation through
 * angular drag and plays random sounds that follow it.
 */
using Assets.Code.Generic;
using Assets.Code.GameLogic.Audio;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class DwarfCaiman : MarineLizardWalkable
    {
        public Transform[] RescaleTransforms;
        public override void TakeDamage(float damage, LivingEntity Attacker, DamageType type)
        {
            base.TakeDamage(damage, Attacker, type);
        }
        /// <summary>
        /// While idle or seeking food underwater, a caiman within 0.5*Scale of the water level
        /// flattens pitch and roll to float level. Deeper down it swims with a pitch of -5 minus
        /// three per unit of depth; for example, 2 units below gives -11 degrees. The base random
        /// movement then runs on top.
        /// </summary>
        protected override void RandomMovement(float ACTION = 1f)
        {
            if(state == State.Idle || state == State.SeekingFood)
            {
                if(!IsAboveWaterLevel)
                {
                    if(Mathf.Abs(Position.y - ActiveThing.WaterLevel) < 0.5*Scale)
                    {
                        Vector3 rot = TargetRotation.eulerAngles;
                        rot.x = 0;
                        rot.z = 0;
                        TargetRotation = Quaternion.Euler(rot);
                    }
                    else
                    {
                        Vector3 rot = TargetRotation.eulerAngles;
                        IsSwimming = true;
                        rot.x = -5f - Mathf.Abs(Position.y - ActiveThing.WaterLevel) * 3f;
                        TargetRotation = Quaternion.Euler(rot);
                    }
                   
                }
            }
            base.RandomMovement(ACTION);
        }

        public override bool CanEatThisTing(ActiveThing thing)
        {
            // This does not call the base rule: anything non-null is edible except the caiman's
            // own type when Canibalistic is false.
            if (thing == null || (thing.GetType() == this.GetType() && !Canibalistic))
                return false;
            else return true;
        }

        public override bool ShouldGetScared(LivingEntity other)
        {
            return false;
        }
        protected override void Update()
        {
            base.Update();            
            // AI caimans turn toward the target at up to 360 degrees per second. The direction is
            // measured from _eater rather than from the body position.
            if (!IsMyPlayer && TargetToEat != null)
            {
                TargetRotation =
                    Quaternion.RotateTowards(TargetRotation,
                        Quaternion.LookRotation(TargetToEat.Position - _eater.transform.position),
                        Time.deltaTime * 360f);
            }
        }
        protected override void SetupDrag()
        {
            base.SetupDrag();
            // Runs after the base drag setup so that the fivefold angular drag multiplies its
            // result.
            rigidbody.angularDrag *= 5f;            
        }

        protected override void EatTarget()
        {
            base.EatTarget();
            // Around living prey, passing Chance(10f) plays the damage action by calling Cast on
            // and then off.
            if (TargetToEat is LivingEntity && Chance(10f))
            {
                Cast(DamageAction, true);
                Cast(DamageAction, false);
            }
        }

        /// <summary>
        /// Only AI caimans play random sounds. The clip is parented to the caiman so it moves with
        /// it, and its range grows with size: Scale 1 gives maxDistance 15.
        /// </summary>
        protected override void DoRandomSound()
        {
            if (IsMyPlayer)
                return;

            if (RandomSound.Count > 0)
            {
                Cast(ConsumeAction, true);
                string soundID = RandomSound[Random.Range(0, RandomSound.Count)].name;
                AudioSoundEffect ase = Monosingleton<Audiomanager>.Instance.PlaySoundEffect(soundID, Position, Random.Range(0.5f, 1f), false,
                    true);
                ase.AudioSource.outputAudioMixerGroup = randomMixer;
                ase.Pitch = 1f;
                ase.maxDistance = 5 + 10 * Scale;
                ase.volume = Random.Range(0.1f, 0.2f);
                ase.transform.parent = this.transform;
                ase.transform.localPosition = Vector3.zero;

                Cast(ConsumeAction, false);
            }
        }
    }
}
