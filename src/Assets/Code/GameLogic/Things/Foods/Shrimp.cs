/*
 * Meat that crawls along the ground or tumbles while swimming, and blends its walk and swim
 * animations to match. FixedUpdate drives the movement on the side with authority, and Update
 * refreshes the animation on a timer. Taking damage sets IsDead, which stops both.
 */
using System;
using Assets.Code.GameLogic;
using Assets.Code.Generic;
using Assets.Code.Things;
using UnityEngine;
using Assets.Code.Things.Foods;
using UnityEngine.Networking;

namespace Assets.Code.GameLogic.Things.Foods
{
    public class Shrimp : Meat
    {
        /// <summary>
        /// Start raises it and OnDestroy lowers it, so it counts live shrimp.
        /// </summary>
        public static int Amount = 0;
        private Animation Animation;
        private float updateTime;
        private bool _isGrounded;
        private bool IsDead;

        public override void TakeDamage(float damage, LivingEntity attacker, LivingEntity.DamageType type)
        {
            base.TakeDamage(damage, attacker, type);
            IsDead = true;

            Animation.Stop();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Amount--;
        }
        
        
        protected override void Start()
        {
            base.Start();
            Amount++;
            Animation = GetComponent<Animation>();
        }

        protected override void Update()
        {
            base.Update();
            if(IsDead)
            {
                return;
            }

            updateTime += Time.deltaTime;
            // The timer fires once it passes 0.1 s but takes off 0.2 s. After the first refresh at
            // 0.1 s, later refreshes come about every 0.2 s.
            if (updateTime > 0.1f)
            {
                if (Dead)
                {
                    Animation.Stop();
                    return;
                }
                float speed = 0.5f + Magnitude;

                Animation.Blend("Walk", _isGrounded ? 1 : 0);
                Animation.Blend("Swim", _isGrounded ? 0 : 1);
                // Swim playback speeds up with movement and slows with size. Magnitude 1 and Scale
                // 1 give a speed of 1.5 and a swim rate of 1.0.
                Animation["Swim"].speed = 0.5f + speed / (3 * Scale);
                updateTime -= 0.2f;
            }
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();

            if (rigidbody == null)
            {
                return;
            }

            if (!hasAuthority && CustomNetworkManager.IsClient)
            {
                return;
            }

            if (IsDead)
            {
                return;
            }

            // Random.Range with ints returns 0 to 99, so only 96 to 99 pass, and about 4% of
            // physics steps re-check the ground.
            if (UnityEngine.Random.Range(0, 100) > 95)
            {
                // The ray length grows with size, reaching 1.5 units at Scale 2. The layer mask is
                // used as given.
                if (Physics.Raycast(new Ray(transform.position, transform.up * -1), out RaycastHit hit, 0.5f + 0.5f * Scale, 256))
                {
                    _isGrounded = true;
                }
                else
                {
                    _isGrounded = false;
                }
            }
            if (_isGrounded)
            {
                // On the ground the shrimp is pushed along its own negative right axis on every
                // step. In open water it gets torque around world forward instead.
                rigidbody.AddForce(transform.right * -0.05f, ForceMode.VelocityChange);
            }
            else
            {
                rigidbody.AddTorque(Vector3.forward * 0.1f);
            }
        }

        // UNet stuff below 
        void UNetVersion(){}
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool wroteSyncData = false;
            bool baseWroteSyncData = base.OnSerialize(writer, forceAll);
            return wroteSyncData || baseWroteSyncData;
        }
        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
        }
    }
}
