/*
 * Blue variant that rests on the ground and never reports hunger.
 */
using System;

using UnityEngine;
using UnityEngine.Serialization;

using DigitalSalmon;
using DigitalSalmon.Extensions;

using Random = UnityEngine.Random;

using Assets.Code.GameLogic.Things.Foods;
using Assets.Code.GameLogic.Things.Crabs;

using Assets.Code.Things;
using Assets.Code.GameLogic.Things.SpecialFishes;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
	public class Tomcofish : Assets.Code.Things.SpecialFishes.Blue
	{ 
		private bool isGrounded;

		protected override void RandomMovement(float ACTION = 1)
		{
			// Ground is probed only on a Chance(10) roll, and the last result is kept between
			// probes; the ray reaches 0.4×Scale down against layer mask 256.
			if(Chance(10))
				isGrounded = Physics.Raycast(this.Position, Vector3.down, 0.4f * Scale, 256);

			// A grounded fish skips the base wandering and only sometimes stops swimming.
			if(!isGrounded)
				base.RandomMovement(ACTION);
			else if(Chance(10))
				IsSwimming = false;
		}

		public override bool IsHungry
		{
			get
			{
				// Always false, whatever its state.
				return false;
			}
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
