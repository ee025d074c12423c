/*
 * A Food subtype whose only addition is a static live-instance count. Its serialization hooks
 * write no data of their own and just forward to the base.
 */
using Assets.Code.GameLogic;
using Assets.Code.Generic;
using Assets.Code.Things;
using UnityEngine.Networking;

namespace Assets.Code.Things.Foods
{
    public class Sugar : Food
    {
        /// <summary>
        /// Start raises it and OnDestroy lowers it, so it counts sugar that is currently alive.
        /// </summary>
        public static int Amount = 0;

        
        protected override void Start()
        {
            base.Start();
            Amount++;
        }
        
        protected override void OnDestroy()
        {
            base.OnDestroy();
            Amount--;
        }

        // UNet stuff below 
        void UNetVersion(){}
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool wroteSyncData = false;
            bool baseWroteSyncData = base.OnSerialize(writer, forceAll);
            return wroteSyncData || baseWroteSyncData;
        }
        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
        }
    }
}
