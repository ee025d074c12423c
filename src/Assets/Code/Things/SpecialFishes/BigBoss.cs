/*
 * Picks prey rarely: on about 5% of calls with no target and a Branch, it scans visible objects
 * and takes the first living entity of at least minFishSize.
 */
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.Code.Things.SpecialFishes
{
    public class BigBoss : Fish
    {
        public float minFishSize = 1f;

        protected override void FindTargetToEat()
        {
            if (TargetToEat == null && Random.Range(0f, 100f) > 95f && Branch != null)
            {
                foreach (var thing in Branch.ObjectsVisible)
                {
                    // Each step has a 10% chance to end the scan with no target.
                    if (Random.Range(0f, 100f) > 90f)
                        break;
                    var thing1 = thing;
                    if (thing1 != null && thing1 != this && thing1 is LivingEntity)
                    {
                        var le = thing1 as LivingEntity;
                        if (le.Scale < minFishSize)
                        {
                            continue;
                        }
                        TargetToEat = thing1;
                        break;

                    }

                }
            }

        }
    }
}
