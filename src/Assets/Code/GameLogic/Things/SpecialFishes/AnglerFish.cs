/*
 * Predator that mostly lies in wait. It slows its swim animation, grabs any visible meat first,
 * hunts living prey only within two body scales, and confronts others only one time in ten. The
 * food search filters visible food by value, type, skin and line of sight. While seeking food it
 * drifts, switching swimming on and off by PassiveValue.
 */
using Assets.Code.Things;
using UnityEngine;
using Meat = Assets.Code.Things.Foods.Meat;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class AnglerFish : Predator
    {
        public float Fade;
        public float FadeDelay;

        protected override void SetupDrag()
        {
            base.SetupDrag();

            // Set after the base call so that it replaces whatever base sets.
            SwimAnimSpeedModifier = 0.4f;
        }

        protected override void FindTargetToEat()
        {
            if (TargetToEat == null)
            {
                // Returns on the first match in View order, and meat is taken at any distance.
                for (var i = 0; i < View.thingsIn.Count; i += 1)
                {
                    var meat = View.thingsIn[i] as Meat;
                    if (meat != null)
                    {
                        StartHunting(meat);
                        return;
                    }
                    var entity = View.thingsIn[i] as LivingEntity;
                    // With Scale 1.5, prey must be closer than 3 units.
                    if (entity != null && Vector3.Distance(entity.Position, Position) < 2 * Scale && CanEatThisTing(entity))
                    {
                        StartHunting(entity);
                        return;
                    }
                }
            }
        }

        protected override void FindFoodDM()
        {
            for (var i = 0; i < View.thingsIn.Count; i += 1)
            {
                var food = View.thingsIn[i] as Food;
                // Food worth less BonusValue than its own Scale is ignored.
                if (food == null || food.BonusValue < Scale)
                {
                    continue;
                }
                // LightFood is never hunted here.
                if (food is Foods.LightFood)
                {
                    continue;
                }
                else if (food.GetType() == PrefFoodType)
                {
                    StartHunting(food);
                    break;
                }
                else
                {
                    // Other foods need an exp value of at least half of Scale, and plate-skinned
                    // food needs a beak.
                    if (food.GetExpValue() < Scale / 2)
                    {
                        continue;
                    }
                    if (food.Skin == SkinType.Plate && Mouth != MouthType.Beak)
                    {
                        continue;
                    }
                    var direction = food.Position - Position;
                    var distance = direction.magnitude;
                    RaycastHit hit;
                    // A hit on the vision-blocking mask before the food means the view is blocked,
                    // so the food is skipped.
                    if (Physics.Raycast(new Ray(Position, direction.normalized), out hit, distance, AutoSerializedAsset<GameConfig>.Asset.BlockVisionLayerMask))
                    {
                        continue;
                    }
                    StartHunting(food);
                    break;
                }
            }
        }

        public override void Confront(ActiveThing other)
        {
            // Random.Range below 10 out of 100 gives about a 10% chance.
            if (Random.Range(0f, 100f) < 10)
                base.Confront(other);
        }

        protected override void RandomMovement(float ACTION = 1)
        {
            // Below 0.3 PassiveValue it swims and sometimes turns, and above 0.8 it stops. In
            // between, IsSwimming keeps its last value.
            if (state == State.SeekingFood)
            {
                if (PassiveValue < 0.3f)
                {
                    base.RandomMovement(ACTION);
                    if (Chance(40f))
                    {
                        var eulerAngles = TargetRotation.eulerAngles;
                        // Picks a random pitch of -30 to +2 and a yaw of ±30, blends it toward
                        // home by 0.3 - RoamStrenght, then moves halfway there. Adding
                        // Vector3.forward keeps LookRotation away from a zero vector when at home.
                        TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.Lerp(Quaternion.Euler(new Vector3(eulerAngles.x + Random.Range(-30f, 2f), eulerAngles.y + Random.Range(-30f, 30f), eulerAngles.z)), Quaternion.LookRotation((this.Home - this.Position) + Vector3.forward), 0.3f - RoamStrenght), 0.5f);
                    }
                    IsSwimming = true;
                }
                else if (PassiveValue > 0.8f)
                {
                    IsSwimming = false;
                }
            }
            else
            {
                base.RandomMovement(ACTION);
            }


        }
    }
}
