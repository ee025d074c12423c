/*
 * Drives a school of fish along a looping Bezier spline. A target point moves over the spline with
 * time, and each physics step steers the fish registered for FishType toward it. When the map area
 * under the target becomes active, fish that are inactive in the hierarchy can be teleported just
 * ahead of the point. Runs in edit mode too, so the gizmo shows the current target.
 */
using System;
using Assets.Code;
using Assets.Code.GameLogic.Things.SpecialFishes;
using Assets.Code.Maps;
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class NPCMigration : MonoBehaviour
{
    public BezierSpline Bezier;
    public bool Teleport = true;
    public FishClass FishType;
    public float FollowDistance = 30f;
    [Range(0.0001f, 1f)]
    public float Speed = 0.1f;
    public float Range = 5f;

    bool _isMigrationVisible;

    bool IsMigrationVisible
    {
        get { return _isMigrationVisible; }
        set
        {
            // Acts only when the value changes, so teleporting happens once when the area turns
            // visible rather than on every step.
            if (_isMigrationVisible != value)
            {
                _isMigrationVisible = value;
                if (value && Teleport)
                {
                    Vector3 pos = Bezier.GetPoint(TimeT() + 0.02f);
                    foreach (var item in GetCollection())
                    {
                        if (!item.gameObject.activeInHierarchy)
                        {
                            item.transform.position = pos;
                            item.transform.parent = Map.Instance.Root.transform;
                            item.CurrentSpeed = 1;
                        }
                    }
                }
            }
        }
    }

    HashSet<LivingEntity> o;
    public HashSet<LivingEntity> GetCollection()
    {
        // The lookup result is cached once it is found. While no fish of that type are registered
        // it stays null, and the lookup is tried again on each call.
        if (o == null) switch (FishType)
            {
                case FishClass.Salmon:
                    LivingEntity.Fishes.TryGetValue(typeof (Salmon), out o);
                    break;
                case FishClass.Alburmus:
                    LivingEntity.Fishes.TryGetValue(typeof (Alburnus), out o);
                    break;
            }
        return o;
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(Bezier.GetPoint(TimeT()), Range);
    }


    void FixedUpdate()
    {
        if (GetCollection() == null)
            return;
        var pos = Bezier.GetPoint(TimeT());
        MapQuadTree tree = Map.Instance.Root.GetTreeFor(new Vector2(pos.x, pos.z));
        if (tree != null) IsMigrationVisible = tree.gameObject.activeInHierarchy;
        foreach (var item in GetCollection())
        {
            if (item.IsContolledExternaly) continue;
            var distance = Vector3.Distance(item.Position, pos);
            // Example with Range 5 and FollowDistance 30: at distance 40 the fish is marked lost,
            // and at 8 it is steered toward the point. At 12 it also sprints if its energy is
            // above 0.7, and within 5 nothing is changed.
            if (distance > FollowDistance)
            {
                item.IsLostFromMigration = true;
            }
            else if (distance > Range)
            {
                item.IsLostFromMigration = false;
                item.TargetRotation = Quaternion.Lerp(item.TargetRotation, Quaternion.LookRotation(pos - item.Position, item.Upward), Time.fixedDeltaTime * 5f);
                item.IsSwimming = true;
                if (distance > Range * 2f && item.Energy > 0.7f) item.IsSprinting = true;
            }
        }
    }

    float TimeT()
    {
        // Gives the position on the spline in [0,1). With Speed 0.1 the point loops every 10
        // seconds, so Time.time 25 gives 0.5.
        return Time.time * Speed % 1f;
    }

    public enum FishClass
    {
        Salmon,
        Alburmus
    }
}
