/*
 * Defines a Dory variant with no behavior of its own. Its serialization overrides only forward to
 * the base class, so it sends and receives the same network state as Dory.
 */
using Assets.Code.Things;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class Pinky : Dory
    {
        private void UNetVersion() {
        }

        #region Unity / Unet Wrapper Funcs

        public override bool OnSerialize(UnityEngine.Networking.NetworkWriter writer, bool forceAll) {
            bool rtnValue = base.OnSerialize(writer, forceAll);

            return rtnValue;
        }

        public override void OnDeserialize(UnityEngine.Networking.NetworkReader reader, bool initialState) {
            base.OnDeserialize(reader, initialState);
        }

        #endregion
    }
}
