/*
 * Placoderm variant with a size-window diet and an extra fear of large predators.
 */
using UnityEngine;
using Assets.Code.GameLogic.Things.Foods;
using Assets.Code.GameLogic.Things.Crabs;
using Assets.Code.GameLogic.Things.SpecialFishes;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
	public class Titanichtys : Placoderm
	{
		public override bool CanEatThisTing(ActiveThing thing)
		{
			// Prey must be another type and strictly between 10% and 50% of its scale: at scale 2,
			// that means between 0.2 and 1.0.
			return thing != null && thing.GetType() != this.GetType() && thing.Scale > this.Scale * 0.1f && thing.Scale < this.Scale * 0.5f;
		}

		public override bool ShouldGetScared(LivingEntity other)
		{
			var scared = base.ShouldGetScared(other);
			// Adds fear of any predator above an absolute scale of 0.7.
			return scared || (other is Predator && other.Scale > 0.7f);
		}

		// ======================================================================== //

		private void UNetVersion()
		{
		}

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
