/*
 * Scales one fish type's movement, turning and skill stats down by difficulty for fish the AI
 * drives, and leaves fish driven by a player or from outside the machine at full strength. The
 * first call to RecalculateRotationSpeed records the stats as they stand, and every later call
 * rebuilds the stats from that record, so repeated calls never compound a multiplier. The network
 * serialization overrides only forward to the base class.
 */
using DigitalSalmon;
using DigitalSalmon.Extensions;
using UnityEngine;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class Osvietenka : Assets.Code.Things.SpecialFishes.Blue
    {
        /// <summary>
        /// A value of -1 marks "not yet recorded". Only the group-range field is tested for this,
        /// and all four are filled together.
        /// </summary>
        private float _originalGroupRange = -1f;
        private float _originalMovementSpeed = -1f;
        private float _originalSkill = -1f;
        private float _originalRoam = -1f;

        public override void RecalculateRotationSpeed() {
            base.RecalculateRotationSpeed();

            if (_originalGroupRange < 0) {
                _originalGroupRange = GroupRange;
                _originalSkill = Skill;
                _originalMovementSpeed = MovemSpeed;
                _originalRoam = RoamStrenght;
            }

            // Controlled fish get their recorded stats back, and their rotation speed comes from
            // BaseRotationSpeed rather than from a recorded value.
            if (IsContolledExternaly || IsMyPlayer) {
                GroupRange = _originalGroupRange;
                MovemSpeed = _originalMovementSpeed;
                RoamStrenght = _originalRoam;
                RotationSpeed = BaseRotationSpeed;
                Skill = _originalSkill;
            }
            else {
                // Only Easy and Normal have a case here. For any other difficulty the stats keep
                // whatever was last assigned, for example full values right after the first call.
                // As a worked case, Easy with a recorded MovemSpeed of 4 gives 2, and Normal gives
                // 2.4.
                switch (UI.Settings.Gameplay.Diff) {
                    case UI.Settings.Gameplay.Difficult.Easy:
                        GroupRange = _originalGroupRange * 0.5f;
                        MovemSpeed = _originalMovementSpeed * 0.5f;
                        RoamStrenght = _originalRoam * 0.5f;
                        RotationSpeed = 0.3f * BaseRotationSpeed;
                        Skill = 0.1f * _originalSkill;
                        break;

                    case UI.Settings.Gameplay.Difficult.Normal:
                        GroupRange = _originalGroupRange * 0.85f;
                        MovemSpeed = _originalMovementSpeed * 0.6f;
                        RoamStrenght = _originalRoam * 0.9f;
                        RotationSpeed = 0.5f * BaseRotationSpeed;
                        Skill = 0.5f * _originalSkill;
                        break;
                }
            }
        }

        #region Unity / Unet Wrapper Funcs

        public override bool OnSerialize(UnityEngine.Networking.NetworkWriter writer, bool forceAll) {
            bool rtnValue = base.OnSerialize(writer, forceAll);

            return rtnValue;
        }

        public override void OnDeserialize(UnityEngine.Networking.NetworkReader reader, bool initialState) {
            base.OnDeserialize(reader, initialState);
        }

        private void UNetVersion() {
        }

        #endregion
    }
}
