/*
 * Extends the base target search for a red crab. If nothing was chosen, it takes the first living
 * thing in view that is below 70% of its scale and is neither another `RedCrab` nor food.
 */
using Assets.Code.GameLogic.Things.Actions;
using UnityEngine;
using UnityEngine.Networking;
using Assets.Code.GameLogic.Things;
using Assets.Code.GameLogic.Audio;
using Assets.Code.Generic;
using Assets.Code.GameLogic.Things.Group;
using Assets.Code.Things;

namespace Assets.Code.GameLogic.Things.Crabs
{
    public class RedCrab : Crab
    {
        protected override void FindTargetToEat()
        {
            base.FindTargetToEat();

            if (TargetToEat == null && View != null)
            {
                for (var i = 0; i < View.thingsIn.Count; i++)
                {
                    var thing = View.thingsIn[i];

                    // For example, a crab of scale 10 only picks things below 7; among several
                    // matches, the order of `View.thingsIn` decides.
                    if (thing is LivingEntity && thing.Scale < Scale * 0.7f && !(thing is RedCrab) && !(thing is Food))
                    {
                        TargetToEat = thing;
                        break;
                    }
                }
            }
        }
    }
}
