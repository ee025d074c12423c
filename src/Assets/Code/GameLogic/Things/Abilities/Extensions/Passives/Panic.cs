/*
 * Raises an entity's panic value each time a predator of another kind targets it, and lets the
 * value drain over time. Babies compare the predator with their adult fish's type, other entities
 * with their own type, so a predator of the same kind never counts. The local player's camera also
 * blends in a scare animation.
 */
namespace Assets.Code.GameLogic.Things.Abilities.Extensions.Passives {
    using Assets.Code.Generic;
    using Assets.Code.GameLogic.Things.SpecialFishes;
    using UnityEngine;

    public class Panic : Passive {
        public override void Apply(LivingEntity e) {
            base.Apply(e);
            if (e is Baby) {
                Baby b = e as Baby;
                e.OnGotTargeted += (thing) => {
                    if (thing is Predator && thing.GetType() != b.AdultFish.GetType()) {
                        // Each qualifying targeting adds 0.33, so three of them take the value
                        // from 0 to 0.99.
                        e.PassiveValue += 0.33f;
                        if (e.IsMyPlayer) {
                            InGameCamera.Instance.GetComponent<Animation>().Blend("CameraScareAnimation");
                        }
                    }
                };
            } else {
                e.OnGotTargeted += (thing) => {
                    if (thing is Predator && thing.GetType() != e.GetType()) {
                        e.PassiveValue += 0.33f;
                        if (e.IsMyPlayer) {
                            InGameCamera.Instance.GetComponent<Animation>().Blend("CameraScareAnimation");
                        }
                    }
                };
            }
            e.OnFixedUpdate += f => {
                // Drains by f/15 on each fixed update, and only while the value is positive.
                if (e.PassiveValue > 0) e.PassiveValue -= f / 15f;
            };
        }
    }
}
