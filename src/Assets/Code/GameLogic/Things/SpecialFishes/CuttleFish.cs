/*
 * Cuttlefish predator whose material glows with its passive value. It counts as a boss while
 * invisible and fires its active ability on escape when ActiveCooldown is below 0.1. It swims with
 * a third of its force while PassiveValue exceeds 0.5.
 */
using UnityEngine;
using Assets.Code.GameLogic.Things.Abilities;
using System.Collections.Generic;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class CuttleFish : Predator
    {
        public SkinnedMeshRenderer Renderer;
        public List<Transform> Heads;

        float _lastPassiveValue;

        protected override void Start()
        {
            base.Start();

            for (int i = 0; i < Heads.Count; i++)
            {
                Animation["OpenMouth"].AddMixingTransform(Heads[i]);
            }

            // Starts with no glow until the update handler sees the passive value change.
            Renderer.material.SetFloat("_EmissionBoost", 0);

            OnUpdate += (f, entity) =>
            {
                // Touches the material only when the value has moved more than 0.1; PassiveValue
                // 0.6 gives a boost of 0.55.
                if(Mathf.Abs(_lastPassiveValue - PassiveValue) > 0.1f)
                {
                    _lastPassiveValue = PassiveValue;
                    Renderer.material.SetFloat("_EmissionBoost", (PassiveValue - 0.1f) * 1.1f);
                }
            };
        }


        public override bool IsBoss
        {
            get
            {
                return base.IsBoss || Invisible;
            }
        }

        protected override void Escape()
        {
            base.Escape();

            if(ActiveCooldown < 0.1f)
            {
                Active.Activate(this);
            }
        }


        protected override void OnAttemptToSwim()
        {
            if (IsSwimming && !IsAboveWaterLevel)
            {
                // The sprint multiplier scales with energy and with size clamped to 0.7..1.3.
                float finalSpeed = DragBoost * GlobalFishSpeed * CurrentSpeed
                    * (IsSprinting ? 3f * (0.33f + Energy) * Mathf.Clamp(_scale, 0.7f, 1.3f) : 1) * TotalSpeedModfier;

                if (IsSprinting)
                {
                    // Sprinting drains energy by the speed computed before the passive slowdown.
                    Energy -= finalSpeed;
                }
                
                if(PassiveValue > 0.5f)
                {
                    finalSpeed *= 0.33f;
                }

                rigidbody.AddRelativeForce(GoVector * finalSpeed * FixedDeltaTime() * 500 * (1 - Slow), ForceMode.VelocityChange);
            }
        }
    }
}
