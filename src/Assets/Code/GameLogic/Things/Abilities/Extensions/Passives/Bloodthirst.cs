/*
 * Passive that makes the entity prey on wounded things and on meat. Confronting a thing under half
 * health, or meat, from Idle or SeekingFood starts a hunt, unless the thing is the same type.
 * Before each hit on such a target the damage stat is tripled, and after every hit it returns to
 * the base value. Hits on wounded living targets build PassiveValue; once it is full, a hit on a
 * large enough target spends it and binds a spawned meat chunk into the bite.
 */
using Assets.Code.GameLogic.Audio;
using Assets.Code.GameLogic.Things.Actions;
using Assets.Code.GameLogic.Things.Extensions;
using Assets.Code.GameLogic.Things.Foods;
using Assets.Code.Maps;
using Assets.Code.Things.Foods;
using Assets.Code.Generic;
using Assets.Code.Things;
using UnityEngine;

namespace Assets.Code.GameLogic.Things.Abilities.Extensions.Passives
{
    public class Bloodthirst : Passive {

        public Bloodthirst()
        {
        }

        public override void Apply(LivingEntity e)
        {
            base.Apply(e);

            // Captured once at Apply; every hit writes it back over whatever DamageStat held.
            float baseDamage = e.DamageStat;

            e.OnConfront += delegate (ActiveThing thing) {

                if (e.state == LivingEntity.State.Idle || e.state == LivingEntity.State.SeekingFood)
                {
                    if (thing.Health < thing.MaxHealth * 0.5f || thing is Meat)
                    {
                        if (thing.GetType() != e.GetType())
                            e.StartHunting(thing);
                    }
                }
            };

            e.OnDealDamage += delegate (ActiveThing thing, float f, LivingEntity.DamageType dd) {

                // Restored first, because BeforeDealDamage may have tripled it for this hit.
                e.DamageStat = baseDamage;

                if (thing is Meat)
                {
                    e.AttemptToEat(thing);
                }

                if (thing is LivingEntity)
                {
                    LivingEntity living = (LivingEntity)thing;

                    // Each hit on a target below half health adds 0.5, so two such hits (0, 0.5,
                    // 1.0) reach this threshold.
                    if (e.PassiveValue >= 0.99f)
                    {
                        if (thing.Scale > 0.3f)
                        {
                            e.PassiveValue = 0;
                            // The sound and the spawned meat are both placed at _eater's position.
                            AudioSoundEffect sound = Monosingleton<Audiomanager>.Instance.PlaySoundEffect("Breaking_Meat", e._eater.transform.position, 0.5f, false, true);
                            sound.maxDistance = 11;

                            string key = "Meat4";
                            Food meat = ((GameObject)GameObject.Instantiate(Resources.Load("Food/Meat/" + key), e._eater.transform.position, Quaternion.identity)).GetComponent<Food>();

                            // The current bite is destroyed before CreateBiteJoint binds the meat
                            // and writes the new joint into e._joint.
                            e.DestroyBite();

                            ActionUtils.CreateBiteJoint(e, meat, e._eater, e.Bitten, out e._joint, e.MediumDetail, 3);
                        }
                    }
                    else
                    {
                        if (living.Health < living.MaxHealth * 0.5f)
                        {
                            e.PassiveValue += 0.5f;
                        }
                    }
                }

            };

            e.BeforeDealDamage += delegate (ActiveThing thing, float f, LivingEntity.DamageType arg3) {

                if (thing is Meat || thing.Health < thing.MaxHealth * 0.5f)
                {
                    e.DamageStat = baseDamage * 3;
                }
            };
        }
    }
}
