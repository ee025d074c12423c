/*
 * A baby fish that breathes air and, during random movement, sometimes steers sharply upward when
 * low on oxygen. Start caches the AirBreathing component. RandomMovement reads it after the base
 * movement has chosen a TargetRotation. The network hooks only forward to Baby.
 */
using Assets.Code.GameLogic.Things.SpecialFishes;

using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Code.GameLogic.Things.Babies
{
    public class BabyOrca : Assets.Code.GameLogic.Things.SpecialFishes.Baby
    {
        public AirBreathing breathing;
        protected override void Start()
        {
            base.Start();
            breathing = GetComponent<AirBreathing>();
        }
        protected override void RandomMovement(float ACTION = 1)
        {
            base.RandomMovement(ACTION);
            // Without an AirBreathing component the base movement is left unchanged.
            if (breathing == null)
            {
                return;
            }
            // The oxygen check runs only when Chance(10) passes. The base target's yaw is kept so
            // only the pitch changes.
            if (Chance(10))
            {
                Vector3 angles = TargetRotation.eulerAngles;
                if (breathing.Oxygen < 0.3f)
                {
                    // A pitch of -80 degrees with zero roll points the baby almost straight up.
                    TargetRotation = Quaternion.Euler(-80, angles.y, 0);
                }
            }
        }
        private void UNetVersion()
        {
        }

        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool flag = false;
            return base.OnSerialize(writer, forceAll) || flag;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
        }
    }
}
