/*
 * Group predator. Followers that drift more than 2 units from the group centre, or fall behind the
 * leader, steer toward the centre plus the group direction, swimming and sprinting by distance.
 * Its eye colour shifts from white to red as PassiveValue rises. Robot-named ones drop mechanical
 * meat.
 */
using System;
using Assets.Code.GameLogic.Things;
using Assets.Code.Things;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class Bibos : Predator
    {
        protected override void StayWithGroup()
        {
            if (state == State.Killing || state == State.Scared)
            {
                // Killing or fleeing overrides group keeping, and the leader or a leaderless group
                // skips it.
                return;
            }
            if (Group.Leader == this || Group.Leader == null)
            {
                return;
            }
            var nw = false;
            var distance1 = Vector3.Distance(Position, Center());

            if (distance1 > 2)
            {
                nw = true;
                IsSwimming = true;
                if (distance1 > 5)
                {
                    IsSprinting = true;
                }
            }
            // Being nearer the point behind the leader than the point ahead means it is trailing,
            // so it corrects.
            if (!nw && Vector3.Distance(Position, Group.Leader.Position + Group.Leader.Forward) > Vector3.Distance(Position, Group.Leader.Position - Group.Leader.Forward))
            {
                nw = true;
            }
            if (nw)
            {
                // Turns at most 30° per call.
                TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(Center() + Group.Direction - Position), 30);
            }
        }

        protected override void Update()
        {
            base.Update();
            for (int i = 0; i < _eyes.Count; i++)
            {
                // PassiveValue 0 gives white, 1 gives red, and 0.5 gives pink.
                _eyes[i]._currentBlock.SetColor("_bielkoColor", Color.Lerp(Color.white, Color.red, PassiveValue));
            }
        }

        protected override string GetMeatName(float value, string level)
        {
            if (name.StartsWith("Bibos-Robot"))
            {
                // The integer range is exclusive, so the suffix is 3 or 4.
                return "MechanicMeat" + UnityEngine.Random.Range(3,5);
            }

            return base.GetMeatName(value, level);
        }
    }
}
