/*
 * BabyBeluga adds no state or behaviour of its own and inherits everything from BabyOrca. Its
 * network hooks only forward to the base class.
 */
using UnityEngine;
using UnityEngine.Networking;


namespace Assets.Code.GameLogic.Things.Babies
{
    public class BabyBeluga : BabyOrca
    {
        private void UNetVersion()
        {
        }

        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool flag = false;
            // flag is never set, so the base result is returned.
            return base.OnSerialize(writer, forceAll) || flag;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
        }
    }
}
