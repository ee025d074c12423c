/*
 * Blue fish that follows its group loosely and eats only non-living things it can swallow whole.
 * Followers more than 1 unit from the centre, or on its trailing side, sometimes turn up to 120
 * degrees toward the point ahead of it. The leader and attacking fish skip this. SeekFood makes a
 * hungry fish leave its group.
 */
using UnityEngine;

namespace Assets.Code.Things.SpecialFishes
{
    public class Blue : Fish
    {

        public override void Confront(ActiveThing other)
        {
            base.Confront(other);
            
        }

        protected override void StayWithGroup()
        {
            if (Group.Leader == this || state == State.Attacking)
                return;


            bool changeDir = false;

            var cD = Vector3.Distance(Position, Group.Center);

            if (cD > 1)
            {
                changeDir = true;
                IsSwimming = true;
            }

            if (!changeDir)
            {
                if(Vector3.Distance(Position, Group.Center + Group.Direction) > Vector3.Distance(Position, Group.Center - Group.Direction))
                {
                    changeDir = true;
                }
            }
            

            if(changeDir)
            {
                // Only some calls steer, so group members turn at staggered times.
                if (Chance(30f))
                {
                    TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(Group.Center + Group.Direction - Position), 120);
                }
            }
        }


        public override bool CanEatThisTing(ActiveThing thing)
        {
            // Living prey is always rejected, whatever the base rule says.
            if (thing is LivingEntity)
                return false;

            return CanBeSwallowedWhole(thing) && base.CanEatThisTing(thing);
        }

        protected override void SeekFood()
        {
            base.SeekFood();

            // Below 0.3 stomach the fish leaves its group and stops forming new groups.
            if(Stomach < 0.3f && Group != null)
            {
                MakeGroups = false;
                Group.RemoveLivingEntity(this);
            }
        }
    }
}
