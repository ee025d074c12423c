/*
 * Base for active abilities: Apply subscribes a fixed-step countdown of the entity's
 * ActiveCooldown and shows the MyActive panel when the entity is the player's, and Activate
 * restarts that countdown from the subclass's Cooldown.
 */
namespace Assets.Code.GameLogic.Things.Abilities
{
    using UnityEngine;

    public abstract class Active : MonoBehaviour
    {
        public Texture2D Icon;

        public abstract float Cooldown { get; }
        [Multiline(3)]

        public string Description = "missing active description";

        public virtual void Apply(LivingEntity e)
        {
            e.OnFixedUpdate += (f) => { e.ActiveCooldown -= f; };

            if(PlayerController.Instance != null && e == PlayerController.Instance.CurrentLivingEntity)
            
                MyActive.Instance.gameObject.SetActive(true);
            
        }

        public virtual void Activate(LivingEntity e)
        {
            e.ActiveCooldown = Cooldown;
        }
    }
}
