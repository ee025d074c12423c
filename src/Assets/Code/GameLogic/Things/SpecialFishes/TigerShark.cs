/*
 * Shark variant with no rules of its own: feeding and network serialization both defer to Shark.
 */
using UnityEngine;
using Assets.Code.GameLogic.Things.Foods;
using Assets.Code.GameLogic.Things.Crabs;
using Assets.Code.GameLogic.Things.SpecialFishes;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
	public class TigerShark : Shark
	{
		/// <summary>
		/// The prey test is exactly Shark's.
		/// </summary>
		public override bool CanEatThisTing(ActiveThing thing)
		{
			return base.CanEatThisTing(thing);
		}
		// ======================================================================== //

		private void UNetVersion()
		{
		}

		/// <summary>
		/// The returned flag is Shark's, since this class writes nothing.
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
