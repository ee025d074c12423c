/*
 * Marks an NPC spawn point for the editor. While enabled outside play mode, it registers itself in
 * Map.Instance.NpcSpawns, draws a translucent sphere of its range, and names itself after its mode
 * and fish. The base Awake and OnDestroy run only in play.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Code;
using Assets.Code.GameLogic.Things;
using Assets.Code.GameLogic.Things.SpecialFishes;
using Assets.Code.GameLogic.UI.Settings;
using Assets.Code.Maps;
using UnityEngine;

[ExecuteInEditMode]
public class NPCSpawn : Thing
{
    public Gameplay.Mode Mode;
    public LivingEntity fish;
    public float range = 1;

    protected override void Awake()
    {
        if (!Application.isPlaying) return;
        base.Awake();
    }

    void OnDrawGizmos()
    {
        Gizmos.color = new Color(1,1,1,.5f);
        Gizmos.DrawSphere(transform.position, range);
    }

    public void OnEnable()
    {
        if (Application.isPlaying || Map.Instance == null) return;
        if (!Map.Instance.NpcSpawns.Contains(this)) Map.Instance.NpcSpawns.Add(this);
        // List.Remove drops only the first match, so each enable clears at most one null or
        // destroyed entry.
        Map.Instance.NpcSpawns.Remove(null);
    }

    void OnValidate()
    {
        if(fish != null)
            name = "[" + Mode + "] " + fish.name + " Spawn";
    }

    protected override void OnDestroy()
    {
        if (!Application.isPlaying) return;
        base.OnDestroy();
    }
}
