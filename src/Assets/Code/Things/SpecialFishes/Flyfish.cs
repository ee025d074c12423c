/*
 * Flying-fish hunting as a two-phase state machine aimed at a point two units above the target.
 * Positioning dives below -10, then Catching sprints up at the aim point until it passes 10, and
 * then the cycle repeats. With no target it closes its mouth and wanders at random.
 */
using UnityEngine;

namespace Assets.Code.Things.SpecialFishes
{
    public class Flyfish : Fish
    {
        public enum eatState
        {
            Positioning,
            Cathing
        };
        /// <summary>
        /// Kept across calls and across targets, so a new target continues from the current phase.
        /// </summary>
        private eatState EatState;

        protected override void EatTarget()
        {
            if (TargetToEat != null)
            {
                Vector3 vector3 = TargetToEat.Position + Vector3.up*2 - Position;
                float distance = vector3.magnitude;
                switch(EatState)
                {
                    case eatState.Positioning:
                        IsSwimming = true;
                        // Above 20 the velocity is cut by 2% per call to bring the fish back down.
                        if (Position.y > 20f)
                        {
                            rigidbody.velocity *= 0.98f;
                        }
                        if (Position.y < 10)
                        {
                            // Below 10 the fish faces away from the aim point and downward, to
                            // gain depth for the run.
                            TargetRotation = Quaternion.LookRotation(-vector3 + Vector3.down, Vector3.up);
                        }
                        if (Position.y < -10f)
                        {
                            EatState = eatState.Cathing;
                        }
                        break;
                    case eatState.Cathing:
                        RaycastHit hit;
                        // About 9 calls in 100 cast a ray toward the aim point on layer mask 256.
                        // A hit drops the target.
                        if (Random.Range(0, 100) > 90f && Physics.Raycast(new Ray(Position, vector3.normalized), out hit, distance, 256))
                        {
                            TargetToEat = null;
                            return;
                        }
                        IsSwimming = true;
                        // Sprints while below 10; at 10 or higher it goes back to diving.
                        if(Position.y < 10f)
                        {
                            TargetRotation = Quaternion.LookRotation(vector3, Vector3.up);
                            IsSprinting = true;
                        }
                        else
                        {
                            EatState = eatState.Positioning;
                        }
                        // A 0.5% chance per call of giving up the chase.
                        if (Random.Range(0f, 100f) > 99.5f)
                        {
                            IsSprinting = false;
                            TargetToEat = null;
                        }
                        break;
                }
            }
            else
            {
                OpenMouth = false;
                IsSprinting = false;
                RandomMovement();
            }
        }
        /// <summary>
        /// Replaces the base wandering: each call has about a 10% chance to start swimming and a
        /// 10% chance to turn halfway toward a random ±30-degree pitch and yaw change. When
        /// swimming, there is a 10% chance to stop.
        /// </summary>
        protected override void RandomMovement(float ACTION = 1f)
        {
            if (Random.Range(0f, 100f) > 90f)
            {
                IsSwimming = true;
            }
            if (Random.Range(0f, 100f) > 90f)
            {
                Vector3 angles = TargetRotation.eulerAngles;
                TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.Euler(new Vector3(angles.x + Random.Range(-30f, 30f), angles.y + Random.Range(-30f, 30f), angles.z)), 0.5f);
            }
            if (IsSwimming)
            {

                if (Random.Range(0f, 100f) > 90f)
                {
                    IsSwimming = false;
                }
            }
        }
    }
}
