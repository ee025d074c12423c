/*
 * Base class for passives, with icon and description fields and an Apply hook that subclasses
 * extend.
 */
namespace Assets.Code.GameLogic.Things.Abilities {
    using UnityEngine;

    public abstract class Passive : MonoBehaviour {
        public Texture2D Icon;

        [Multiline(15)]
        public string Description = "missing passive description";

        public virtual void Apply(LivingEntity e) { }
    }
}
