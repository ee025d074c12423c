/*
 * An active ability with a 1.5-second cooldown that reveals visible living entities by moving
 * their detail renderers onto a layer picked by health. It then spawns a radar projector attached
 * to the caster.
 */
namespace Assets.Code.GameLogic.Things.Abilities.Extensions.Passives {
    using Assets.Code.GameLogic.Things.Extensions;
    using UnityEngine;

    public class VisionProjector : Active {
        public override float Cooldown {
            get {
                return 1.5f;
            }
        }

        public GameObject InvisibleRadarProjector;

        public override void Activate(LivingEntity e) {
            base.Activate(e);
            // Show enemies on radar
            foreach (ActiveThing thing in e.Branch.ObjectsVisible) {
                LivingEntity target = thing as LivingEntity;
                // The cast gives null for things that are not living, and comparing with true also
                // skips destroyed Unity objects.
                if (target == true) {
                    var details = target.GetDetailRenderers;
                    for (int i = 0; i < details.Count; i++) {
                        var det = details[i];
                        // One layer is used above half of maximum health, and another at or below
                        // half.
                        det.gameObject.layer = (target.Health > target.MaxHealth * 0.5f) ? 10 : 17;
                        det.gameObject.SetActive(target.MediumDetail == det.HD);
                    }
                }
            }

            var radarProj = Instantiate(InvisibleRadarProjector.gameObject).GetComponent<Projector>();
            radarProj.transform.parent = e.transform;

            // Scale grows with the caster, for example a scale of 2 gives 3 on every axis. The
            // projector sits 5 units above, and the 90-degree pitch aims it downward.
            radarProj.transform.localScale = Vector3.one + (Vector3.one * e.Scale);
            radarProj.transform.localPosition = Vector3.zero + Vector3.up * 5;
            radarProj.transform.localEulerAngles = new Vector3(90, -360, -360);
        }
    }
}
