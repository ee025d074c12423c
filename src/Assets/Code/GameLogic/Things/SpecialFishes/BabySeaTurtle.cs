/*
 * A baby turtle that switches between swimming and walking on the ground. When it is above water,
 * FixedUpdate casts a ray down against layer mask 256, and a hit sets IsWalking. The other
 * overrides read IsWalking to skip gravity, raise drag, shrink the collider, blend the walk clip
 * and follow the ground. The shared hit field from that raycast also feeds the ground alignment in
 * UpdateSwimAnim and TorqueRigid. Thrust and turning pulse with the phase of the active animation
 * clip.
 */
using System.Collections;
using Assets.Code.Maps;
using Assets.Code.Things;
using UnityEngine;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class BabySeaTurtle : Baby
    {
        public SeaTurtle Adult;

        protected override void Start()
        {
            // Adult is copied into AdultFish before base.Start runs, so the base setup sees it.
            AdultFish = Adult;
            base.Start();
            // SetupDrag runs after a 3-second wait, on a coroutine started on Map.Instance rather
            // than on this object.
            Map.Instance.StartCoroutine(DelayAction(3));
        }

        private bool IsWalking;


        private IEnumerator DelayAction(float f)
        {
            yield return new WaitForSeconds(f);
            // Any exception thrown by SetupDrag here is swallowed, so the coroutine ends quietly.
            try
            {
                SetupDrag();
            }
            catch (System.Exception)
            {
            }
        }

        protected override void Update()
        {
            base.Update();
            // While swimming, the yaw target wobbles with cos(5t). The swing is 200 degrees
            // without external control and 50 with it, and the target is only eased toward it for
            // non-player turtles.
            if (IsSwimming)
            {
                Vector3 t = TargetRotation.eulerAngles;

                if (!IsContolledExternaly)
                {
                    t.y += Mathf.Cos(Time.time * 5) * 200;
                }
                else
                {
                    t.y += Mathf.Cos(Time.time * 5) * 50;
                }
                if (!IsMyPlayer) TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.Euler(t), Time.deltaTime);
            }
        }

        protected override void UpdateSwimAnim()
        {
            // Worked example: with Magnitude 4, MovemSpeed 2 and no sprint, speed = 0.25 + 4/2/2 =
            // 1.25. It is 0 when not swimming.
            float speed = IsSwimming ? 0.25f + Magnitude / MovemSpeed / MovemSpeed+(IsSprinting?0.5f:0) : 0;
            if (IsWalking)
            {
                Animation.Blend("Idle", 0);
                Animation.Blend("Swim", 0);

                SwimSpeed += (speed - SwimSpeed) * Time.deltaTime * 5;
                Animation.Blend("Walk", 1);
                // Example: swimming and sprinting at Scale 3 gives (0.75 + 0.5) / 2 = 0.625, times
                // SwimAnimSpeedModifier.
                Animation["Walk"].speed = ((IsSwimming ? 0.75f : 0) + (IsSprinting ? 0.5f : 0)) / (1 + Scale / 3) * SwimAnimSpeedModifier;

                // The body is yawed about the ground normal, tilted from up onto the normal, and
                // sunk along -normal by 70% of the ray distance.
                Quaternion topRot = Quaternion.AngleAxis(TargetRotation.eulerAngles.y, hit.normal);
                Quaternion angleRot = Quaternion.FromToRotation(Vector3.up, hit.normal);
                Quaternion finalRot = topRot * angleRot;
                Animation.transform.localPosition = Vector3.Lerp(Animation.transform.localPosition, -hit.normal * hit.distance*0.7f, Time.deltaTime);
                Animation.transform.rotation = Quaternion.Lerp(Animation.transform.rotation, finalRot * Quaternion.Euler(0, -90, 0), Time.deltaTime);
            }
            else
            {
                // While the Action object is active, 0.75 is added to the swim blend.
                bool attking = Action != null && Action.gameObject.activeSelf;
                Animation.Blend("Walk", 0);
                SwimSpeed += (speed - SwimSpeed) * Time.deltaTime * 5;
                Animation.Blend("Idle", 1 - SwimSpeed);
                Animation.Blend("Swim", SwimSpeed + (attking ? 0.75f : 0));
                Animation["Swim"].speed = (1 + SwimSpeed + (IsSprinting ? 2 : 0)) / (1 + Scale / 3) * SwimAnimSpeedModifier  ;
                Animation.transform.localPosition = Vector3.Lerp(Animation.transform.localPosition, Vector3.zero, Time.deltaTime);
                Animation.transform.localRotation = Quaternion.Lerp(Animation.transform.localRotation, Quaternion.Euler(0, -90, 0), Time.deltaTime);

            }

        }

        protected override void OnAttemptToSwim()
        {
            if (IsSwimming)
            {
                // Walking multiplies thrust by 5. Sprinting with Energy 0.5 and _scale 1 gives a
                // factor of 2 × 1.0 × 1 = 2.
                var power = Fish.DragBoost * Fish.GlobalFishSpeed * CurrentSpeed * (IsSprinting ? 2 * (0.5f + Energy) * Mathf.Clamp(_scale, 0.7f, 1.3f) : 1) * TotalSpeedModfier* (IsWalking ? 5 : 1f);
                if (IsSprinting)
                    Energy -= power;
                if (!IsWalking)
                    power *= Animation["Swim"].time % 3;
                if (IsWalking)
                    power *= Mathf.Clamp01(Animation["Walk"].time % 0.4f * 3);
                rigidbody.AddRelativeForce(GoVector * power * FixedDeltaTime() * 500 * (1 - Slow), ForceMode.Acceleration);
            }

        }

        protected override void SetupDrag()
        {
            // Walking uses over five times the swimming drag, so the walk thrust boost does not
            // turn into runaway speed.
            float drag = IsWalking ? 4f : 0.75f;
            GetComponent<Rigidbody>().drag = drag * Fish.DragBoost;
            GetComponent<Rigidbody>().angularDrag = drag * Fish.DragBoost;
        }

        protected override void ApplyGravity()
        {

            // While walking, gravity is replaced by the downward pull applied in FixedUpdate.
            if (!IsWalking)
            {
                base.ApplyGravity();
            }
        }
        private RaycastHit hit;
        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            // In a networked session, only the instance with authority detects walking. Offline,
            // every instance does.
            if(CustomNetworkManager.IsClient||CustomNetworkManager.IsServer) if (!hasAuthority) return;
            bool last = IsWalking;
            IsWalking = false;
            if (IsAboveWaterLevel)
            {
                // The probe reaches 1.7 × Scale, so 1.7 units at Scale 1.
                if (Physics.Raycast(transform.position, Vector3.down, out hit, 1.7f * Scale, 256))
                {
                    IsWalking = true;
                }
            }

            if (IsWalking )
            {
                // The turtle is pulled down only while the ground is farther than 0.7 × Scale,
                // which keeps it near the surface without gravity.
                if (hit.distance > 0.7f*Scale  )
                {
                    rigidbody.AddForce(Vector3.down, ForceMode.Acceleration);
                }
            }

            // The radius changes only when the state flips, so each halving is undone by a
            // doubling.
            if (last != IsWalking)
            {
                if (IsWalking)
                    GetComponent<CapsuleCollider>().radius *= 0.5f;
                else
                    GetComponent<CapsuleCollider>().radius *= 2;

                SetupDrag();
            }
            // When Chance(20) succeeds for a non-player turtle, IsSwimming is switched back on.
            if(Chance(20)&&!IsMyPlayer) IsSwimming = true;
        }

        protected override void DodgeObtacle()
        {
            RaycastHit hit;
            // About 70% of calls probe ahead. Unity's integer Random.Range(-1, 1) returns only -1
            // or 0, so the jitter leans negative.
            if (Random.Range(0f, 100f) < 70f)
            {
                if (Physics.Raycast(new Ray(Position, Forward + new Vector3(Random.Range(-1, 1), Random.Range(-1, 1), Random.Range(-1, 1))), out hit, 2.5f * Scale + 1 + Magnitude, 256))
                {
                    Vector3 nor = hit.normal;
                    // The target turns at most 10 degrees toward the hit normal twice, first with
                    // up and then with down as the up vector.
                    TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(nor, Vector3.up), 10);
                    TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(nor, Vector3.down), 10);
                }
            }
        }

        protected override void RotateToTargetFree()
        {
            if (RigidControll)
                return;
            rigidbody.angularVelocity = Vector3.zero;
            Vector3 eulerAngles = TargetRotation.eulerAngles;
            // Roll is eased toward zero while pitch and yaw are kept.
            TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.Euler(new Vector3(eulerAngles.x, eulerAngles.y, 0)), Time.deltaTime * 3 * (IsContolledExternaly ? 1 : 0.85f));

            float mul = 1;
            // The walk term here is not clamped, so it runs from 0 to 1.2.
            if (!IsWalking)
                mul *= Animation["Swim"].time % 3;
            if (IsWalking)
                mul *= Animation["Walk"].time % 0.4f * 3 ;
            // At medium detail, an extra slow Lerp is applied before the rate-limited turn.
            if (MediumDetail)
            {
                rigidbody.MoveRotation(Quaternion.Lerp(rigidbody.rotation, TargetRotation, Time.deltaTime / 3));
            }
            rigidbody.MoveRotation(Quaternion.RotateTowards(rigidbody.rotation, TargetRotation, Time.deltaTime * mul * RotationSpeed));
        }

        protected override void TorqueRigid()
        {
            float mul = 1;
            if (!IsWalking)
                mul *= Animation["Swim"].time% 3;
            if (IsWalking)
                mul *= Animation["Walk"].time % 0.4f*3;
            // While walking, pitch and roll come from the ground normal, and yaw is set halfway
            // between the current yaw and the normal's yaw.
            if (IsWalking)
            {
                
                Vector3 last = TargetRotation.eulerAngles;
                Quaternion angleRot = Quaternion.FromToRotation(Vector3.up,  hit.normal);
                
                TargetRotation = Quaternion.Euler(new Vector3(angleRot.eulerAngles.x, Mathf.LerpAngle(last.y, angleRot.eulerAngles.y, 0.5f),angleRot.eulerAngles.z));
            }
            else
            {
                // While swimming, the target relaxes toward the current transform rotation.
                TargetRotation = Quaternion.Lerp(TargetRotation, transform.rotation, FixedDeltaTime() * 2);
            }
            // Torque is applied only while the absolute dot product exceeds 0.3, meaning the axes
            // are within about 72.5 degrees of each other or of the opposite direction. Dividing
            // by Scale slows turning for larger turtles.
            if (Mathf.Abs(Vector3.Dot(Forward, TargetRotation * Vector3.forward)) > 0.3f)
            {
                rigidbody.AddTorque(Vector3.Cross(transform.forward, TargetRotation * Vector3.forward) * mul * 5 * Fish.DragBoost / Scale, ForceMode.Acceleration);
            }
            if (Mathf.Abs(Vector3.Dot(transform.up, TargetRotation * Vector3.up)) > 0.3f)
            {
                rigidbody.AddTorque(Vector3.Cross(transform.up, TargetRotation * Vector3.up) * mul * 5 * Fish.DragBoost / Scale, ForceMode.Acceleration);
            }
        }

        
        protected override void RandomMovement(float ACTION = 1)
        {
            base.RandomMovement(ACTION);
            // While walking, when Chance(30) succeeds, the turtle turns up to 15 degrees toward
            // the point (1024, 1024, 0).
            if(IsWalking) if (Chance(30)) TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(new Vector3(1024, 1024, 0) - Position), 15);
        }
    }
}
