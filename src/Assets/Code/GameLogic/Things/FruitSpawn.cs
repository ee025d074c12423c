/*
 * Grows fruit on a spring joint and respawns it once the fruit is gone. FixedUpdate runs a
 * two-state loop. With no fruit it counts down respawnDelay, creates the joint if needed, spawns
 * the prefab at the joint anchor and connects it. With a fruit attached it grows that fruit up to
 * MaxSize. OnJointBreak clears Current, which starts the countdown again.
 */
using Assets.Code.Things.Foods;
using UnityEngine;

#pragma warning disable 0618

namespace Assets.Code.GameLogic.Things
{
    [RequireComponent(typeof (Rigidbody))]
    public class FruitSpawn : MonoBehaviour
    {
        public Fruit PrefabFruit;

        private SpringJoint joint;

        [SerializeField]
        private Fruit Current;

        private float GrowRate = 1;
        [SerializeField]
        private float _delay;
        private bool spawning;

        [SerializeField]
        private float respawnDelay = 30f;

        void Start()
        {
        }

        /// <summary>
        /// The low break force and torque (1) let a light pull tear the fruit off. Unity then
        /// removes the broken joint, so FixedUpdate builds a new one here.
        /// </summary>
        private void CreateJoint()
        {
            joint = gameObject.AddComponent<SpringJoint>();

            joint.spring = 200;
            joint.damper = 1;
            joint.minDistance = 0.01f;
            joint.maxDistance = 0.05f;
            joint.breakForce = 1;
            joint.breakTorque = 1;
        }

        private void FixedUpdate()
        {
            if (Current == null)
            {
                // The spawning flag makes the delay reset only once per empty period, not on every
                // physics step.
                if (!spawning)
                {
                    spawning = true;

                    _delay = respawnDelay;

                }
                _delay -= Time.fixedDeltaTime;

                if (_delay <= 0)
                {
                    if (joint == null)
                    {
                        CreateJoint();
                    }

                    Current =
                            (Instantiate(PrefabFruit.gameObject, this.transform.position + joint.anchor, Quaternion.identity) as GameObject).GetComponent<Fruit>();

                    
                    // Each fruit starts at the prefab's MinSize and grows from there.
                    Current.Scale = PrefabFruit.MinSize;
                    joint.connectedBody = Current.rigidbody;
                    spawning = false;
                }
            }
            else
            {
                
                if (Current.Scale < Current.MaxSize)
                {
                    // Grows 0.005 × GrowRate per physics step, so 100 steps add 0.5 at the default
                    // rate.
                    Current.Scale += 0.005f * GrowRate;
                }
            }
        }

        private void OnJointBreak(float breakForce)
        {
            Current = null;
        }
    }
}
