/*
 * Base class for ultimates, holding an icon and a description, with apply, activate and deactivate
 * hooks that subclasses can override.
 */
namespace Assets.Code.GameLogic.Things.Abilities {
    using Assets.Code.GameLogic.Things.Extensions;
    using UnityEngine;
    using UnityEngine.UI;

    public abstract class Ultimate : MonoBehaviour {
        public Texture2D Icon;

        [Multiline(3)]
        public string Description = "missing active description";

        public virtual void Apply(LivingEntity e) {
            // Only the entity the local player controls shows the ultimate UI; the null check
            // avoids an error when there is no controller.
            if (PlayerController.Instance != null && e == PlayerController.Instance.CurrentLivingEntity) {
                MyUltimate.Instance.gameObject.SetActive(true);
            }
        }
        public virtual void Activate(LivingEntity e) { }
        public virtual void Deactivate(LivingEntity e) { }
    }
}
