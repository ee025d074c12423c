/*
 * Defines a large predator that swims with separate left and right flipper animations. The phase
 * of those animations sets the thrust. Each frame UpdateSwimAnim works out the signed turn angle
 * toward TargetRotation, speeds one side's flippers up and slows the other, keeps their phases
 * together, and banks the body. OnAttemptToSwim then converts the flipper phase into CurrentSpeed,
 * and _doMovement applies a force from that speed while draining energy when sprinting. LateUpdate
 * opens the jaw and tilts the head while the joint holds a body.
 */
using Assets.Code.Things;
using DigitalSalmon;
using DigitalSalmon.Extensions;
using UnityEngine;
using UnityEngine.Scripting;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class Pliosaurus : Predator
    {
        /// <summary>
        /// These are the flipper bones that the right and left swim clips are limited to in Start.
        /// </summary>
        public Transform[] flipersR;
        public Transform[] flipersL;
        public override bool CanEatThisTing(ActiveThing thing)
        {
            // It eats living entities between 0.3 and 2 times its own scale, except other
            // pliosaurs. For example, at Scale 2 that means sizes from 0.6 to 4.
            if (thing is LivingEntity && thing.Scale > Scale * 0.3f && thing.Scale < Scale * 2 && !(thing is Pliosaurus))
                return true;

            return base.CanEatThisTing(thing);
        }

        protected override void Start() {
            base.Start();
            // Putting the two sides on separate layers, with their flippers as mixing transforms,
            // lets each side play at its own speed.
            Animation["SwimRight"].layer = 3;
            Animation["SwimLeft"].layer = 4;

            for (int i = 0; i < flipersR.Length; i++)
                Animation["SwimRight"].AddMixingTransform(flipersR[i], true);

            for (int i = 0; i < flipersL.Length; i++)
                Animation["SwimLeft"].AddMixingTransform(flipersL[i], true);
        }

        protected override void UpdateSwimAnim()
        {
            if (IsWounded && NerfTime())
                IsSwimming = false;

            Vector3 euler = TargetRotation.eulerAngles;
            Vector3 forw = transform.forward;
            Vector3 tforw = TargetRotation * Vector3.forward;
            float ang = Vector3.Angle(forw, tforw);
            Vector3 cross = Vector3.Cross(forw, tforw);
            // Makes the angle signed, so it is negative when the target heading lies to the left
            // according to the cross product's y.
            if (cross.y < 0f)
            {
                ang = -ang;
            }

            // The speed is Magnitude/3 plus 1 when swimming, plus 3 when sprinting, or minus 0.1
            // when not swimming. For example, Magnitude 3 while sprinting gives 4.
            float speed = Magnitude / 3 + (IsSwimming ? 1 * (IsSprinting ? 3 : 1) : -0.1f);
            float finr = -ang / 90;
            float finl = ang / 90;

            // Wraps each clip's time back into a single cycle so that the two times can be
            // compared.
            Animation["SwimRight"].time = Animation["SwimRight"].time % Animation["SwimRight"].length;
            Animation["SwimLeft"].time = Animation["SwimLeft"].time % Animation["SwimLeft"].length;

            // Moves the two phases toward each other by deltaTime/2 per frame, so the flippers
            // fall back into step after a turn.
            Animation["SwimRight"].time = Mathf.MoveTowards(Animation["SwimRight"].time, Animation["SwimLeft"].time, Time.deltaTime / 2);
            Animation["SwimLeft"].time = Mathf.MoveTowards(Animation["SwimLeft"].time, Animation["SwimRight"].time, Time.deltaTime / 2);

            Animation.Blend("Idle", 1f);
            {
                Animation.Blend("SwimRight", Mathf.Abs(ang / 90) + speed, (IsSwimming ? 0.3f : 1f) * 2 * Scale);
                Animation.Blend("SwimLeft", Mathf.Abs(ang / 90) + speed, (IsSwimming ? 0.3f : 1f) * 2 * Scale);
            }

            // Banks the body by rolling it opposite the turn angle, and eases in by Time.deltaTime
            // per frame.
            euler.z = -ang;
            TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.Euler(euler), Time.deltaTime);

            float d = Quaternion.Angle(TargetRotation, transform.rotation);
            // Keeps TargetRotation within 150° of the current rotation.
            if (d > 150f) {
                TargetRotation = Quaternion.RotateTowards(TargetRotation, transform.rotation, d - 150f);
            }

            // As a worked case, turning with ang 45, speed 1 and Scale 1 gives finr -0.5 and finl
            // 0.5. The right clip speed is then (−1+1)·3 = 0 and the left is (1+1)·3 = 6, and
            // larger bodies paddle more slowly.
            Animation["SwimRight"].speed = (finr * 2 + speed) * 3f / Scale;
            Animation["SwimLeft"].speed = (finl * 2 + speed) * 3f / Scale;
        }

        protected override void OnAttemptToSwim()
        {
            // Each term is |cos| of the clip phase and lies between 0 and 1, so the sum lies
            // between 0 and 2 and its square between 0 and 4. Thrust therefore pulses with the
            // flipper strokes.
            float animSpeed = Mathf.Abs(Mathf.Cos((0.7853982f + Animation["SwimRight"].time / Animation["SwimRight"].length) * 3.14159274f * 2));
            animSpeed += Mathf.Abs(Mathf.Cos((0.7853982f + Animation["SwimLeft"].time / Animation["SwimLeft"].length) * 3.14159274f * 2));
            // With an animSpeed sum of 1, CurrentSpeed equals MovemSpeed, and with 2 it is four
            // times MovemSpeed.
            CurrentSpeed = MovemSpeed * (animSpeed * animSpeed);
            base.OnAttemptToSwim();
        }
        
        protected override void _doMovement()
        {
            // The sprint factor is 0.6·Energy + 0.3, which is 0.9 at full energy, while cruising
            // uses a factor of 0.3.
            float f = Fish.DragBoost * Fish.GlobalFishSpeed * CurrentSpeed * (IsSprinting ? 0.6f * Energy + 0.3f : 0.3f) * TotalSpeedModfier;
            if (IsSprinting)
                Energy -= 0.3f * FixedDeltaTime() * CurrentSpeed;

            rigidbody.AddRelativeForce(GoVector * f * FixedDeltaTime() * 10000 * (1 - Slow), ForceMode.Acceleration);
        }

        protected override void LateUpdate()
        {
            if (_joint != null)
            {
                if (_joint.connectedBody != null)
                {
                    // The jaw opens toward 60° and the head tilts toward -9°. The per-frame lerp
                    // factor grows as the held body's x scale exceeds _scale, up to 0.8 for the
                    // jaw and 0.55 for the head.
                    if (_jaw != null)
                        _jaw.transform.localRotation = Quaternion.Lerp(_jaw.transform.localRotation, Quaternion.Euler(new Vector3(0, 60, 0)), 0.3f + 0.5f * Mathf.Clamp01(_joint.connectedBody.transform.localScale.x - _scale));
                    if (_head != null)
                        _head.transform.localRotation = Quaternion.Lerp(_head.transform.localRotation, Quaternion.Euler(new Vector3(0, -9, 0)), 0.25f + 0.3f * Mathf.Clamp01(_joint.connectedBody.transform.localScale.x - _scale));
                }
            }
        }

        #region Unity / Unet Wrapper Funcs

        public override bool OnSerialize(UnityEngine.Networking.NetworkWriter writer, bool forceAll) {
            bool rtnValue = base.OnSerialize(writer, forceAll);

            return rtnValue;
        }

        public override void OnDeserialize(UnityEngine.Networking.NetworkReader reader, bool initialState) {
            base.OnDeserialize(reader, initialState);
        }

        private void UNetVersion() {
        }

        #endregion
    }
}
