/*
 * Salmon is a Predator whose only addition is in Survival mode: once it is lost from its
 * migration, it leaves its group and turns off group making. It sends no network state of its own.
 */
using Assets.Code.GameLogic.Things.Foods;
using Assets.Code.GameLogic.UI.Settings;
using Assets.Code.Things.Foods;
using DigitalSalmon;
using UnityEngine;
using UnityEngine.Networking;
using XInputDotNetPure;
using Object = UnityEngine.Object;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class Salmon : Predator
    {
        protected override void SeekFood()
        {
            base.SeekFood();
            if(Gameplay.GM == Gameplay.Mode.Survival)
            {
                // The Group check lets this run once. After RemoveLivingEntity, Group is expected
                // to be null, and MakeGroups is set to false along with it.
                if(IsLostFromMigration && Group != null)
                {
                    MakeGroups = false;
                    Group.RemoveLivingEntity(this);
                }
            }
        }


        private bool hasMated;

        #region UNET
        private void UNetVersion() {}

        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool flgRet = false;
            bool flg = base.OnSerialize(writer, forceAll);
            return flgRet | flg;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
        }
        #endregion
    }
}
