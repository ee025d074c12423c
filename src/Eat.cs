/*
 * An eating action. In networked play it runs its physics step only on the owner with authority.
 * On the first step after reset it opens the mouth and pulls nearby food toward the eater. Each
 * step it slows the thing and tries each eligible item in the eater. Rum is drunk by a PirateCrab;
 * other food is eaten once EatDelay is below zero, through a network command for networked
 * ActiveThings. LateUpdate advances Progress and closes the mouth.
 */
using Assets.Code;
using Assets.Code.GameLogic.Things;
using Assets.Code.GameLogic.Things.Actions;
using Assets.Code.GameLogic.Things.Crabs;
using Assets.Code.GameLogic.Things.SpecialFishes;
using Assets.Code.Things;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class Eat : ThingAction
{
    bool _checked=false;
    public override void reset()
    {
        base.reset();
        _checked = false;
        // reset also closes the mouth, which the first physics step then reopens.
        Thing.OpenMouth = false;
    }
    protected override void FixedUpdate()
    {
        if (CustomNetworkManager.IsClient || CustomNetworkManager.IsServer)
        {
            if (!Thing.hasAuthority)
            {
              
                return;
            }
        }
        base.FixedUpdate();
        if (!_checked)
        {
            Thing.OpenMouth = true;
            foreach (ActiveThing g in Thing.View.thingsIn)
            {
                Food food = g as Food;
                if (food != null && food.rigidbody != null)
                {
                    float dist = Vector3.Distance(food.transform.position, Thing.Position);
                    // The pull radius grows with scale: Scale 1 gives 3 units.
                    if (dist < (1+Thing.Scale)*1.5)
                    {
                        // The pull is stronger for a more wounded eater and for closer food: with
                        // MaxHealth 100, HealthStat 50 and a distance of 2, the velocity change is
                        // 2*5/2 = 5.
                        food.rigidbody.AddForce((Thing._eater.transform.position - food.transform.position).normalized* (Thing.MaxHealth/Thing.HealthStat)*5/Mathf.Clamp(dist,1,10),ForceMode.VelocityChange);
                    }
                }
            }
            if (Thing != null) Thing.OpenMouthAnim = 1;
        }
        // Because _checked is set here, the food pull and mouth opening happen only once per
        // reset.
        _checked = true;
        List<IEatable> things = Thing._eater.thingsIn;
        // Velocity loses 1.5% per physics step, leaving about 47% after 50 steps.
        if (Thing.rigidbody != null) Thing.rigidbody.velocity *= .985f;
        if (things.Count > 0)
        {
            bool flag = false;
            foreach (IEatable t in things)
            {
                if (t == null) flag = true;
                else
                {
                    if (t is EggSphere)
                    {
                        EggSphere es = t as EggSphere;
                        if (Thing is Baby && (Thing as Baby).AdultFish.GetType() == es.ToHatchAdultType) continue;
                        if (es.ToHatchAdultType == Thing.GetType()) continue;
                    }
                    if (Thing.rigidbody == null) continue;
                    if (!t.Enabled) continue;
                    if (!t.canBeEaten) continue;
                    // Crabs never eat other crabs.
                    if (Thing is Crab && t is Crab) continue;
                    if (t is Baby)
                    {
                        var baby = t as Baby;
                        // A thing does not eat babies that grow into its own kind.
                        if (baby.AdultFish.GetType() == Thing.GetType()) continue;
                    }
                    if (Thing is PirateCrab && t is Rum)
                    {
                        (Thing as PirateCrab).AttepmtToDrink(t as Rum, Thing.rigidbody.velocity);
                    }
                    else
                    {
                        // Eating waits until EatDelay has gone below zero; drinking rum does not.
                        if (Thing.EatDelay < 0)
                        {
                            if (CustomNetworkManager.IsClient || CustomNetworkManager.IsServer)
                            {
                                if (t is ActiveThing)
                                {
                                    Thing.CallCmdEvent(Thing.GetComponent<NetworkIdentity>(), (t as ActiveThing).GetComponent<NetworkIdentity>(), Type.Eat);
                                    // In networked play, ActiveThings go through the command and
                                    // skip the local call; other eatables fall through and are
                                    // eaten locally.
                                    continue;
                                }
                            }
                            Thing.AttemptToEat(t);
                        }
                    }
                }
            }
            // Nulls found in the loop are removed only after iteration ends.
            if(flag) Thing._eater.thingsIn.RemoveAll(thing => thing == null);
        }
    }
  
    protected override void LateUpdate()
    {
        base.LateUpdate();
        float speed = Time.deltaTime * Thing.AttackSpeed;
        Progress += speed;
        // The mouth closes at the attack speed, with no clamp in this method.
        Thing.OpenMouthAnim -= speed;
        Thing.Focus -= Time.deltaTime * 10;
    }
}
