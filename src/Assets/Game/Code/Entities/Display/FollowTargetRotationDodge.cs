/*
 * Turns this object each frame toward the owner's TargetRotation facing, keeping the offset it had
 * at Start. It can also bend that facing away from nearby surfaces. With DoRaycast on, FixedUpdate
 * casts along the target direction against layers 8 and 9. On a hit it stores a unit direction
 * toward a point lifted off the hit along its normal. LateUpdate smooths that direction and blends
 * it in by a weight, which rises or falls at 3 per second depending on whether the last cast hit.
 * With OnlyOnCollision set, no turn is applied while the weight is near zero.
 */
using Assets.Code;
using UnityEngine;

namespace Assets.Game.Code.Entities.Display
{
    public class FollowTargetRotationDodge : MonoBehaviour
    {
        public LivingEntity Display;

        /// <summary>
        /// World rotation taken at Start and multiplied on after the look rotation, so the model's
        /// own orientation offset is kept.
        /// </summary>
        private Quaternion initialRotation;

        public float Strenght = 0.5f;

        public float RaycastLenght=1f;
        public float OffsetMultiplier = 0.33f;
        public bool DoRaycast;
        public bool Negative;
        public Vector3 rayCastDirection = Vector3.forward;
        private Vector3 additionalPosition = Vector3.zero;
        private Vector3 additionalPositionSmoothed = Vector3.zero;

        public bool OnlyOnCollision;

        private bool applyAdditionalPos;
        private float additionalPosWeight;

        public float Intensity=1f;
        void Start()
        {
            initialRotation = transform.rotation;
        }



        void LateUpdate()
        {
            if (DoRaycast)
            {
                additionalPositionSmoothed = Vector3.Lerp(additionalPositionSmoothed, additionalPosition, Time.deltaTime * 3);
                if (additionalPosWeight > 0.01f)
                {
                    // Strenght*Intensity is an unclamped per-frame factor: 0.5 moves halfway each
                    // frame, and values above 1 overshoot the target.
                    transform.rotation =
                        Quaternion.LerpUnclamped(transform.rotation,
                            Quaternion.LookRotation(
                                Vector3.Lerp(Display.TargetRotation * Vector3.forward, additionalPositionSmoothed,
                                    additionalPosWeight), Display.transform.up) * initialRotation, Strenght*Intensity);
                }
                else if(!OnlyOnCollision)
                {
                    transform.rotation = 
                        Quaternion.LerpUnclamped(transform.rotation, 
                            Quaternion.LookRotation(Display.TargetRotation * Vector3.forward , Display.transform.up) * initialRotation, Strenght * Intensity);
                }


                // Example: after a hit the weight climbs from 0 to 1 in about a third of a second,
                // and it falls back as fast once casts miss.
                additionalPosWeight += (applyAdditionalPos ? Time.deltaTime : -Time.deltaTime) * 3;
                additionalPosWeight = Mathf.Clamp01(additionalPosWeight);
            }
            else
            {
                transform.rotation = 
                    Quaternion.LerpUnclamped(transform.rotation,
                        Quaternion.LookRotation(Display.TargetRotation * Vector3.forward , Display.transform.up) * initialRotation, Strenght * Intensity);

                // This branch leaves the weight unclamped. The clamp in the raycast branch brings
                // it back into 0..1 once DoRaycast is on again.
                additionalPosWeight -= Time.deltaTime;
            }
        }

        void FixedUpdate()
        {
            if (DoRaycast)
            {
                RaycastHit hit;
                if (Physics.Raycast(transform.position, Display.TargetRotation * rayCastDirection, out hit, RaycastLenght * Display.Scale, 1 << 8 | 1 << 9))
                {
                    // The target point sits RaycastLenght*OffsetMultiplier*Scale off the surface;
                    // for example 1*0.33*2 gives 0.66 units along the normal.
                    additionalPosition = hit.point + hit.normal * RaycastLenght * OffsetMultiplier * Display.Scale;
                    // Only the direction from this object is kept, reversed when Negative is set.
                    additionalPosition = (additionalPosition - transform.position).normalized * (Negative ? -1f : 1f);
                    applyAdditionalPos = true;
                }
                else
                {
                    applyAdditionalPos = false;
                }
            }
        }

        private void OnDrawGizmos()
        {
            if (DoRaycast && enabled)
            {
                Gizmos.color = Color.red;

                // This line uses RaycastLenght without Display.Scale, so it matches the cast
                // length only at scale 1.
                Gizmos.DrawLine(transform.position, transform.position + Display.TargetRotation * rayCastDirection.normalized * RaycastLenght);
            }
        }
    }
}
