/*
 * Predator that hunts by lining up and darting. It closes on a predicted target position, turns
 * until nearly aligned, then commits to a sprinting lunge with damage casts and a one-second
 * timeout. In Halloween mode it uses base eating only. It also picks up to two same-species
 * companions from confrontations and, during random movement, loosely follows them boid-style,
 * adopting their targets while seeking food.
 */
using Assets.Code.GameLogic.Things.Actions;
using Assets.Code.Things;
using UnityEngine;
using Boss_Base = Assets.Code.Things.Fish;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class Barracuda : Predator
    {
        private bool goingIn;
        private bool finishing;

        Boss_Base _friend;
        Boss_Base _friend2;

        /// <summary>
        /// A tiny x offset added before LookRotation keeps a zero direction vector from reaching
        /// it.
        /// </summary>
        static Vector3 co = new Vector3(0.001f, 0f, 0f);
        public override void StartHunting(IEatable t)
        {
            base.StartHunting(t);
            goingIn = false;
        }

        Coroutine c;

        protected override void EatTarget()
        {

            if (GameLogic.UI.Settings.Gameplay.GM == GameLogic.UI.Settings.Gameplay.Mode.Halloween)
            {
                base.EatTarget();
                return;
            }
            if (TargetToEat != null && TargetToEat.GetRigidbody != null)
            {
                // On 3% of calls it checks line of sight and drops a target it can't see.
                if (Chance(3f) && !CheckVisibilityRaycast(TargetToEat))
                {
                    StopHunting(TargetToEat);
                    return;
                }

                // Aims at where the target will be in half a second.
                Vector3 diff = TargetToEat.Position + TargetToEat.GetRigidbody.velocity * .5f - Position;
                float dist = diff.magnitude;
                // Beyond 15 units it gives up on 1% of calls.
                if (dist > 15 && Chance(1f))
                {
                    StopHunting(TargetToEat);
                    return;
                }

                // Food, a target already bitten into, or anything within two scales goes to base
                // eating. The mother of the player skips food 95% of the time.
                if (TargetToEat is ActiveThing && ((TargetToEat is Food || BittenInto == (TargetToEat as ActiveThing) || dist < 2 * Scale)))
                {
                    if (!(IsMotherOfPlayer && TargetToEat is Food && Chance(95f)))
                    {
                        base.EatTarget();
                        return;
                    }
                }

                float a = Vector3.Angle(Forward, diff);
                // The lunge range is 5 + 3 × Scale, so Scale 2 gives 11 units. Alignment must be
                // within 5°.
                if (dist > (5f + 3 * Scale) || a > 5f)
                {
                    IsSprinting = false;
                    // On half of calls it swims only when farther than 5 units and within 30°. On
                    // the rest it stops swimming when more than 30° off.
                    if (Chance(50f))
                    {
                        IsSwimming = (dist > 5f && a < 30f);
                    }
                    else if (a > 30f)
                        IsSwimming = false;
                    if (Chance(50f) || a > 5f)
                    {
                        TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(diff, Vector3.up), FixedRoatationSpeed() / 3);
                    }
                }

                // Lunge start: in range, energy above 0.9, aligned within 5°, and no lunge already
                // running. It then snaps to face the predicted point directly.
                if (dist < (5f + 3 * Scale) && Energy > 0.9f && !goingIn && a < 5)
                {
                    goingIn = true;

                    TargetRotation = Quaternion.LookRotation(diff, Vector3.up);

                    // After one second the target is dropped unless it was bitten; c allows only
                    // one timer at a time.
                    if(c == null)
                        c = RunOnUnity.RunDelayed(1f, () => { if (this != null && TargetToEat != null && BittenInto != TargetToEat) StopHunting(TargetToEat); c = null; });
                }

                if (goingIn)
                {
                    // The lead grows with distance, by velocity × dist/10.
                    diff = TargetToEat.Position + TargetToEat.GetRigidbody.velocity / 10 * dist - Position;
                    if (Action == null || (!Action.gameObject.activeSelf && BittenInto == null))
                    {
                        Cast(DamageAction);
                        Cast(DamageAction, false);
                    }
                    // Turns at three times the fixed rotation speed while lunging.
                    TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(diff, Upward), FixedRoatationSpeed() * 3);
                    IsSprinting = true;
                    IsSwimming = true;
                }
                if (_eater.thingsIn.Contains(TargetToEat) && Action != null)
                {
                    Cast(DamageAction, false);
                }
            }
        }

        public override void Miss(ActiveThing other)
        {
            // Clears whichever companion slot held the fish that was missed.
            if (other == _friend)
                _friend = null;
            if (other == _friend2)
                _friend2 = null;
        }

        public override void Confront(ActiveThing other)
        {
            base.Confront(other);
            // Each empty slot independently takes a Barracuda it confronts with a 50% chance, so
            // both slots can end up holding the same fish.
            if (_friend == null)
            {
                if (other.GetType() == GetType() || other is Barracuda)
                {
                    if (UnityEngine.Random.value > 0.5f)
                        _friend = other as Fish;
                }
            }
            if (_friend2 == null)
            {
                if (other.GetType() == GetType() || other is Barracuda)
                {
                    if (UnityEngine.Random.value > 0.5f)
                        _friend2 = other as Fish;
                }
            }
        }

        /// <summary>
        /// Distance bands scale with Scale. Beyond 3.5 scales and rested, it steers toward e,
        /// sprinting if e is more than 0.9 units ahead (fwDot is an unnormalised projection). From
        /// 2 scales up, or farther while tired, it steers in without sprinting. Under 1 scale it
        /// steers away, and between 1 and 2 it makes no position correction. It always blends
        /// toward e's heading afterwards.
        /// </summary>
        private void FollowBoidLike(LivingEntity e, float strenght)
        {
            if (e != null)
            {
                if (state == State.SeekingFood && e.TargetToEat != null)
                    StartHunting(e.TargetToEat);
                float fwDot = Vector3.Dot(Forward, (e.Position - Position));
                float dist = Vector3.Distance(Position, e.Position);
                if (dist > 3.5 * Scale && Energy > 0.9f)
                {
                    TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.LookRotation(e.Position - Position + co), 0.5f * strenght);
                    if (fwDot > 0.9f)
                        IsSprinting = true;
                }
                else if (dist > 2 * Scale)
                {
                    TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.LookRotation(e.Position - Position + co), 0.5f * strenght);
                    IsSprinting = false;
                }
                else if (dist < 1 * Scale)
                {
                    TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.LookRotation(Position - e.Position + co), 0.5f * strenght);
                }
                TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.LookRotation(e.Forward * 0.5f + co), 0.5f * strenght);
                if (state != State.Killing && state != State.Scared)
                {
                    // Stops swimming when e is less than 0.25 world units ahead along its forward
                    // axis, unless it is killing or scared.
                    if (fwDot < 0.25)
                        IsSwimming = false;
                    else
                        IsSwimming = true;
                }
            }
        }

        protected override void RandomMovement(float ACTION = 1)
        {
            base.RandomMovement(ACTION);
            // Follows companions on half of calls, with strength 0.1, which gives a 0.05 blend per
            // step.
            if (Chance(50f))
            {
                if (_friend)
                    FollowBoidLike(_friend, 0.1f);
                if (_friend2)
                    FollowBoidLike(_friend2, 0.1f);
            }

        }
    }
}
