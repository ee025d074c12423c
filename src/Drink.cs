/*
 * A drinking action. The first physics step opens the mouth fully. Every step then makes the thing
 * drink each Rum in its eater as a PirateCrab. LateUpdate advances Progress and closes the mouth,
 * three times faster while it is more than half open.
 */
using System;
using Assets.Code.GameLogic.Things;
using Assets.Code.GameLogic.Things.Actions;
using Assets.Code.GameLogic.Things.Crabs;

public class Drink:ThingAction
{
    bool _checked = false;
    public override void reset()
    {
        base.reset();
        _checked = false;
    }
    protected override void FixedUpdate()
    {
        base.FixedUpdate();
        // _checked is set right after, so the mouth is forced open only on the first step after
        // reset.
        if (!_checked) if (Thing != null) Thing.OpenMouthAnim = 1;
        _checked = true;
        if (Thing._eater.thingsIn.Count > 0)
        {
            bool flag = false;
            foreach (var t in Thing._eater.thingsIn)
            {
                if (t == null) flag = true;
                else if (t is Rum)
                {
                    (Thing as PirateCrab).AttepmtToDrink(t as Rum, Thing.rigidbody.velocity);
                }
            }
            // Null entries are flagged during the loop and removed afterwards, since the list
            // cannot change while being iterated.
            if (flag) Thing._eater.thingsIn.RemoveAll(thing => thing == null);
        }
    }

    protected override void LateUpdate()
    {
        base.LateUpdate();
        float speed = UnityEngine.Time.deltaTime * Thing.AttackSpeed;
        Progress += speed;
        // Above half open, for example, an AttackSpeed of 1 closes the mouth at three times
        // deltaTime, then at deltaTime below half.
        if (Thing.OpenMouthAnim > .5)
            Thing.OpenMouthAnim -= speed * 3;
        else Thing.OpenMouthAnim -= speed;
        Thing.Focus -= UnityEngine.Time.deltaTime * 10;
        // The clamp keeps the mouth value within 0..1 however large the frame step.
        Thing.OpenMouthAnim = UnityEngine.Mathf.Clamp01(Thing.OpenMouthAnim);
    }
}
