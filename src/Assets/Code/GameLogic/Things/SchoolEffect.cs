using System;
using Assets.Code;
using Assets.Code.Things;
using Assets.Code.GameLogic.Things.Foods;
using UnityEngine;

namespace Assets.Code.GameLogic.Things
{
    /// <summary>
    /// Schoal of fish effect.
    /// </summary>
    public class SchoolEffect : PassiveSpawn
    {
        /// <summary>
        /// While we route to random place we want adjust this values
        /// </summary>
        [Range(0, 1)] public float Speed = 1f;

        [Range(0, 1)] public float RotationSpeed = 1f;

        /// <summary>
        /// Random routing position
        /// </summary>
        private Vector3 position;

        //Entities we need to avoid (can be player or other entity)
        public LivingEntity[] entitiesToAvoid;

        private bool isBoid = false;

        // Use this for initialization
        protected override void Start()
        {
            base.Start();
            isBoid = ToSpawn.GetComponent<Boid>() != null; //if it's Boid we can use home position trick, and it's even smarter
        }

        /// <summary>
        /// Helepers for DudeFoods
        /// </summary>
        private static Predicate<Food> ty;

        //How we do it:
        //Rigidboy don't really supporting better "velocity mathing" then ForceWalk, except DudeFoods maybe.
        //Each few frames we receive random destination around our school, so we deviate sometimes.
        //All fish observe these actions, resolve where we should go, and tend to go that way.
        //Type of fish flock make little in this designe. 
        //To add Predators and other interactions to this system, we need to add them to "Entities".



        // Update is called once per frame
        private void FixedUpdate()
        {
            if (UnityEngine.Random.Range(0, 100) > 95)
            {
                position = transform.position +
                           new Vector3(UnityEngine.Random.Range(-radius, radius),
                               Mathf.Clamp(UnityEngine.Random.Range(-radius, radius), -99999, ActiveThing.WaterLevel),
                               UnityEngine.Random.Range(-radius, radius));

                if (isBoid == true)
                {
                    for (int i = 0; i < _spawned.Count; i++)
                    {
                        if (_spawned[i] != null)
                            _spawned[i].GetComponent<Boid>().Home = position;
                    }
                }
            }

            _spawned.RemoveAll(food => food == null);
            if (isBoid == true) return;

            for (int i = 0; i < _spawned.Count; i++)
            {
                if (_spawned[i] == null || _spawned[i].enabled == false || (_spawned[i] as Sardine).IsDead == true ||
                    _spawned[i].rigidbody == null)
                    continue;

                _spawned[i].rigidbody.velocity = Vector3.Lerp(_spawned[i].rigidbody.velocity,
                    _spawned[i].rigidbody.transform.forward*_spawned[i].rigidbody.velocity.magnitude*0.95f,
                    Time.fixedDeltaTime* 5f);

                _spawned[i].rigidbody.AddRelativeForce(Vector3.forward*0.95f* Speed);

                _spawned[i].rigidbody.MoveRotation(Quaternion.Lerp(_spawned[i].rigidbody.rotation,
                    Quaternion.LookRotation(position - _spawned[i].rigidbody.position), Time.deltaTime* 2f* RotationSpeed));
            }
        }

        private void OnDrawGizmos()
        {
            Gizmos.color = new Color(0, 1, 0, 0.5f);
            Gizmos.DrawSphere(transform.position, radius);
        }
    }
}
