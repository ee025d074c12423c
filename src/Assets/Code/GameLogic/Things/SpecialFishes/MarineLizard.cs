/*
 * Drives an air-breathing predator that sways its heading while swimming underwater. It also turns
 * toward the surface when oxygen runs low and levels off once oxygen is nearly full. The oxygen
 * steering runs only on the instance with authority, or offline.
 */
using UnityEngine;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class MarineLizard : Predator
    {
        protected AirBreathing breathing;

        protected override void Start()
        {
            base.Start();
            breathing = GetComponent<AirBreathing>();
        }

        protected override void Update()
        {
            base.Update();
            if (!IsSwimming || IsAboveWaterLevel)
                return;
            var eulerAngles = TargetRotation.eulerAngles;
            // The cosine sway is ±50 degrees of yaw, or ±10 when externally controlled. The Lerp
            // by deltaTime smooths it.
            if (!IsContolledExternaly)
                eulerAngles.y += Mathf.Cos(Time.time * 5f) * 50f;
            else
                eulerAngles.y += Mathf.Cos(Time.time * 5f) * 10f;
            TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.Euler(eulerAngles), Time.deltaTime);
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            if ((CustomNetworkManager.IsClient || CustomNetworkManager.IsServer) && !hasAuthority)
            {
                return;
            }

            // This check comes after the authority check, so copies without authority never throw
            // here.
            if (breathing == null)
                throw new System.Exception(name + " marine lizard missing breathing component");
            if (IsMyPlayer || state == State.Idle || state == State.Killing)
                return;
            // Below 0.3 oxygen, it forces Idle and pitches toward -80 degrees, nose up, at 90
            // degrees per second. While state stays Idle, later steps return at the state check
            // above.
            if (breathing.Oxygen < 0.300000011920929)
            {
                state = State.Idle;
                var eulerAngles = TargetRotation.eulerAngles;
                TargetRotation = Quaternion.RotateTowards(TargetRotation,
                    Quaternion.Euler(-80f, eulerAngles.y, 0.0f), Time.deltaTime * 90f);
                IsSwimming = true;
            }
            else
            {
                // Between 0.3 and 0.99 the heading is left alone. Above 0.99 it eases to a 5
                // degree pitch at 5 degrees per second.
                if (breathing.Oxygen <= 0.990000009536743)
                    return;
                var eulerAngles = TargetRotation.eulerAngles;
                TargetRotation = Quaternion.RotateTowards(TargetRotation,
                    Quaternion.Euler(5f, eulerAngles.y, 0.0f), Time.deltaTime * 5f);
                IsSwimming = true;
            }
        }
    }
}
