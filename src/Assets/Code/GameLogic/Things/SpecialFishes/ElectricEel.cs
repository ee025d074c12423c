/*
 * Electric eel behaviour: it triggers its ability when hurt or when living prey is close enough,
 * and it sinks with a small constant force. It also refuses to eat MechaEel.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class ElectricEel : Predator
    {
        public GameObject ElectirictyParticleSystem;
        public override void TakeDamage(float damage, LivingEntity Attacker, DamageType type)
        {
            base.TakeDamage(damage, Attacker, type);
            // Retaliates only while alive and with PassiveValue above 0.5.
            if (!Dead && PassiveValue > 0.5f)
            {
                Active.Activate(this);
            }
        }
        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            // In a networked session only the authoritative copy adds the sinking force, so the
            // force is applied once.
            if ((CustomNetworkManager.IsClient || CustomNetworkManager.IsServer))
            {
                if (!hasAuthority)
                    return;
            }
            if (rigidbody != null)
            {
                // Vector3.down/20 is added on every physics step, which gives a slow sink.
                rigidbody.AddForce(Vector3.down/20f);
            }
        }

        protected override void EatTarget()
        {
            base.EatTarget();
            var at = TargetToEat as ActiveThing;
            if (at && at && TargetToEat is LivingEntity && !at.Dead)
            {
                // The distance is measured in body lengths, so prey within 3 scale units sets off
                // the ability whatever the eel's size.
                float dist = Vector3.Distance(Position, TargetToEat.Position) / Scale;
                if (dist < 3 && PassiveValue > 0.5f)
                {
                    Active.Activate(this);
                }
            }
        }

        public override bool CanEatThisTing(ActiveThing thing)
        {
            if (thing is MechaEel)
                return false;
            return base.CanEatThisTing(thing);
        }
    }
}
