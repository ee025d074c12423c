/*
 * A scepter object that ignores damage from everything except a GreenKingCrab. When that crab hits
 * it, the scepter calls GiveScepter on the crab, which mounts it on the crab's arm. Base
 * TakeDamage is never called, so no other attacker affects it.
 */
using Assets.Code.GameLogic.Things.SpecialFishes;
using UnityEngine;
using Assets.Code.Things;
using Assets.Code.GameLogic.Things.Crabs;

namespace Assets.Code.GameLogic.Things.Crabs
{
    public class KingScepter : ActiveThing
    {
        public override void TakeDamage(float damage, LivingEntity attacker, LivingEntity.DamageType type)
        {
            if (attacker is GreenKingCrab)
            {
                GreenKingCrab crab = attacker as GreenKingCrab;
                crab.GiveScepter(this);
            }
        }

        #region UNET

        void UNetVersion() { }

        public override bool OnSerialize(UnityEngine.Networking.NetworkWriter writer, bool forceAll)
        {
            bool wroteSyncVar = false;

            wroteSyncVar |= base.OnSerialize(writer, forceAll);

            return wroteSyncVar;
        }

        public override void OnDeserialize(UnityEngine.Networking.NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
        }

        #endregion
    }
}
