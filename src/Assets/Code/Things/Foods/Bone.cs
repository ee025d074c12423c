/*
 * Food that sinks. On each physics step it adds a downward acceleration of one unit per second
 * squared: in a networked session only on the side with authority, offline always. Food throttles
 * only its own base update, so this force applies on every step.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Code.Things.Foods
{
    public class Bone : Food
    {
        protected override void FixedUpdate()
        {
            base.FixedUpdate();

            if (CustomNetworkManager.IsClient || CustomNetworkManager.IsServer)
            {
                if (!hasAuthority)
                {
                    return;
                }
            }
            if(rigidbody != null)
            {
                rigidbody.AddForce(Vector3.down, ForceMode.Acceleration);
            }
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
