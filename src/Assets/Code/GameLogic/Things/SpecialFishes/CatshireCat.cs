/*
 * Animates the Catshire cat's mood and limb strokes. When it is controlled externally, the mood
 * clip follows the time since it last took damage; otherwise it follows the AI state. TakeDamage
 * records that time. Each update measures the signed yaw between the current and target facing,
 * banks the target rotation by it, and keeps the target within 150 degrees of the current
 * rotation. It also drives the left and right limb clips, whose speeds differ with the turn.
 */
using UnityEngine;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class CatshireCat : Predator
    {
        public Transform neck;
        public Transform leftLimb;
        public Transform rightLimb;

        /// <summary>
        /// Realtime stamp of the last damage; it starts at 0, so at first the timer counts from
        /// startup.
        /// </summary>
        float _timeTookDamage;

        protected override void UpdateSwimAnim()
        {
            float timeSinceDmg = Time.realtimeSinceStartup - _timeTookDamage;

            if(IsContolledExternaly)
            {
                // The mood brightens with time since damage: sad under 5 seconds, calm under 10,
                // excited under 20, then happy.
                if(timeSinceDmg < 5)
                {
                    Animation.CrossFade("Idle-Sad", 1f);
                }
                else
                if (timeSinceDmg < 10)
                {
                    Animation.CrossFade("Idle-Calm", 1f);
                }
                else if(timeSinceDmg < 20)
                {
                    Animation.CrossFade("Idle-Exited", 1f);
                }
                else
                {
                    Animation.CrossFade("Idle-Happy", 1f);
                }
            }
            else 
            if (state == State.Attacking)
            {
                Animation.CrossFade("Idle-Sad", 1f);
            }
            else if(state == State.Killing)
            {
                Animation.CrossFade("Idle-Happy", 1f);
            }
            else if(state == State.SeekingFood)
            {
                Animation.CrossFade("Idle-Exited", 1f);
            }
            else
            {
                Animation.CrossFade("Idle-Calm", 1f);
            }


            var finalRotationEulers = TargetRotation.eulerAngles;

            Vector3 forward = transform.forward;
            Vector3 finalDirection = TargetRotation * Vector3.forward;

            float angle = Vector3.Angle(forward, finalDirection);
            var cross = Vector3.Cross(forward, finalDirection);

            // Vector3.Angle is unsigned; a negative cross product y means a left turn, so left
            // turns become negative.
            if (cross.y < 0) angle = -angle;

            

            // Swimming adds 1, sprinting 3, and idling subtracts 0.1; for example, Magnitude 3
            // while sprinting gives 1 + 3 = 4.
            float baseSpeed = Magnitude / 3 + (IsSwimming ? 1 * (IsSprinting ? 3 : 1) : -0.1f);

            float angleL = -angle / 90;
            float angleR = angle / 90;


            // Wraps clip times into one cycle, so the syncing below compares in-cycle positions.
            Animation["Swim-Right"].time %= Animation["Swim-Right"].length;
            Animation["Swim-Left"].time %= Animation["Swim-Left"].length;

            // Pulls the two limb clips' phases together by up to half the frame time each.
            Animation["Swim-Right"].time = Mathf.MoveTowards(Animation["Swim-Right"].time, Animation["Swim-Left"].time, Time.deltaTime / 2);
            Animation["Swim-Left"].time = Mathf.MoveTowards(Animation["Swim-Left"].time, Animation["Swim-Right"].time, Time.deltaTime / 2);

            // The fade time grows with Scale and is shorter while swimming.
            Animation.Blend("Swim-Right", Mathf.Abs(angle / 90) + baseSpeed, (IsSwimming ? 0.3f : 1f) * 2 * Scale);

            Animation.Blend("Swim-Left", Mathf.Abs(angle / 90) + baseSpeed, (IsSwimming ? 0.3f : 1f) * 2 * Scale);

            // Sets roll to minus the yaw difference, so the cat banks into the turn.
            finalRotationEulers.z = -angle;

            TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.Euler(finalRotationEulers), Time.deltaTime);

            float maxDiff = 150;

            float TargetDiff = Quaternion.Angle(TargetRotation, transform.rotation);

            // If the target is more than 150 degrees from the current rotation, it is pulled back
            // to exactly 150.
            if (TargetDiff > maxDiff)
            {
                TargetRotation = Quaternion.RotateTowards(TargetRotation, transform.rotation, TargetDiff - maxDiff);
            }


            // A right turn slows the right limb and speeds the left; angle 45, baseSpeed 1 and
            // Scale 1 give right speed 0 and left speed 2.
            Animation["Swim-Right"].speed = ((angleL * 2 + baseSpeed) * 1) / Scale;
            Animation["Swim-Left"].speed = ((angleR * 2 + baseSpeed) * 1) / Scale;
        }

        protected override void Start()
        {
            base.Start();
            Animation["Swim-Right"].layer = 2;
            Animation["Swim-Left"].layer = 2;
            // Each limb clip is limited to its own limb, and the mouth clip to the neck.
            Animation["Swim-Right"].AddMixingTransform(rightLimb, true);
            Animation["Swim-Left"].AddMixingTransform(leftLimb, true);
            Animation["OpenMouth"].AddMixingTransform(neck, true);
        }

        public override void TakeDamage(float damage, LivingEntity attacker, DamageType damageType = DamageType.Normal)
        {
            base.TakeDamage(damage, attacker, damageType);

            _timeTookDamage = Time.realtimeSinceStartup;
        }
    }
}
