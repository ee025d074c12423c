/*
 * A slow shelled swimmer. Its idle and swim clips blend by a smoothed SwimSpeed, and escaping
 * fires its active ability when ready. Swim attempts are capped by current speed, with sprinting
 * allowed faster at an energy cost. Each velocity redirect turns motion along its facing.
 */
using System.Collections.Generic;
using Assets.Code.Things;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class Nautilus : Fish
    {
        public SkinnedMeshRenderer Renderer;
        public List<Transform> Heads;
        protected override void Start()
        {
            base.Start();
            for (int i = 0; i < Heads.Count; i++)
            {
                // Mixing transforms limit the OpenMouth clip to the head bones.
                Animation["OpenMouth"].AddMixingTransform(Heads[i]);
            }
            SwimAnimSpeedModifier = 0.19f;
        }
        protected override void UpdateSwimAnim()
        {
            // With Magnitude 0.5 and MovemSpeed 1 the target is 0.75; SwimSpeed approaches it at 5
            // times deltaTime per frame.
            float baseVelocity = IsSwimming ? (0.25f + (Magnitude / MovemSpeed / MovemSpeed)) : 0;

            SwimSpeed = SwimSpeed + (baseVelocity - SwimSpeed) * Time.deltaTime  * 5;

            Animation.Blend("Idle", 1f - SwimSpeed, 3f);
            Animation.Blend("Swim", SwimSpeed, 3f);

            // Sprinting adds 2; larger fish play slower, e.g. Scale 3 halves the rate.
            Animation["Swim"].speed = (1f + SwimSpeed + (IsSprinting ? 2 : 0)) / (1 + (Scale / 3)) * SwimAnimSpeedModifier;
        }

        protected override void Escape()
        {
            base.Escape();

            // Fires only if an Active is assigned and its cooldown is under 0.1.
            if (ActiveCooldown < 0.1f && Active != null)
            {
                Active.Activate(this);
            }
        }

        protected override void SetupDrag()
        {
            GetComponent<Rigidbody>().drag = 0.09f * DragBoost;
            GetComponent<Rigidbody>().angularDrag = 0.09f * DragBoost;
        }
        protected override void OnAttemptToSwim()
        {
            // A push is allowed below 4× MovemSpeed when not sprinting, or below 7× when sprinting
            // and swimming, which drains energy per fixed step. Sprinting without swimming gives
            // no push.
            if (Magnitude < MovemSpeed * 4 && !IsSprinting)
            {
                base.OnAttemptToSwim();
            }
            else if (Magnitude < MovemSpeed * 7 && IsSprinting && IsSwimming)
            {
                Energy -= Time.fixedDeltaTime;
                base.OnAttemptToSwim();
            }
        }

        protected override void RedirectVelocity()
        {
            if (GoVector.z < 0)
            {
                rigidbody.velocity = Vector3.Lerp(rigidbody.velocity, -transform.forward, Time.fixedDeltaTime);
            }
            else
            {
                // Keeps the current speed but turns velocity toward the facing.
                rigidbody.velocity = Vector3.Lerp(rigidbody.velocity, transform.forward * rigidbody.velocity.magnitude, Time.fixedDeltaTime * 5);
            }
        }
    }
}
