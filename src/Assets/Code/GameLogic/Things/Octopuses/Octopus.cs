/*
 * Drives a swimming creature built on LivingEntity. Update blends idle, swim and open-mouth
 * animations and, for the local player, turns the body toward TargetRotation. Movement applies
 * physics each step: it either twists against whatever is in Bitten or levels the body, damps
 * drift and adds forward thrust. RandomMovement toggles IsSwimming and perturbs TargetRotation.
 * Movement and RandomMovement write TargetRotation, and RotateToTargetFree follows it.
 */
using Assets.Code;
using Assets.Code.GameLogic.Things;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;

namespace Assets.Code.GameLogic.Things.Octopuses
{
    public class Octopus : LivingEntity
    {
        private float TurnSpeed = 1f;

        /// <summary>
        /// Accumulates frame time so the blend block below runs on a 0.03 second tick, and
        /// subtracting 0.03 afterwards keeps the leftover time.
        /// </summary>
        float updateTime;
        float SwimSpeed;

        public OctopusFace Face;

        protected override void Update()
        {
            base.Update();
            updateTime += Time.deltaTime;
            if (updateTime > 0.03f)
            {
                if (Dead)
                {
                    Animation.Stop();
                    return;
                }
                if (MediumDetail)
                {
                    float targetSpeed = Magnitude / (MovemSpeed);
                    SwimSpeed = Mathf.Lerp(SwimSpeed, targetSpeed, Time.deltaTime * 10.0f);
                    Animation.Blend("IdleWater", 1.0f - SwimSpeed);
                    Animation.Blend("Swim", SwimSpeed);
                    // Example: SwimSpeed 1 at Scale 1 gives 0.5 + 1/5 = 0.7, or 1.5 while
                    // sprinting, so larger creatures play the swim clip more slowly.
                    Animation["Swim"].speed = 0.5f + SwimSpeed / (3 + Scale * 2) + (IsSprinting ? 0.8f : 0);
                }
                updateTime -= 0.03f;
            }

            if (MediumDetail && HasOpenMouthAnimation)
            {
                bool bite = (Action != null) && Action.gameObject.activeSelf;
                Animation.Blend("OpenMouth", bite ? 1f : 0f);
                // While biting, the clip is frozen at speed 0 and pinned to half of OpenMouthAnim,
                // which holds one pose.
                Animation["OpenMouth"].speed = bite ? 0 : 1;
                if (bite)
                {
                    Animation["OpenMouth"].time = OpenMouthAnim / 2f;
                }
            }
           
            if (IsMyPlayer && !Stunned && !Dead && Bitten.Count == 0)
            {
                RotateToTargetFree();
            }
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();

            if (CustomNetworkManager.IsClient || CustomNetworkManager.IsServer)
            {
                if (!hasAuthority)
                {
                    return;
                }
            }
        }

        protected virtual void RotateToTargetFree()
        {
            // The turn rate rises as Scale falls: at Scale 0.5 the factor is 2, multiplied by
            // TurnSpeed, or by 6 when controlled externally. Zeroing angular velocity afterwards
            // keeps leftover physics spin from fighting the scripted rotation.
            rigidbody.MoveRotation(Quaternion.Lerp(transform.localRotation, TargetRotation, Time.deltaTime * (1f + 0.5f / Scale) * (IsContolledExternaly ? 6 : TurnSpeed)));
            rigidbody.angularVelocity = Vector3.zero;
        }

        protected override void Movement()
        {
            base.Movement();
            if (!Stunned && !Dead && !IsAboveWaterLevel)
            {
                if (Bitten.Count > 0)
                {
                    // Destroyed holders compare equal to null in Unity, so they are pruned before
                    // Count chooses this branch on later steps.
                    Bitten.RemoveAll(thing => thing == null);
                    TargetRotation = Quaternion.Lerp(TargetRotation, transform.rotation, Time.deltaTime * 2);
                    // Torque about the cross product turns each axis toward the target while the
                    // absolute dot product stays above 0.3.
                    if (Mathf.Abs(Vector3.Dot(transform.forward, TargetRotation * Vector3.forward)) > 0.3f)
                    {
                        rigidbody.AddTorque(Vector3.Cross(transform.forward, TargetRotation * Vector3.forward), ForceMode.VelocityChange);
                    }
                    if (Mathf.Abs(Vector3.Dot(transform.up, TargetRotation * Vector3.up)) > 0.3f)
                    {
                        rigidbody.AddTorque(Vector3.Cross(transform.up, TargetRotation * Vector3.up), ForceMode.VelocityChange);
                    }
                }
                else
                {
                    Vector3 euler = TargetRotation.eulerAngles;
                    TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.Euler(new Vector3(IsContolledExternaly ? euler.x : 10, euler.y, 0)), IsContolledExternaly ? 1f : 0.85f);
                    Vector3 local = transform.InverseTransformDirection(rigidbody.velocity);
                    // Removes 10% of sideways and vertical drift per call and adds those
                    // magnitudes forward, so local velocity (2, -1, z) yields force (-0.2, 0.1,
                    // 0.3).
                    rigidbody.AddRelativeForce(new Vector3(-local.x, -local.y, Mathf.Abs(local.y) + Mathf.Abs(local.x)) * 0.1f, ForceMode.VelocityChange);
                }
            }

            if (IsSwimming && !Dead && !IsAboveWaterLevel)
            {
                // Example with CurrentSpeed 10: cruising gives 0.0525. Sprinting at Energy 1 gives
                // 0.105 and drains that much Energy, and at Energy 0 it falls to the cruising
                // value. The applied force is fifteen times the thrust.
                float thrust = 0.0035f * CurrentSpeed * (IsSprinting ? 3 * (0.5f + Energy / 2f) : 1.5f);
                if (IsSprinting)
                {
                    Energy -= thrust;
                }
                rigidbody.AddRelativeForce(Vector3.forward * thrust * 15, ForceMode.VelocityChange);

            }
        }
        protected override void RandomMovement(float ACTION = 1)
        {

             
            if (UnityEngine.Random.Range(0f, 100f) < 1f)
            {
                IsSwimming = true;
            }
            if (UnityEngine.Random.Range(0f, 100f) < 20f * Skill)
            {
                Vector3 euler = TargetRotation.eulerAngles;
                // Jitters pitch and yaw by up to 25 degrees and mixes in a look toward a point
                // just above Home with weight 0.1 - RoamStrenght, then moves the target halfway
                // there.
                TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.Lerp(Quaternion.Euler(new Vector3(euler.x + UnityEngine.Random.Range(-25f, 25f), euler.y + UnityEngine.Random.Range(-25f, 25f), euler.z)), Quaternion.LookRotation(Home - Position + Vector3.up), 0.1f - RoamStrenght), 0.5f);
            }
            if (IsSwimming && UnityEngine.Random.Range(0f, 100f) < 3f)
            {
                IsSwimming = false;
            }
        }
    }

    public class OctopusFace : MonoBehaviour
    {

    }
}
