/*
 * Each late update turns this transform toward the entity's target rotation, or, with
 * KeepLookingOnBite set while jointed to a bitten body, toward the joint's connected anchor. The
 * rotation captured in Awake is multiplied back in so the model's rest offset survives.
 */
using Assets.Code;
using UnityEngine;

namespace Assets.Game.Code.Entities.Display
{
    public class FollowTargetRotation : MonoBehaviour
    {
        public LivingEntity e;
        private Quaternion targetRotation;

        private Quaternion initialRotation;

        public bool KeepLookingOnBite;
        public float Strenght = 0.5f;
        public float speed=1f;

        private void Awake()
        {
            initialRotation = transform.rotation;
        }

        private void LateUpdate()
        {
            if (e == null || e.Dead || (e._joint != null && !KeepLookingOnBite) || e.Stunned) return;

            if (!KeepLookingOnBite || !e._joint || !e._joint.connectedBody || e.BittenInto == null)
            {
                // The smoothed target moves a 3 × speed × deltaTime fraction per frame; Strenght
                // then blends toward it unclamped, so values above 1 overshoot.
                targetRotation = Quaternion.Lerp(targetRotation, e.TargetRotation, Time.deltaTime*3*speed);
                {
                    transform.rotation = Quaternion.LerpUnclamped(transform.rotation, Quaternion.LookRotation(targetRotation*Vector3.forward , e.transform.up) * initialRotation, Strenght);
                }
            }
            else
            {
                var pos = e._joint.connectedBody.transform.position + e._joint.connectedAnchor;
                transform.rotation = Quaternion.LerpUnclamped(transform.rotation, Quaternion.LookRotation(pos - transform.position, e.transform.up)*initialRotation, Strenght);
            }


        }
    }
}
