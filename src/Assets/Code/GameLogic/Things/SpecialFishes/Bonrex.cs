/*
 * Gives the Bonrex its own wandering on top of Predator. Each RandomMovement call may start
 * forward or backward swimming, nudge the target heading toward home with random jitter, and level
 * its pitch. EatTarget restores forward motion after the base bite.
 */
using UnityEngine;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class Bonrex : Predator
    {
        protected override void RandomMovement(float ACTION = 1)
        {
            // Swim odds scale with Activity; while seeking food, one in five of these starts swims
            // backward.
            if(Chance(5 * Activity))
            {
                IsSwimming = true;
                if(Chance(20) && state == State.SeekingFood)
                {
                    GoVector = Vector3.back;
                }
                else
                {
                    GoVector = Vector3.forward;
                }
            }

            if (Chance(40))
            {
                var euler = TargetRotation.eulerAngles;
                // Mixes a jittered heading (±2 pitch, ±30 yaw) with a look toward Home by weight
                // 0.3 - RoamStrenght, then moves the target halfway there.
                TargetRotation = Quaternion.Lerp(TargetRotation, 
                    Quaternion.Lerp(Quaternion.Euler(new Vector3(euler.x + Random.Range(-2f, 2f), 
                    euler.y + Random.Range(-30f, 30f), euler.z)), 
                    Quaternion.LookRotation(Home - Position + Vector3.forward), 
                    0.3f - RoamStrenght), 
                    0.5f);
            }

            if (Chance(30))
            {
                if(state == State.SeekingFood || state == State.Idle)
                {
                    var euler = TargetRotation.eulerAngles;
                    // Keeps yaw but sets pitch to 15 degrees and roll to zero while idle or
                    // seeking food.
                    TargetRotation = Quaternion.Euler(new Vector3(15, euler.y, 0));
                }
            }
        }

        protected override void EatTarget()
        {
            base.EatTarget();
            // Resets GoVector, since RandomMovement may have left it pointing backward.
            GoVector = Vector3.forward;
        }
    }
}
