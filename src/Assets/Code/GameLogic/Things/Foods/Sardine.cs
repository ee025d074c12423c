/*
 * Meat that stops swimming once it is hit. Taking damage sets IsDead, which freezes the shader
 * animation and switches off the Boid component. FixedUpdate copies the transform position into
 * Position on each physics step.
 */
using Assets.Code.Things.Foods;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Code.GameLogic.Things.Foods
{
    public class Sardine : Meat
    {
        private bool _isDead;

        private MeshRenderer r;

        public bool IsDead {
            get { return _isDead; }
            set {
                // Setting the value it already holds does nothing, so repeated hits don't rebuild
                // the property block.
                if(_isDead != value)
                {
                    _isDead = value;
                    if (r == null)
                    {
                        // The renderer is looked up on the first real change and cached after
                        // that.
                        r = GetComponentInChildren<MeshRenderer>();
                    }
                    MaterialPropertyBlock block = new MaterialPropertyBlock();
                    // A shader speed of 0 freezes the swimming motion of a dead fish and 1
                    // restores it. The fresh block carries only this one property.
                    block.SetFloat("_Speed", value ? 0 : 1);
                    r.SetPropertyBlock(block);
                    GetComponent<Boid>().enabled = !value;
                }
            }
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            Position = transform.position;
        }

        public override void TakeDamage(float damage, LivingEntity attacker, LivingEntity.DamageType type)
        {
            base.TakeDamage(damage, attacker, type);
            IsDead = true;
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
