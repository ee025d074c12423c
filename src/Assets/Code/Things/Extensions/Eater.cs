/*
 * Each physics step collects the eatable things just ahead of a living entity. It sphere-casts
 * from this object along the owner's forward direction on layer 10 and fills thingsIn with each
 * hit rigidbody's IEatable. It skips the owner itself, and trigger hits that are not a
 * PassiveFloater. The cast radius comes from the SphereCollider, read once at Start and widened by
 * 1.2. It is multiplied by the world scale, which is refreshed whenever the owner raises OnScale.
 */
using System.Collections.Generic;
using Assets.Code.GameLogic.Things;
using UnityEngine;

namespace Assets.Code.Things.Extensions
{
    [ExecuteInEditMode]
    public class Eater : MonoBehaviour
    {
        public LivingEntity Main;
        private float radius;
        private float scale;

        /// <summary>
        /// Fixed buffer of ten hits; a non-alloc cast keeps at most this many.
        /// </summary>
        private RaycastHit[] hits = new RaycastHit[10];

        public List<IEatable> thingsIn = new List<IEatable>(10);

        public float Radius
        {
            get { return radius; }
        }

        private void Start()
        {
            if (Application.isPlaying)
            {
                if (!Main)
                {
                    Main = GetComponentInParent<LivingEntity>();
                    Debug.Log("NULL MAIN  " + Main);
                }
                RecalculateScale(0);
                Main.OnScale += RecalculateScale;
                radius = GetComponent<SphereCollider>().radius;
                radius *= 1.2f;
                // The collider only supplies the size, so it is switched off after its radius is
                // read.
                GetComponent<SphereCollider>().enabled = false;
            }
            
        }

        private void RecalculateScale(float f)
        {
            scale = transform.lossyScale.x;
        }

        private void OnDisable()
        {
            thingsIn.Clear();
        }

        void FixedUpdate()
        {
            // The non-alloc cast leaves unused slots as they were. Every distance is set high
            // first, so stale slots fail the over-1000 check below.
            for (int i = 0; i < hits.Length; i++)
            {
                hits[i].distance = 99999;
            }
            if (thingsIn.Count > 0)
            {

                thingsIn.Clear();
            }
            float radiusPower = 1;

            if (!CustomNetworkManager.IsClient && !CustomNetworkManager.IsClient && Main.IsMyPlayer)
            {
                // The owner's player gets a cast sphere 1.5 times wider.
                radiusPower = 1.5f;
            }

            // Example: a collider radius of 1 becomes 1.2. At scale 2 the sphere radius is 2.4
            // (3.6 with the boost), and it travels 3.6.
            Physics.SphereCastNonAlloc(transform.position, radius * scale * radiusPower, Main.transform.localRotation * Vector3.forward, hits, radius*scale*1.5f, (1 << 10), QueryTriggerInteraction.Collide);

            for (int i = 0; i < hits.Length; i++)
            {
                if (hits[i].distance > 1000)
                {
                    continue;
                }
                if (hits[i].rigidbody != null)
                {
                    IEatable edible = hits[i].rigidbody.GetComponent<IEatable>();
                    var living = edible as LivingEntity;
                    if (living == Main)
                    {
                        continue;
                    }
                    // Ghost - players are triggers
                    if (hits[i].collider.isTrigger && !(edible is PassiveFloater))
                    {
                        continue;
                    }


                    thingsIn.Add(edible);
                }
            }
        }
    }
}
