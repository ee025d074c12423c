/*
 * A Blue with no behaviour of its own; its network serialization overrides just defer to the base
 * class, returning the base's dirty result unchanged.
 */
using UnityEngine.Networking;
using Assets.Code.Things.SpecialFishes;
namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class Wachuma : Blue
    {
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
