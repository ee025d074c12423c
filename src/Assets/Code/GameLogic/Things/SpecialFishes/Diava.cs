/*
 * Diava predator that eats only babies or prey it can swallow whole, and that sticks to its group.
 * A follower more than 1 unit from the group centre swims toward it, sprinting past 2 units, and
 * steers along the group direction.
 */
using UnityEngine;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class Diava : Predator
    {
        protected override void StayWithGroup()
        {
            if (Group.Leader == this)
                return;


            bool changeDir = false;

            var cD = Vector3.Distance(Position, Group.Center);

            if (cD > 1)
            {
                changeDir = true;
                IsSwimming = true;

                if(cD > 2)
                {
                    IsSprinting = true;
                }
            }

            if (!changeDir)
            {
                // A fish nearer Center() minus the group direction than plus it is on the trailing
                // side, so it also turns.
                if (Vector3.Distance(Position, Center() + Group.Direction) > Vector3.Distance(Position, Center() - Group.Direction))
                {
                    changeDir = true;
                }
            }


            if (changeDir)
            {
                // Turns at most 15 degrees per call toward the point ahead of the centre.
                TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(Center() + Group.Direction - Position), 15);
            }
        }

        public override bool CanEatThisTing(ActiveThing thing)
        {
            return base.CanEatThisTing(thing) && (thing is Baby || CanBeSwallowedWhole(thing));
        }
    }


  
}
