/*
 * A predator that only eats things, and only answers attacks from things, smaller than 70% of its
 * own scale, and never scares other entities. It keeps the group-following it inherits but steers
 * its own way and tones down its AI tuning by difficulty. RecalculateRotationSpeed first lets the
 * base recompute, then on its first call snapshots the tuning fields. AI trout then get scaled
 * copies of those snapshots, while player or externally controlled trout get the snapshots back
 * unchanged. StayWithGroup steers non-leader members toward a point ahead of the group centre.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using Assets.Code.GameLogic.UI.Settings;
using Random = UnityEngine.Random;
namespace Assets.Code.GameLogic.Things.SpecialFishes
{

    public class Trout : Predator
    {

        /// <summary>
        /// -1 marks "not captured yet"; RecalculateRotationSpeed tests the group range below zero
        /// to take the one-time snapshot of all four values.
        /// </summary>
        float _originalGroupRange = -1;
        float _originalMovementSpeed = -1;
        float _originalSkill = -1;
        float _originalRoam = -1;

        public override bool Reteleport
        {
            get { return true; }
        }

        public override bool CanEatThisTing(ActiveThing thing)
        {
            // Example: at Scale 2 only things with Scale below 1.4 pass, on top of the base
            // predator rules.
            return base.CanEatThisTing(thing)
                   && thing.Scale < Scale * 0.7f;
        }

        override protected bool ShouldScare(LivingEntity other)
        {
            return false;
        }

        protected override void HelpFriendsPls(ActiveThing Attacker)
        {
            // Attackers at or above 70% of this trout's scale are ignored, so the group is not
            // called in against bigger fish.
            if (Attacker.Scale < Scale * 0.7f)
                base.HelpFriendsPls(Attacker);
        }

        public override void RecalculateRotationSpeed()
        {
            base.RecalculateRotationSpeed();
            // Scaling always starts from these snapshots, so repeated calls never compound. A
            // movement speed of 10 on Easy stays 5 each time and never drops to 2.5.
            if (_originalGroupRange < 0)
            {
                _originalGroupRange = GroupRange;
                _originalSkill = Skill;
                _originalMovementSpeed = MovemSpeed;
                _originalRoam = RoamStrenght;
            }
            if (!IsContolledExternaly && !IsMyPlayer)
            {
                // Only Easy and Normal change values; any other difficulty leaves the fields as
                // they were after the base call.
                switch (Gameplay.Diff)
                {
                    case Gameplay.Difficult.Easy:
                        GroupRange = _originalGroupRange * 0.5f;
                        MovemSpeed = _originalMovementSpeed * 0.5f;
                        RoamStrenght = _originalRoam * 0.5f;
                        RotationSpeed = 0.3f*BaseRotationSpeed;
                        Skill = 0.10f *_originalSkill;
                        break;
                    case Gameplay.Difficult.Normal:
                        GroupRange = _originalGroupRange * 0.85f;
                        MovemSpeed = _originalMovementSpeed * 0.6f;
                        RoamStrenght = _originalRoam * 0.9f;
                        RotationSpeed = 0.5f*BaseRotationSpeed;
                        Skill = 0.5f*_originalSkill;
                        break;
                }
            }
            else
            {
                // Players and externally controlled trout get the unscaled snapshots and base
                // rotation speed back, undoing any earlier AI scaling.
                GroupRange = _originalGroupRange;
                MovemSpeed = _originalMovementSpeed;
                RoamStrenght = _originalRoam;
                RotationSpeed = BaseRotationSpeed;
                Skill = _originalSkill;
            }
        }

        protected override void StayWithGroup()
        {
            if (state == State.Alone)
                return;
            // The leader does not steer toward the group; it only stops swimming when Chance(5) is
            // true.
            if (Group.Leader == this)
            {
                if (Chance(5))
                    IsSwimming = false;
                return;
            }
            var nonmovement = false;
            var diff = Vector3.Distance(Position, Group.Center);
            // More than 0.5 units from the centre the trout swims and steers; within that radius
            // it stops swimming and keeps its heading.
            if (diff > 0.5f)
            {
                nonmovement = true;
                IsSwimming = true;
            }
            else
                IsSwimming = false;
            // Sprinting is switched on beyond 5 units with energy above 0.8, but nothing here
            // switches it off.
            if (diff > 5 && Energy > 0.8f)
                IsSprinting = true;
            // Aims at the centre plus the group's direction, turning at most 5 degrees per call.
            if(nonmovement)
                TargetRotation = Quaternion.RotateTowards(TargetRotation,
                Quaternion.LookRotation(Group.Center + Group.Direction
                                        - Position), 5.0f);



        }





    private void UNetVersion()
    {
    }
    override public bool OnSerialize (NetworkWriter writer, bool forceAll)
    {
        bool flag = default(bool);
        // flag is never set, so the result is exactly what the base serialization reports.
        bool result = base.OnSerialize(writer, forceAll);

        return flag |result;
    }

    override public void OnDeserialize (NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);

    }
}
}
