/*
 * Extends Crab's target search. When the base FindTargetToEat picks nothing and a View exists, it
 * takes the first LivingEntity in View.thingsIn that is smaller than 1.5 times its own scale and
 * is neither an EvilCrab nor Food. Because the loop stops at the first match, list order decides
 * the target.
 */
using UnityEngine;
using Assets.Code.GameLogic.Things.Group;

namespace Assets.Code.GameLogic.Things.Crabs
{
    public class EvilCrab : Crab
    {
        protected override void FindTargetToEat()
        {
            base.FindTargetToEat();
            if (this.TargetToEat == null && this.View != null)
            {
                for (int i = 0; i < this.View.thingsIn.Count; i++)
                {
                    ActiveThing at = this.View.thingsIn[i];
                    // For example, at Scale 2 only things below scale 3 qualify.
                    if (at is LivingEntity && at.Scale < this.Scale * 1.5f && !(at is EvilCrab) && !(at is Assets.Code.Things.Food))
                    {
                        this.TargetToEat = at;
                        break;
                    }
                }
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
