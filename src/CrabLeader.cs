/*
 * Passive that sets PassiveValue every fixed step to group size over 40: 10 members give 0.25, 40
 * give 1, and no group gives 0.
 */
using Assets.Code;
using Assets.Code.GameLogic.Things.Abilities;
using Assets.Code.Generic;
using UnityEngine;

public class CrabLeader : Passive {

    public CrabLeader()
    {
    }

    public override void Apply(LivingEntity e)
    {
        base.Apply(e);

        e.OnFixedUpdate += delegate (float f) {

            if (e.Group == null)
            {
                e.PassiveValue = 0;
            }
            else
            {
                e.PassiveValue = e.Group.LivingEntityes.Count / 40f;
            }
        };
    }
}
