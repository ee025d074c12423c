/*
 * A predator eel that looks for a crevice-like spot, makes it Home with a fixed resting
 * orientation, and keeps its hunts near there. FixedUpdate, offline or on the side with authority,
 * probes with short raycasts on layer mask 256 for walls. RandomMovement then returns to Home and
 * holds FavoriteRotation while idle or seeking food, and on rare calls it forgets the spot.
 * EatTarget drops prey more than 5 units from Home, and the long-range food search does nothing.
 */
using System;
using Assets.Code.GameLogic.Things.Extensions;
using UnityEngine;
using UnityEngine.Networking;
using Assets.Code.Things;
using Random = UnityEngine.Random;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class MorayEel : Predator
    {
        private bool FoundFavorite;
        private Quaternion FavoriteRotation;

        public override bool ShouldGetScared(LivingEntity other)
        {
            // While invisible it never gets scared.
            if (Invisible)
            {
                return false;
            }

            return base.ShouldGetScared(other);
        }

        protected override void EatTarget()
        {
            base.EatTarget();

            if (TargetToEat != null)
            {
                // Measured from the prey to Home, not from the eel.
                float dist = Vector3.Distance(TargetToEat.Position, Home);

                if (dist > 5f)
                {
                    StopHunting(TargetToEat);
                }
            }
        }

        protected override void SeekFoodLongDistance()
        {
        }

        protected override void DodgeObtacle()
        {
            // The effective values are 40 and 65 when idle, 2 and 20 when killing, and 10 and 40
            // otherwise.
            float frequency = 10;
            float strenght = 40;

            if (state == State.Idle)
            {
                frequency += 30;
                strenght += 25;
            }
            else if (state == State.Killing)
            {
                frequency -= 8;
                strenght -= 20;
            }

            if (Chance(frequency))
            {
                RaycastHit h;
                // With Scale 1 and Magnitude 2 the ray is 4.5 long. While killing it is 90% of the
                // distance to the prey, so it stops short of the target's position.
                float lenght = 1.5f * Scale + 1 + Magnitude * 1;
                if (state == State.Killing && TargetToEat != null)
                {
                    lenght = Vector3.Distance(Position, TargetToEat.Position) * 0.9f;
                }

                if (Physics.Raycast(new Ray(Position, Forward + Upward * 0.3f), out h, lenght, 256))
                {
                    Vector3 normal = h.normal;
                    // Two turns of up to strenght degrees each toward the hit normal, first with
                    // an up hint and then a down hint.
                    TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(normal, Vector3.up), strenght);
                    TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(normal, Vector3.down), strenght);
                }
            }
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();

            // In a networked session only the instance with authority searches for a spot; offline
            // play skips this check.
            if (CustomNetworkManager.IsClient || CustomNetworkManager.IsServer)
            {
                if (!hasAuthority)
                {
                    return;
                }
            }

            if (!FoundFavorite && Chance(10f))
            {
                // A spot qualifies when there is a surface within 1 unit above or below and on
                // both left and right.
                if ( Physics.Raycast(Position, transform.up, 1f, 256) ||
                     Physics.Raycast(Position, -transform.up, 1f, 256))
                {
                    if (Physics.Raycast(Position, transform.right, 1f, 256) &&
                        Physics.Raycast(Position, -transform.right, 1f, 256))
                    {
                        FoundFavorite = true;
                        Home = transform.position;

                        // The resting orientation flips pitch by 180 degrees and forces roll to
                        // 180 degrees.
                        Vector3 euler = transform.rotation.eulerAngles;
                        euler.x += 180;
                        euler.z = 180;
                        FavoriteRotation = Quaternion.Euler(euler);
                    }
                }
            }
        }

        protected override void RandomMovement(float ACTION = 1)
        {
            if (state == State.SeekingFood || state == State.Idle)
            {
                if (!FoundFavorite)
                {
                    Vector3 euler = TargetRotation.eulerAngles;

                    // Eases pitch toward 30 degrees, which tilts the nose downward in Unity. In
                    // this branch FoundFavorite is false, so IsSwimming becomes true.
                    TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.Euler(30, euler.y, euler.z), 0.1f);
                    IsSwimming = !FoundFavorite;
                }
                else
                {
                    float distance = Vector3.Distance(Position, Home);
                    float dot = Vector3.Dot(Forward, Home - Position);

                    // Only the sign of dot survives: local forward or backward. A dot of 0
                    // normalizes to the zero vector, which gives no push.
                    GoVector = (Vector3.forward * dot).normalized;

                    if (!Invisible)
                    {
                        // dot is unnormalized, so it depends on distance as well; Home 2 units
                        // dead ahead gives 2. The eel swims only when it is farther than 0.3 and
                        // roughly faces Home, or Home is close behind.
                        if (distance > 0.3f && Mathf.Abs(dot) > 0.95f)
                        {
                            IsSwimming = true;
                            TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.LookRotation(Home - Position), 0.5f);
                        }
                        else
                        {
                            IsSwimming = false;
                            TargetRotation = Quaternion.Lerp(TargetRotation, FavoriteRotation, 0.5f);
                        }

                        // 0.02 out of 100 gives a 1 in 5000 chance per call to forget the spot and
                        // search again.
                        if (Random.Range(0f, 100f) < 0.02f)
                        {
                            FoundFavorite = false;
                        }
                    }
                    else
                    {
                        IsSwimming = false;
                        TargetRotation = Quaternion.Lerp(TargetRotation, FavoriteRotation, 0.5f);
                    }
                }
            }
            else
            {
                // Other states fall back to the normal predator movement.
                base.RandomMovement(ACTION);
            }
        }
    }
}
