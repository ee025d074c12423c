/*
 * A large predator that eats nothing, with very low drag and a slowed swim animation. Swim force
 * stops once speed passes a cap that is higher while sprinting. Velocity is bent toward the facing
 * direction, and rotation levels out roll while turning toward the target.
 */
using UnityEngine;
using Assets.Code.Things;
using UnityEngine.Networking;
namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class WhaleShark : Predator
    {

        protected override void SetupDrag()
        {
            // Drag and angular drag are both 0.04 times DragBoost; the swim animation plays at 0.4
            // speed.
            GetComponent<Rigidbody>().drag = 0.04f*DragBoost;
            GetComponent<Rigidbody>().angularDrag = 0.04f*DragBoost;
            SwimAnimSpeedModifier = 0.4f;
        }
        protected override void OnAttemptToSwim()
        {
            // Without sprinting, swim force is applied only below 2× MovemSpeed. Sprinting while
            // swimming allows up to 3× but drains Energy by one fixed step per call. Any other
            // case applies no force.
            if (Magnitude < MovemSpeed*2 && !IsSprinting)
            {
                base.OnAttemptToSwim();
                return;
            }
            if (Magnitude < MovemSpeed * 3 && IsSprinting && IsSwimming)
            {
                Energy -= Time.fixedDeltaTime;
                base.OnAttemptToSwim();
                return;
            }
        }
        protected override void RedirectVelocity()
        {
            // When moving backward, velocity drifts toward a unit-length backward vector.
            // Otherwise its current speed is kept but its direction is pulled toward forward five
            // times faster.
            if (GoVector.z < 0)
                rigidbody.velocity = Vector3.Lerp(rigidbody.velocity, -transform.forward,
                Time.fixedDeltaTime);
            else
                rigidbody.velocity = Vector3.Lerp(rigidbody.velocity, transform.forward*rigidbody.velocity.magnitude,
                Time.fixedDeltaTime * 5);
        }
        public override bool CanEatThisTing(ActiveThing thing)
        {
            return false;
        }

        protected override void RotateToTargetFree()
        {
            if (RigidControll)
                return;
            rigidbody.angularVelocity = Vector3.zero;
            // Roll is removed from the target at 30 degrees per second, or 85% of that for
            // AI-driven whale sharks.
            var euler = TargetRotation.eulerAngles;
            TargetRotation = Quaternion.RotateTowards(TargetRotation, 
                Quaternion.Euler(new Vector3(euler.x,euler.y,0)), 30 * Time.deltaTime * (IsContolledExternaly ? 1 : 0.85f));
            if (state == State.Killing)
            {
                // Example rate: at Scale 2, 30×(0.2+0.4)×3 = 54 degrees per second; larger sharks
                // turn slower, approaching 18.
                rigidbody.MoveRotation(
                Quaternion.RotateTowards(rigidbody.rotation, TargetRotation, Time.deltaTime * 30*(0.2f+0.8f/Scale)*3));
            }
            rigidbody.MoveRotation(
                Quaternion.RotateTowards(rigidbody.rotation, TargetRotation, Time.deltaTime * 30 * (0.2f + 0.8f / Scale) * 3));
            rigidbody.MoveRotation(
                Quaternion.Lerp(rigidbody.rotation, TargetRotation, Time.deltaTime * RotationSpeed * 0.01f));
        }

        private void UNetVersion()
    {
    }
    override public bool OnSerialize (NetworkWriter writer, bool forceAll)
    {
        bool flag = default(bool);
        bool result = base.OnSerialize(writer, forceAll);

        return flag |result;
    }

    override public void OnDeserialize (NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);

    }
}
}
