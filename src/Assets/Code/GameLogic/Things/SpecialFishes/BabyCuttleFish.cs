/*
 * A baby cuttlefish whose emissive glow follows its PassiveValue and whose active ability can fire
 * while escaping. Start limits the OpenMouth animation to the Heads transforms, zeroes the
 * emission and registers an OnUpdate handler. That handler pushes a new emission value only when
 * PassiveValue has drifted more than 0.1 from the last pushed value. Swimming force is computed
 * here, and it is cut to a third while PassiveValue is above 0.5.
 */
using Assets.Code.GameLogic.Things.SpecialFishes;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class BabyCuttleFish:Baby
    {
        public SkinnedMeshRenderer Renderer;
        public List<Transform> Heads;
        /// <summary>
        /// Empty override, so no skin setup runs for this fish.
        /// </summary>
        protected override void SetSkin()
        {
        }
        protected override void Start()
        {
            base.Start();
            for (int i = 0; i < Heads.Count; i++)
            {
                // AddMixingTransform restricts the clip to each head and its children.
                Animation["OpenMouth"].AddMixingTransform(Heads[i]);
            }
            Renderer.material.SetFloat("_EmissionBoost", 0);          
            OnUpdate += (f,entity) =>
                {
                    // The threshold avoids a material write on every update. For example,
                    // PassiveValue 0.6 gives an emission boost of (0.6 - 0.1) * 1.1 = 0.55.
                    if (Mathf.Abs(_lastPassiveValue - PassiveValue) > 0.1f)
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
                // The baby also counts as a boss while Invisible.
                return base.IsBoss || Invisible;
            }
        }
        protected override void Escape()
        {
            base.Escape();
            if (ActiveCooldown < 0.1f)
            {
                Active.Activate(this);
            }
        }
        protected override void OnAttemptToSwim()
        {
            if (IsSwimming && !IsAboveWaterLevel)
            {

                // The sprint factor for Energy 0.67 at scale 1 is 3 * (0.33 + 0.67) * 1 = 3. Scale
                // is clamped to the range 0.7 to 1.3.
                float conq = DragBoost * GlobalFishSpeed * CurrentSpeed * (IsSprinting ? (3f * (0.33f + Energy) * Mathf.Clamp(_scale, 0.7f, 1.3f)) : 1) * TotalSpeedModfier;
                if (IsSprinting)
                {
                    // Energy is drained by the full amount before the passive reduction below is
                    // applied.
                    Energy -= conq;
                }
                if (PassiveValue > 0.5f)
                {
                    conq *= 0.33f;
                }
                // VelocityChange ignores mass, and the force is scaled down by Slow.
                rigidbody.AddRelativeForce(GoVector * conq * FixedDeltaTime() * 500f * (1f-Slow), ForceMode.VelocityChange);


          
            }
        }
        /// <summary>
        /// Emission value last sent to the material.
        /// </summary>
        private float _lastPassiveValue = 0f;
        private void UNetVersion()
        {
        }

        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool flag = false;
            return base.OnSerialize(writer, forceAll) || flag;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
        }
    }
}
