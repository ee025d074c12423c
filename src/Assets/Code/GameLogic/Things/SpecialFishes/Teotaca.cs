/*
 * Two predator types, green and orange, that add no behaviour of their own and hand network
 * serialization straight to Predator.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
	public class TeotacaGreen : Predator
	{
		// ======================================================================== //

        private void UNetVersion()
        {
        }

        /// <summary>
        /// Reports written data only when the base did, as wroteSyncVar stays false.
        /// </summary>
        public override bool OnSerialize(UnityEngine.Networking.NetworkWriter writer, bool forceAll)
        {
            bool wroteSyncVar = false;
            bool baseWritten = base.OnSerialize(writer, forceAll);
            return wroteSyncVar || baseWritten;
        }

        /// <summary>
        /// Reads nothing itself; the whole stream goes to the base.
        /// </summary>
        public override void OnDeserialize(UnityEngine.Networking.NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
        }
	}

	public class TeotacaOrange : Predator
	{
		// ======================================================================== //

        private void UNetVersion()
        {
        }

        /// <summary>
        /// Same pass-through as the green variant: the returned flag is the base's.
        /// </summary>
        public override bool OnSerialize(UnityEngine.Networking.NetworkWriter writer, bool forceAll)
        {
            bool wroteSyncVar = false;
            bool baseWritten = base.OnSerialize(writer, forceAll);
            return wroteSyncVar || baseWritten;
        }

        public override void OnDeserialize(UnityEngine.Networking.NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
        }
	}
}
