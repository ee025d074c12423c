/*
 * A fish that passes zero damage to the base damage logic and reacts only to Sugar. Eating sugar
 * restores a third of MaxHealth and adds the sugar's extra value to PlayerCurrency.CandyAmount,
 * which Start resets to 0.
 */
using System;
using UnityEngine;
using Assets.Code;
using Assets.Code.Things;
using Assets.Code.GameLogic.UI.Settings;
using Assets.Code.GameLogic.Things;
using Assets.Code.Things.Foods;
using Assets.Code.Generic;
using UnityEngine.Networking;
using Random = UnityEngine.Random;
public class Zombie : Fish
{

    public bool CikCikDomcek { get; set; }

    public override void DealDamage(ActiveThing thing, float damage, DamageType type)
    {
        damage = 0;
        base.DealDamage(thing, damage, type);
    }

    public override void AttemptToEat(IEatable thing)
    {
        if (thing is Sugar)
        {
            base.AttemptToEat(thing);
            // Example: with MaxHealth 90 each sugar adds 30 health; no cap is applied here.
            Health += MaxHealth * 0.33f;
            PlayerCurrency.CandyAmount += (thing as Sugar).EXTRAFOODVALUE;
        }
    }

    protected override void Start()
    {
        base.Start();
        PlayerCurrency.CandyAmount = 0;
    }

    private void UNetVersion()
    {
    }
    override public bool OnSerialize (NetworkWriter writer, bool forceAll)
    {
        bool flag = default(bool);
        bool result = base.OnSerialize(writer, forceAll);

        return flag |result;
    }

    override public void OnDeserialize (NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);

    }
}
