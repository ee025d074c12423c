/*
 * Air-breathing predator. When its oxygen falls below 0.3 it may pitch steeply up to surface.
 * Deeper than -10 it sometimes wanders with a pull toward home. It lays at most one egg.
 */
using Assets.Code.Things;
using UnityEngine;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class Beluga : Predator
    {
        public AirBreathing breathing;

        protected override void Start()
        {
            base.Start();
            // Replaces any assigned reference with the component on the same object.
            breathing = GetComponent<AirBreathing>();
        }

        protected override void RandomMovement(float ACTION = 1)
        {

            base.RandomMovement(ACTION);

            // On about 10% of calls with oxygen under 0.3, it pitches up 80° and levels its roll.
            if (Chance(10f))
            {
                var eulerAngles = TargetRotation.eulerAngles;
                if (breathing.Oxygen < 0.3f)
                {
                    TargetRotation = Quaternion.Euler(-80, eulerAngles.y, 0);
                }
            }

            if (Chance(30f))
            {
                var eulerAngles = TargetRotation.eulerAngles;
                // The same roam blend as the base wanderers, used only below depth -10 on 30% of
                // calls.
                if (Position.y < -10f)
                {
                    TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.Lerp(Quaternion.Euler(new Vector3(eulerAngles.x + Random.Range(-25f, 2f), eulerAngles.y + Random.Range(-30f, 30f), eulerAngles.z)), Quaternion.LookRotation((this.Home - this.Position) + Vector3.forward), 0.3f - RoamStrenght), 0.5f);
                }
            }
        }

        public override int MaxEggs
        {
            get
            {
                return 1;
            }
        }
    }
}
