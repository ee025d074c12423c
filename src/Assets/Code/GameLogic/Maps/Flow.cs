/*
 * Pushes rigidbodies along the axis of a capsule trigger like a water current and turns fish to
 * line up with it. Trigger enter and exit events keep a set of the bodies inside. FixedUpdate
 * pushes them each physics step, weakest at the capsule's rim, and Update eases each fish's target
 * rotation toward the axis. Setup, run from Start, derives the axis end points from the capsule
 * and sizes three particle systems to fill it; with ExecuteInEditMode this also runs in the
 * editor.
 */
using System.Collections.Generic;
using Assets.Code.GameLogic.Things.SpecialFishes;
using Assets.Code.Things;
using UnityEngine;

namespace Assets.Code.GameLogic.Maps
{
    [ExecuteInEditMode]
    public class Flow : MonoBehaviour
    {
        public ParticleSystem p;
        public ParticleSystem p2;
        public ParticleSystem p3;

        /// <summary>
        /// Flow direction captured once at Start; turning the object later changes fish steering in
        /// Update, which reads transform.forward live, but not the push.
        /// </summary>
        private Vector3 forward;
        private HashSet<Rigidbody> thingsIn = new HashSet<Rigidbody>();

        [SerializeField] [HideInInspector] private CapsuleCollider coll;

        public float Intensity = 1f;
        public float Power = 1f;

        private Vector3 startPoint;
        private Vector3 EndPoint;

        private void Start()
        {
            forward = transform.forward;
            Setup();
        }

        private void Update()
        {
            bool forceCheckMisses = false;
            foreach (Rigidbody rigidbody1 in thingsIn)
            {
                if (rigidbody1 == null)
                {
                    forceCheckMisses = true;
                    continue;
                }
                LivingEntity liv = rigidbody1.GetComponent<LivingEntity>();
                if (liv is Fish)
                {
                    float dot = Vector3.Dot(transform.forward, liv.Forward);
                    // Skips fish nearly perpendicular to the flow, where transform.forward*dot is
                    // close to a zero vector.
                    if (Mathf.Abs(dot) > 0.01f)
                    {
                        // Turns toward the flow or against it, whichever side dot is on, so fish
                        // align with the axis rather than all facing downstream; the rate is 5
                        // degrees per second for the local player and 30 for others.
                        liv.TargetRotation = Quaternion.RotateTowards(liv.TargetRotation, Quaternion.LookRotation(transform.forward*dot),
                            Time.deltaTime*5*(liv.IsMyPlayer? 1: 6));
                    }
                }
            }
            // Nulls are removed after the foreach, since changing a HashSet while enumerating it
            // throws.
            if (forceCheckMisses)
            {
                thingsIn.RemoveWhere(r => r == null);
            }
        }

        private void Setup()
        {
            float backIntensity = Intensity;
            // Particle speeds use 30 percent of Intensity; the field is restored at the end so
            // FixedUpdate keeps the full value.
            Intensity *= 0.3f;

            coll = GetComponent<CapsuleCollider>();
            // Treats the capsule's height as running along transform.forward, with start and end
            // half a height behind and ahead of the centre.
            startPoint = transform.position - coll.height*transform.forward/2f;
            EndPoint = startPoint + coll.height*transform.forward;
            p2.startSpeed = Intensity*2f;
            p2.startLifetime = coll.height/2f;
            p2.transform.localScale = new Vector3(coll.radius, coll.radius, coll.height);
            p2.transform.localPosition = new Vector3(0, 0, -coll.height/2f);

            p.startSpeed = Intensity*5f;
            p.startLifetime = coll.height/5f;
            p.transform.localScale = new Vector3(coll.radius, coll.radius, coll.height);
            p.transform.localPosition = new Vector3(0, 0, -coll.height/2f);

            p3.startSpeed = Intensity*5f;
            p3.startLifetime = coll.height/5f;
            p3.transform.localScale = new Vector3(coll.radius, coll.radius, coll.height);
            p3.transform.localPosition = new Vector3(0, 0, -coll.height/2f);
            Intensity = backIntensity;
        }

        private void FixedUpdate()
        {
            float bIntensity = Intensity;
            foreach (Rigidbody rb in thingsIn)
            {
                if (rb == null || !rb.gameObject.activeInHierarchy)
                {
                    continue;
                }
                float distance = DistanceFromVector(rb.position, startPoint, EndPoint);

                // Strength falls linearly from 1 on the axis to 0 at the radius: radius 4 and
                // distance 1 give 0.75; beyond the radius it goes negative, clamps to 0 and the
                // body is skipped.
                float i = 1 - (distance/coll.radius);
                ActiveThing thing = rb.GetComponent<ActiveThing>();
                if (thing is Fish)
                {
                    float dot = Vector3.Dot(transform.forward, thing.Forward);
                    // Fish facing downstream (dot 1) keep 1.01 of the strength and fish facing
                    // upstream (dot -1) only 0.01; the result is then scaled by 1.65, and salmon
                    // by a further 0.33.
                    i *= 1.01f - Mathf.Clamp01(-dot);
                    i *= 5;
                    i *= 0.33f;
                    if (thing is Salmon)
                    {
                        i *= 0.33f;
                    }
                }
                else if(thing is Food || (thing != null && thing.Dead))
                {
                    i *= 0.15f;
                }
                // Damping is computed before clamping, so a fish with i above 1 is slowed by more
                // than 20 percent; it is only applied when the push is.
                Vector3 v = rb.velocity*(1 - i*0.2f);
                if (float.IsNaN(v.x) || float.IsInfinity(v.x) ||
                    float.IsNaN(v.y) || float.IsInfinity(v.y) ||
                    float.IsNaN(v.z) || float.IsInfinity(v.z))
                {
                    continue;
                }
                i = Mathf.Clamp01(i);
                if (i > 0.0001f)
                {
                    rb.velocity = v;
                    // The push grows with the body's drag so draggy bodies still move with the
                    // flow: drag 3 gives four times the push of drag 0.
                    rb.AddForce(i*forward*Intensity*Power*(1 + rb.drag)*0.25f, ForceMode.VelocityChange);

                }
            }
            Intensity = bIntensity;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.attachedRigidbody && !thingsIn.Contains(other.attachedRigidbody))
            {
                thingsIn.Add(other.attachedRigidbody);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.attachedRigidbody)
            {
                thingsIn.Remove(other.attachedRigidbody);
            }
        }

        private float DistanceFromVector(Vector3 point, Vector3 startingPoint, Vector3 endingPoint)
        {
            Vector3 lineDirection = (endingPoint - startingPoint).normalized;
            Ray lineRay = new Ray(startingPoint, lineDirection);
            // Perpendicular distance to the infinite line through the axis, as the cross product's
            // length with the unit direction; points past either end are measured to the line's
            // extension.
            float distance = (Vector3.Cross(lineRay.direction, (point - lineRay.origin))).magnitude;
            return distance;
        }
    }
}
