/*
 * Passive that, only for the local player's entity, spawns the radar projector prefab as a child
 * of the entity. It is placed 5 units above the entity in local space and tilted 90° around X.
 */
using Assets.Code;
using Assets.Code.GameLogic.Things.Abilities;
using Assets.Code.Maps;
using Assets.Code.Generic;
using UnityEngine;

public class BottomFeederSensitivity : Passive
{
    public GameObject InvisibleRadarProjector;

    public BottomFeederSensitivity()
    {
    }

    public override void Apply(LivingEntity e)
    {
        base.Apply(e);

        if (!e.IsMyPlayer)
        {
            return;
        }

        Projector radar = GameObject.Instantiate(InvisibleRadarProjector.gameObject).GetComponent<Projector>();

        radar.transform.parent = e.transform;
        radar.transform.localScale = Vector3.one;
        radar.transform.localPosition = Vector3.zero + Vector3.up * 5;
        // −360 on Y and Z equals 0, so only the 90° X tilt applies; it turns the projector's
        // forward axis to point down the entity's local Y.
        radar.transform.localEulerAngles = new Vector3(90, -360, -360);
    }
}
