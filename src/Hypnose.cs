/*
 * Passive that, while the entity's Action object is active, charges PassiveValue and sphere-casts
 * ahead to turn living targets toward the entity. Charging is three times faster when not swimming
 * than when swimming. Without an active Action, the value drains at 1 per second. The target list
 * is cleared and refilled each frame, and only once the value exceeds 0.1.
 */
using Assets.Code;
using Assets.Code.GameLogic.Things.Abilities;
using Assets.Code.GameLogic.Things.SpecialFishes;
using Assets.Code.Maps;
using Assets.Code.Generic;
using System.Collections.Generic;
using UnityEngine;

public class Hypnose : Passive {

    public Hypnose()
    {
    }

    public override void Apply(LivingEntity e)
    {
        base.Apply(e);

        // Preallocated buffer: SphereCastNonAlloc reports at most 10 hits and drops any further
        // ones.
        RaycastHit[] hits = new RaycastHit[10];

        List<LivingEntity> thingsIn = new List<LivingEntity>();

        e.OnDealDamage += delegate (ActiveThing thing, float f, LivingEntity.DamageType dd) {
            e.PassiveValue = 0;
        };

        e.OnUpdate += delegate (float dt, LivingEntity entity) {

            if (entity.Action != null && entity.Action.gameObject.activeSelf)
            {
                if (thingsIn.Count > 0)
                {
                    thingsIn.Clear();
                }

                if (entity.IsSwimming)
                {
                    entity.PassiveValue += Time.deltaTime / 9;
                }
                else
                {
                    entity.PassiveValue += Time.deltaTime / 3;
                }

                if (entity.PassiveValue > 0.1f)
                {
                    // Radius 2, distance 5 times Scale along Forward, layer mask 1024, triggers
                    // ignored; col is the number of filled entries.
                    var col = Physics.SphereCastNonAlloc(entity.transform.position, 2, entity.Forward, hits, 5 * entity.Scale, 1024, QueryTriggerInteraction.Ignore);

                    for (int i = 0; i < col; i++)
                    {
                        Rigidbody hit = hits[i].rigidbody;

                        if (hit != null)
                        {
                            LivingEntity l = hit.GetComponent<LivingEntity>();

                            // GetComponent yields null for bodies without a LivingEntity; those
                            // entries are added here and skipped below.
                            if (l != entity)
                                thingsIn.Add(l);
                        }
                    }
                }

                if (thingsIn.Count > 0)
                {
                    for (int i = 0; i < thingsIn.Count; i++)
                    {
                        if (thingsIn[i] == null || thingsIn[i] is CuttleFish || thingsIn[i] is BabyCuttleFish)
                            continue;

                        // Targets are forced out of swimming and turned toward the entity by at
                        // most 15 times the charge in degrees per frame, e.g. 15° at a charge of
                        // 1; cuttlefish kinds are exempt.
                        if (entity.PassiveValue > 0.1f) thingsIn[i].IsSwimming = false;
                        thingsIn[i].TargetRotation = Quaternion.RotateTowards(thingsIn[i].TargetRotation, Quaternion.LookRotation(entity.Position - thingsIn[i].Position), 15 * entity.PassiveValue);
                    }
                }
            }
            else
            {
                entity.PassiveValue -= Time.deltaTime;
            }
        };
    }
}
