/*
 * Ghost shark: a Shark that hunts any smaller living creature it confronts and steers its velocity
 * along its facing.
 */
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class GhostShark : Shark
    {
        public override void Confront(ActiveThing other)
        {
            base.Confront(other);
            if (other is LivingEntity && !(other is GhostShark) && other.Scale < Scale)
            {
                StartHunting((IEatable)other);
            }
        }
        /// <summary>
        /// Reverse input eases velocity toward one unit backward. Otherwise the speed is kept but
        /// redirected along forward, at five times the rate, so the shark cannot drift sideways.
        /// </summary>
        protected override void RedirectVelocity()
        {
            if (GoVector.z < 0)
            {
                rigidbody.velocity = Vector3.Lerp(rigidbody.velocity, -transform.forward, Time.fixedDeltaTime);
            }
            else
            {
                rigidbody.velocity = Vector3.Lerp(rigidbody.velocity, transform.forward * rigidbody.velocity.magnitude,
                    Time.fixedDeltaTime*5f);
            }

        }
    }

}
