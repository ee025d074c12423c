/*
 * On any collision with a living entity's rigidbody, the zone stuns it for half a second, halves
 * its velocity, adds 7 along the zone's down direction, and deals a small amount of normal damage.
 */
using UnityEngine;

namespace Assets.Code.GameLogic.Maps
{
    public class ZombieHandCatchZone : MonoBehaviour
    {
        public ZombieHand Hand;

        void OnCollisionEnter(Collision collision)
        {
            if (collision.collider.attachedRigidbody != null)
            {
                var le = collision.collider.attachedRigidbody.GetComponent<LivingEntity>();
                if (le != null)
                {
                    le.Stun(0.5f);
                    le.rigidbody.velocity *= 0.5f;
                    le.rigidbody.velocity += -transform.up * 7;
                    le.TakeDamage(0.02f, null, LivingEntity.DamageType.Normal);
                }
            }
        }

    }
}
