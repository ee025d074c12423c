/*
 * Pugbos is a Bibos that animates its legs with a Swim layer, picks an idle mood clip from
 * PassiveValue and time since damage, and drifts its eyes at random. In networked play, only the
 * authoritative copy computes swim intensity from actual speed; other copies and offline play use
 * a fixed value.
 */
using System.Collections.Generic;
using Assets.Code.GameLogic.Things.Actions;
using Assets.Code.GameLogic.Things.SpecialFishes;
using DigitalSalmon;
using DigitalSalmon.Extensions;
using UnityEngine;
using UnityEngine.Networking;

public class Pugbos : Bibos
{
    public List<Transform> Legs;


    protected override void Start()
    {
        base.Start();
        if(Animation == null)
        {
            Animation = GetComponentInChildren<Animation>();
        }
        // Layer 3, mixed into the leg transforms only, so swimming moves the legs over the idle
        // clip.
        Animation["Swim"].layer = 3;
        foreach(Transform leg in Legs)
        {
            Animation["Swim"].AddMixingTransform(leg);
        }
    }

    protected override void LateUpdate()
    {
        // Zeroed before and after the base update, so the base sees no focus and none is left
        // over.
        Focus = 0;
        base.LateUpdate();
        Focus = 0;
    }

    protected override void UpdateSwimAnim()
    {
        if(PassiveValue > 0.3)
        {
            Animation.CrossFade("Idle-Angry");
        }
        else if(PassiveValue > 0.01)
        {
            Animation.CrossFade("Idle-Calm");
        }
        else if(Time.unscaledTime - lastDamageTime > 10)
        {
            Animation.CrossFade("Idle-Happy");
        }

        if(IsWounded && NerfTime())
        {
            IsSwimming = false;
        }

        float sigma = 0;
        if(CustomNetworkManager.IsClient || CustomNetworkManager.IsServer)
        {
            if(hasAuthority)
            {
                // For example, Magnitude 4 with MovemSpeed 2 gives 0.25 + 1 = 1.25, or 1.75 when
                // sprinting.
                sigma = IsSwimming ? 0.25f + Magnitude / MovemSpeed / MovemSpeed + (IsSprinting ? 0.5f : 0) : 0;
            }
            else
            {
                sigma = IsSwimming ? 0.75f : 0;
            }
        }
        else
        {
            sigma = IsSwimming ? 0.75f : 0;
        }

        // Eases toward sigma at about 5 per second instead of jumping.
        SwimSpeed += (sigma - SwimSpeed) * Time.deltaTime * 5;


        if(Animation == null)
        {
            Animation = GetComponentInChildren<Animation>();
        }

        if(IsSwimming)
        {

            Animation.Blend("Swim", SwimSpeed);
            // With SwimSpeed 0.75, no sprint, Scale 3 and modifier 1, this gives 1.5 × 1.75 ÷ 2 =
            // 1.3125.
            Animation["Swim"].speed = 1.5f * (1 + SwimSpeed + (IsSprinting ? 1.5f : 0)) / (1f + Scale / 3f) * SwimAnimSpeedModifier;
        }
        else
        {
            Animation.Blend("Swim", 0);
        }
    }

    protected override void UpdateEyeAnimations()
    {
        // Each call has a 5% chance to pick a new focus within ±0.15, and a 1% chance to shift
        // EyeSlide by −0.5 to 0.1, so the slide tends downward.
        if(Random.Range(0f, 100f) < 5)
        {
            DefaultFocus = Random.Range(-0.15f, 0.15f);
        }

        if(Random.Range(0f, 100f) < 1)
        {
            EyeSlide += Random.Range(-0.5f, 0.1f);
            
        }
    }

    #region UNET
    private void UNetVersion() {}

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        bool flgRet = false;
        bool flg = base.OnSerialize(writer, forceAll);
        return flgRet | flg;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);
    }
    #endregion
}
