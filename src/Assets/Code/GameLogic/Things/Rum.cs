/*
 * Defines a poisonous physics item that counts its live instances in a static counter and lets
 * every live instance be destroyed at once through a shared static callback. Awake increments the
 * counter and subscribes a destroy closure, and OnDestroy decrements the counter. Setting Scale
 * clamps the value, applies it uniformly and sets a very light mass.
 */
using Assets.Code.GameLogic.Things.Referencing;
using UnityEngine;
using UnityEngine.Networking;
using System;

namespace Assets.Code.GameLogic.Things
{
    public class Rum : ActiveThing
    {
        /// <summary>
        /// Number of Rum instances currently alive.
        /// </summary>
        public static int amount = 0;

        public static Action DestroyAllRum;

        public override bool IsPoisonous => true;

        protected override void Awake()
        {
            base.Awake();

            amount++;

            // Each instance appends its own closure to the shared delegate, so invoking
            // DestroyAllRum runs one closure per instance that has passed Awake.
            DestroyAllRum += () =>
            {
                // Unity's overloaded null check is true for an already destroyed object, so
                // closures left by destroyed instances do nothing.
                if (this != null)
                {
                    Destroy(gameObject); //DestroyNetwork crash editor
                }
            };
        }

        protected override void Start()
        {
            base.Start();
            // Start runs after Awake, so this 0.1 mass replaces the 0.001 set by any earlier Scale
            // assignment.
            rigidbody.mass = 0.1f;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            amount--;
        }

        public override float Scale
        {
            get { return _scale; }
            set
            {
                // For example, 0 becomes 0.1 and 80 becomes 50.
                _scale = Mathf.Clamp(value, 0.1f, 50);

                if (rigidbody == null)
                {
                    rigidbody = GetComponent<Rigidbody>();
                }

                rigidbody.mass = 0.001f;
                transform.localScale = new Vector3(_scale, _scale, _scale);
            }
        }

        private void UNetVersion()
        {
        }

        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool wrote = false;

            wrote = base.OnSerialize(writer, forceAll) || wrote;

            return wrote;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
        }
    }
}
