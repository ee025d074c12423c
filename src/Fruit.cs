/*
 * A Food subtype with no behaviour of its own. Its serialization hooks write no data and only
 * forward to the base.
 */
using Assets.Code.Things;
using UnityEngine.Networking;

public class Fruit : Food
{
    // UNet stuff below 
    void UNetVersion() { }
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
