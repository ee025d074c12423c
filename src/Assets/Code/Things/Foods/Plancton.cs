/*
 * A plankton cloud that shrinks as creatures swim through it and passes part of its size to them
 * as experience. Its particle emission follows its current size.
 */
using Assets.Code.GameLogic;
using Assets.Code.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Assets.Code.Things;

namespace Assets.Code.Things.Foods
{
    public class Plancton : Food
    {
        /// <summary>
        /// Start raises it and OnDestroy lowers it, so it counts live plankton.
        /// </summary>
        public static int Amount = 0;
        private ParticleSystem _particleSystem;
        
        protected override void Start()
        {
            base.Start();
            Amount++;
        }
        
        protected override void OnDestroy()
        {
            base.OnDestroy();
            Amount--;
        }
        
        private void OnTriggerEnter(Collider other)
        {
            if (other.attachedRigidbody == null)
            {
                return;
            }
            LivingEntity entity = other.attachedRigidbody.GetComponent<LivingEntity>();
            if (entity != null)
            {

                // The bite grows with the creature's size and speed but never exceeds the size
                // that is left. A creature at Scale 2 moving at speed 10 takes 0.25 and gains
                // about 0.083 experience.
                float sizeToMove = Mathf.Clamp(0.05f + entity.Scale * entity.rigidbody.velocity.magnitude / 100, 0, _scale);
                entity.Experience += sizeToMove / 3;
                // The setter clamps to MinSize..MaxSize, so the cloud never shrinks below MinSize.
                Scale -= sizeToMove;
                    
            }
        }

        public override float Scale {
            get { return _scale; }
            set
            {
                _scale = Mathf.Clamp(value, MinSize, MaxSize);

                _particleSystem = GetComponent<ParticleSystem>();
                // Emission rate and lifetime are both ten times the size, so Scale 0.5 gives 5
                // particles per second, each living 5 s.
                _particleSystem.emissionRate = 10 * _scale;
                _particleSystem.startLifetime = 10 * _scale;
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
