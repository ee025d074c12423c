/*
 * A predator that needs air: it pitches up steeply when low on oxygen, drifts back toward Home
 * when deep, and lays at most one egg.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class Orca : Predator
    {
        public AirBreathing breathing;

        protected override void Start()
        {
            base.Start();
            // RandomMovement reads this component, so the object must carry an AirBreathing.
            breathing = GetComponent<AirBreathing>();
        }

        protected override void RandomMovement(float ACTION = 1)
        {
            base.RandomMovement(ACTION);

            if (Chance(10))
            {
                Vector3 euler = TargetRotation.eulerAngles;

                if (breathing.Oxygen < 0.3f)
                {
                    // Pitch -80 points the nose nearly straight up in Unity, and roll is cleared.
                    TargetRotation = Quaternion.Euler(-80, euler.y, 0);
                }
            }

            if (Chance(30))
            {
                Vector3 euler = TargetRotation.eulerAngles;

                if (Position.y < -10)
                {
                    // Below y -10 it blends a random pitch and yaw nudge with a heading toward
                    // Home, weighted by 0.3 - RoamStrenght.
                    TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.Lerp(Quaternion.Euler(new Vector3(euler.x + UnityEngine.Random.Range(-25f, 2f), euler.y + UnityEngine.Random.Range(-30f, 30f), euler.z)), Quaternion.LookRotation((Home - Position) + Vector3.forward), 0.3f - RoamStrenght), 0.5f);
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
