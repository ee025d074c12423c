/*
 * A Food subtype with no behaviour of its own. Its serialization hooks write no data of their own,
 * forward to the base and return whatever the base reports.
 */
using Assets.Code.Things;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Code.GameLogic.Things.Foods
{
    public class LightFood : Assets.Code.Things.Food
    {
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
