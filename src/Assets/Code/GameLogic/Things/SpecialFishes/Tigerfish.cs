/*
 * Tigerfish ambush hunting. Once a live target is within 9 units and Energy is above 0.9,
 * EatTarget commits to a sprinting lunge. It also starts a 2-second timer that drops the hunt
 * unless the target has been bitten by then. StartHunting clears the lunge flag, so each hunt
 * begins in the stalking phase.
 */
using UnityEngine;
using Assets.Code.GameLogic.Things.Foods;
using Assets.Code.GameLogic.Things.Crabs;
using Assets.Code.GameLogic.Things.SpecialFishes;
using Assets.Code.Things;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
	public class Tigerfish : Predator
	{
		public override void StartHunting(IEatable t)
		{
			base.StartHunting(t);
			goingIn = false;
		}

		public override bool ShouldGetScared(LivingEntity other)
		{
			if(other != null)
            {
				if(other is Predator)
                {
					// Only predators of another type with more than 1.2 times its scale scare it:
					// at scale 1, a 1.3 predator does and a 1.1 does not.
					return other.GetType() != this.GetType() && other.Scale > this.Scale * 1.2f;
				}
			}
			return false;
		}

		private bool           goingIn;
		private bool           finishing;
		private Coroutine      c;

		protected override void EatTarget()
		{
			if(TargetToEat != null && TargetToEat.GetRigidbody != null)
            {
				// Targets that are enabled, are food or are already bitten use the base eating;
				// the rest get the stalking logic below.
				if(TargetToEat .Enabled || TargetToEat is Food || BittenInto == TargetToEat)
                {
					base.EatTarget();
					return;
                }

    		    var diff      = TargetToEat.Position - Position;
    		    var targDist  = diff.magnitude;
    		    var targAngle = Vector3.Angle(Forward, TargetToEat.Position - Position);

				// Targets farther than 7 or more than 25° off the nose are approached at cruise,
				// turning at a ninth of full speed.
				if(targDist > 7 || targAngle > 25)
				{
					this.IsSprinting = false;
					this.IsSwimming  = true;
					if(this.Chance(70))
					{
						this.TargetRotation = Quaternion.RotateTowards(this.TargetRotation, Quaternion.LookRotation(diff, Vector3.up), FixedRoatationSpeed() / 9.0f);
					}
				}

				if(targDist < 9 && Energy > 0.9f && !goingIn)
    			{
    				goingIn = true;
    				// Only one timer runs at a time; the callback clears c when it fires.
    				if(c == null)
    				{
    					c = RunOnUnity.RunDelayed(2.00f, () => 
    					{
    					    if(this != null && TargetToEat != null && BittenInto != TargetToEat) 
    						{
    							StopHunting(TargetToEat);
    						}
    
    					    c = null;
    					});
    				}
				}
				
    			if(goingIn)
    			{
    				if(Action == null || (!Action.gameObject.activeSelf && BittenInto == null)) 
    				{
    					Cast(DamageAction, true);
    				}
    			
					// Leads the target: at distance 6 and a velocity of 3, the aim point is 1.2
					// units ahead of it.
					this.TargetRotation = Quaternion.RotateTowards(this.TargetRotation, Quaternion.LookRotation(diff + TargetToEat.GetRigidbody.velocity * targDist / 15, Upward), FixedRoatationSpeed());
					this.IsSprinting = true;
					this.IsSwimming  = true;
    			}
    			
    		 	if(_eater.thingsIn.Contains(TargetToEat) && Action != null)
    			{
    				Cast(DamageAction, false);
    			}
    			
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
