/*
 * A Tail whose sway weight also changes while swimming. Sprinting is checked first, so it wins:
 * the weight eases toward 10% of strenght when sprinting, 30% when swimming, and full strenght
 * otherwise.
 */
using UnityEngine;

namespace Assets.Code.GameLogic.Things.Extensions
{
    public class PlacedoermTail : Tail
    {
        protected override void SubStrenghtCalculation()
        {
            if (Thing.IsSprinting)
            {
                subStrenght = Mathf.MoveTowards(subStrenght, strenght*0.1f, Time.deltaTime*3);
            }else if (Thing.IsSwimming)
            {
                subStrenght = Mathf.MoveTowards(subStrenght, strenght*0.3f, Time.deltaTime * 3);
            }
            else
            {
                subStrenght = Mathf.MoveTowards(subStrenght, strenght, Time.deltaTime * 3);
            }
        }

        protected override void FinalRoatation(Quaternion rot)
        {
            base.FinalRoatation(rot);
        }
    }
}
