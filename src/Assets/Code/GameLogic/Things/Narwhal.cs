/*
 * Adds surfacing and deep-water wandering to the Predator's random movement, using the
 * AirBreathing component fetched in Start. When oxygen is below 0.3, a roll points the nose
 * steeply up. Below y −10, the heading drifts partly toward Home. It also limits eggs to one.
 */
using Assets.Code.GameLogic.Things.SpecialFishes;
using Assets.Code.GameLogic.UI.Settings;
using Assets.Code.Maps;
using UnityEngine;

namespace Assets.Code.GameLogic.Things
{
    public class Narwhal : SpecialFishes.Predator
    {
        public AirBreathing breathing;
        protected override void Start()
        {
            base.Start();
            breathing = GetComponent<AirBreathing>();
        }

        protected override void RandomMovement(float ACTION = 1)
        {
            base.RandomMovement(ACTION);
            if (Chance(10))
            {
                var eu = TargetRotation.eulerAngles;
                if (breathing.Oxygen < 0.3f)
                {
                    // In Unity a negative x angle tilts the nose up, so −80° sends the narwhal
                    // almost straight toward the surface.
                    TargetRotation = Quaternion.Euler(-80, eu.y, 0);
                }
            }
            if (Chance(30))
            {
                var eu = TargetRotation.eulerAngles;
                // Pitch jitter from −25° to 2° leans upward. The weight toward Home is 0.3 −
                // RoamStrenght, and the whole result is applied halfway.
                if (Position.y < -10) TargetRotation = Quaternion.Lerp(TargetRotation,
                    Quaternion.Lerp(Quaternion.Euler(new Vector3(eu.x + Random.Range(-25f, 2f), eu.y + Random.Range(-30f, 30f), eu.z))
                        , Quaternion.LookRotation(Home - Position + Vector3.forward), 0.3f - RoamStrenght)
                , .5f);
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
