/*
 * Trilobite behaviour on top of Lobster: it fires its Active ability whenever the cooldown allows
 * and it is visible, ignores threats while Invisible, and replaces the base wandering with random
 * heading changes that follow the ground.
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
	public class Trilobite : Lobster 
	{
		public     Transform  _head;

		protected override void Start()
		{
			base.Start();
			
			// Hide plays above the base layer, and OpenMouth moves only the head.
			Animation["Hide"].layer = 2;
			Animation["OpenMouth"].AddMixingTransform(_head.transform);
		}

		protected override void FixedUpdate()
		{
			base.FixedUpdate();


			// In a networked session only the copy with authority triggers the ability.
			if (CustomNetworkManager.IsClient || CustomNetworkManager.IsServer)
			{
				if(!this.hasAuthority) return;
			}
			
			if(!IsContolledExternaly && ActiveCooldown <= 0.1f && Active != null)
			{
				if(!Invisible)
					Active.Activate(this);
			}
		}

		public override bool ShouldGetScared(LivingEntity other)
		{
			if(Invisible)
				return false;
				
			return base.ShouldGetScared(other);
		}

		protected override void RandomMovement(float ACTION = 1.00f)
		{
			// With Activity 1, 5% of calls start forward swimming and 20% make a big heading
			// change.
			if(Random.Range(0.0f,100.0f) < 5 * Activity) 
			{
				IsSwimming = true;
				GoVector = Vector3.forward;
			}
			
			if(Random.Range(0.0f,100.0f) < 20 * Activity) //Big Changes ~ 20%
			{
				RaycastHit center;
				// When ground lies within 0.75×Scale below, the heading is nudged 10% toward its
				// reflection off the ground normal, before the random ±25° turn.
				if(!IsContolledExternaly && Physics.Raycast(Position , Vector3.down, out center, Scale * 0.75f, 256))
				{
					TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.LookRotation(Vector3.Reflect(TargetRotation * Vector3.forward, center.normal)), 0.1f);
				}
				
				Vector3 Euls = TargetRotation.eulerAngles;
				TargetRotation = Quaternion.Lerp(TargetRotation,Quaternion.Euler(new Vector3(Euls.x + Random.Range(-25.0f,25.0f) , Euls.y + Random.Range(-25.0f,25.0f), Euls.z)) , 0.5f);
			}
			// A swimming trilobite stops on 5% of calls.
			if(IsSwimming && Random.Range(0.0f,100.0f) < 5)
			{
				IsSwimming = false;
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
