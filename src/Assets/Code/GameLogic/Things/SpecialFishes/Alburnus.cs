/*
 * Scales a schooling fish's AI stats by game difficulty. The first call snapshots group range,
 * skill, movement speed and roam strength. Every later call derives the live values from that
 * snapshot, so repeated calls don't compound the multipliers. AI fish on Easy or Normal get
 * reduced values, and player or externally controlled fish get the originals back.
 */
using Assets.Code.GameLogic.UI.Settings;
using Assets.Code.Things;
using Assets.Code.Things.Foods;
using Assets.Code.Things.SpecialFishes;
using UnityEngine;
using Meat = Assets.Code.Things.Foods.Meat;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class Alburnus : Blue
    {
        /// <summary>
        /// -1 marks that no snapshot has been taken; the snapshot check tests only this field.
        /// </summary>
        private float _originalGroupRange = -1;
        private float _originalMovementSpeed = -1;
        private float _originalSkill = -1;
        private float _originalRoam = -1;

        public override void RecalculateRotationSpeed()
        {
            base.RecalculateRotationSpeed();

            // The snapshot is taken after the base call, so it records the values as the base
            // method leaves them.
            if (_originalGroupRange < 0)
            {
                _originalGroupRange = GroupRange;
                _originalSkill = Skill;
                _originalMovementSpeed = MovemSpeed;
                _originalRoam = RoamStrenght;
            }

            if ((IsContolledExternaly == false) && (IsMyPlayer == false))
            {
                switch (Gameplay.Diff)
                {
                    case Gameplay.Difficult.Easy:
                        // Example: on Easy, an original MovemSpeed of 4 becomes 2. Rotation speed
                        // is scaled from BaseRotationSpeed rather than from a snapshot.
                        GroupRange = _originalGroupRange * 0.5f;
                        MovemSpeed = _originalMovementSpeed * 0.5f;
                        RoamStrenght = _originalRoam * 0.5f;
                        RotationSpeed = 0.3f * BaseRotationSpeed;
                        Skill = 0.1f * _originalSkill;
                        break;
                    case Gameplay.Difficult.Normal:
                        GroupRange = _originalGroupRange * 0.85f;
                        MovemSpeed = _originalMovementSpeed * 0.6f;
                        RoamStrenght = _originalRoam * 0.9f;
                        RotationSpeed = 0.5f * BaseRotationSpeed;
                        Skill = 0.5f * _originalSkill;
                        break;
                    // Any other difficulty leaves the current values as they are.
                    default:
                        break;
                }
            }
            else
            {
                // Control by the player or an external source restores the snapshot in full, so
                // the fish plays at its unreduced stats.
                GroupRange = _originalGroupRange;
                MovemSpeed = _originalMovementSpeed;
                RoamStrenght = _originalRoam;
                RotationSpeed = BaseRotationSpeed;
                Skill = _originalSkill;
            }
        }
    }
}
