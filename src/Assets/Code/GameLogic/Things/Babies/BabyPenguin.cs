/*
 * Penguin baby that alternates between swimming and walking on ground. On the authoritative copy,
 * FixedUpdate raycasts down whenever the penguin is above water level and sets Standing. That flag
 * then drives the animation choice, the direction of the propulsion force, drag, extra gravity and
 * the torque target. The stored raycast hit gives the ground point and normal that the walking
 * pose and rotation align to. Confront remembers the first other BabyPenguin it meets as Friend,
 * and RandomMovement walks towards that friend while standing.
 */
using Assets.Code.GameLogic.Audio;
using Assets.Code.GameLogic.Things.SpecialFishes;
using Assets.Code.Generic;
using Assets.Code.Things;
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Code.GameLogic.Things.Babies
{
    public class BabyPenguin:Baby
    {

        /// <summary>
        /// Fetched in Start. RandomMovement reads its Oxygen, so the penguin object must carry an
        /// AirBreathing component.
        /// </summary>
        AirBreathing breathing;
       protected override void Start()
        {
            

            base.Start();
            breathing = GetComponent<AirBreathing>();
            // Restricts the OpenMouth clip to that ancestor of the head and its children, so the
            // clip can blend over the body's walk or swim clip.
            Animation["OpenMouth"].AddMixingTransform(_head.transform.parent.parent);
          


        }
       protected override void Update()
       {
           base.Update();
           if(IsSwimming)
           {
               // While swimming, the target yaw gets a cosine wobble with a period of about 1.26
               // s: ±200 degrees for an AI penguin, ±50 when externally controlled. It is eased in
               // only for penguins that are not the local player.
               Vector3 angles= TargetRotation.eulerAngles;
               if (!IsContolledExternaly)
               {
                   angles.y += Mathf.Cos(Time.time * 5) * 200;
               }
               else
               {
                   angles.y += Mathf.Cos(Time.time * 5) * 50;
               }
               if(!IsMyPlayer)
                   TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.Euler(angles), Time.deltaTime);
           }

       }
        /// <summary>
        /// Recomputed by FixedUpdate's raycast; when networked, only the copy with authority
        /// updates it.
        /// </summary>
        bool Standing;
       /// <summary>
       /// Countdown for a random idle clip; until it drops below zero, the idle cross-fade is
       /// skipped so the random clip can finish.
       /// </summary>
       float RandomTime = 0;
       protected override void UpdateSwimAnim()
       {

           RandomTime -= Time.deltaTime;
           float am = IsSwimming ? 0.25f + Magnitude / MovemSpeed / MovemSpeed + (IsSprinting ? 0.5f : 0) : 0;
           if (Standing)
           {
               if (IsSwimming)
               {
                   if (IsSprinting)
                   {
                       Animation.CrossFade("Run-Stand", 0.3f);
                   }
                   else
                   {
                       Animation.CrossFade("Walk-Stand", 0.3f);
                   }
               }
               else
               {
                   if (RandomTime < 0)
                   {
                       Animation.CrossFade("Idle-Stand", 0.3f);
                       // Range(0,100) yields 0 to 99, so values 96 to 99 pass: about a 4 percent
                       // chance each time the idle clip is chosen. The hold time is at most 3 × 1
                       // = 3 s, and the clip chosen is Random0, Random1 or Random2-Stand.
                       if (UnityEngine.Random.Range(0, 100) > 100 - 5)
                       {
                           RandomTime = UnityEngine.Random.Range(0.5f, 3) * UnityEngine.Random.Range(0.1f, 1);
                           Animation.CrossFade("Random" + UnityEngine.Random.Range(0, 3) + "-Stand", 0.3f);
                       }
                   }
               }

               // Yaw around the ground normal, combined with the tilt from world up to that
               // normal, gives a ground-aligned pose. The visual child eases towards the hit point
               // so its feet follow the terrain.
               Quaternion r1 = Quaternion.AngleAxis(TargetRotation.eulerAngles.y, hit.normal);
               Quaternion r2 = Quaternion.FromToRotation(Vector3.up, hit.normal);
               Quaternion r3 = r1 * r2;
               Animation.transform.localPosition = Vector3.Lerp(Animation.transform.localPosition, transform.InverseTransformPoint(hit.point), Time.deltaTime);
               Animation.transform.rotation = Quaternion.Lerp(Animation.transform.rotation, r3 *Quaternion.Euler(0,90,0), Time.deltaTime*3);

           }
           else
           {
               if (IsSwimming)
               {
                   Animation.CrossFade("Walk-Swim", 0.3f);
               }
               else
               {
                   Animation.CrossFade("Idle-Swim", 0.3f);
               }
               // Back in water, the visual child drifts to the body origin and to the same
               // 90-degree yaw offset that is used on land.
               Animation.transform.localPosition = Vector3.Lerp(Animation.transform.localPosition, Vector3.zero, Time.deltaTime);
               Animation.transform.localRotation = Quaternion.Lerp(Animation.transform.localRotation, Quaternion.Euler(0, 90, 0), Time.deltaTime);   

           }
           // Example: swimming and sprinting at Scale 3 with a modifier of 1 gives (1.5 + 2) / (1
           // + 1) = 1.75. When idle it gives 0, which freezes the walk clips.
           float coaf = ((IsSwimming ? 1.5f : 00) + (IsSprinting ? 2 : 00)) / (1 + Scale / 3) * SwimAnimSpeedModifier;
           Animation["Walk-Stand"].speed = coaf;
           Animation["Run-Stand"].speed = coaf;
           Animation["Walk-Swim"].speed = coaf;

       }
       protected override void OnAttemptToSwim()
       {
           if (IsSwimming)
           {
               // Propulsion amount: the speed terms, times a sprint factor of 2 × (0.5 + Energy) ×
               // Scale clamped to 0.7–1.3, times 3 × Scale on land or 2 in water. Sprinting drains
               // Energy by this same amount.
               float conq = DragBoost * GlobalFishSpeed * CurrentSpeed * (IsSprinting ? (2 * (0.5f + Energy) * Mathf.Clamp(_scale, 0.7f, 1.3f)) : 1) * TotalSpeedModfier*(Standing?(3 * Scale) : 2);
               if (IsSprinting)
               {

                   Energy -= conq;
               }
               if (!Standing)
               {
                   rigidbody.AddRelativeForce(GoVector * conq * FixedDeltaTime() * 500f * (1f - Slow), ForceMode.VelocityChange);
               }
               if (Standing)
               {

                   // On land the push is halved, and when walking it is cut further to 0.18 of the
                   // base. The 90-degree yaw in the visual rotation turns -right into the
                   // ground-aligned heading, so the force follows the pose.
                   conq *= 0.5f;
                   if(!IsSprinting)
                   {
                       conq*=0.36f;
                   }
                   rigidbody.AddForce(Animation.transform.rotation * -Vector3.right * conq * FixedDeltaTime() * 500f * (1f - Slow), ForceMode.VelocityChange);
               }
           }
           else
           {
               // Stopped on land without RigidControll: velocity loses 10% per call, so the
               // penguin halts instead of sliding.
               if (Standing && !RigidControll)
               {
                   rigidbody.velocity *= 0.9f;
               }
           }
       }
       protected override void SetupDrag()
       {
           // Full DragBoost on land, 75% of it in water. FixedUpdate calls this again whenever
           // Standing flips.
           float after = Standing ? 1f : 0.75f ;
           GetComponent<Rigidbody>().drag = after * DragBoost ;
           GetComponent<Rigidbody>().angularDrag = after * DragBoost;
       }

       protected override void ApplyGravity()
       {
           // Adds 1 unit of downward velocity per call only when the penguin is airborne above
           // water and not standing; a grounded penguin is held down by FixedUpdate instead.
           if (!Standing && IsAboveWaterLevel && rigidbody != null)
           {
               rigidbody.AddForce(Vector3.down, ForceMode.VelocityChange);
           }
       }
       protected override void SeekFood()
       {
           base.SeekFood();
       }
       RaycastHit hit;
       BabyPenguin Friend;
       protected override void FixedUpdate()
       {
           base.FixedUpdate();
           // When networked, only the owner with authority runs the ground check; other copies
           // keep their current Standing value.
           if (CustomNetworkManager.IsClient || CustomNetworkManager.IsServer)
           {
               if (!hasAuthority)
                   return;
           }
           bool before = Standing;
           Standing = false;
           // The ray starts 1 unit above the body and reaches 1 + Scale down against layer mask
           // 256. At Scale 1 it detects ground up to 1 unit below the body.
           if (IsAboveWaterLevel && Physics.Raycast(transform.position+Vector3.up, Vector3.down, out hit, 1f + 1f * Scale, 256))
           {
               Standing = true;             
           }
           if (Standing)
           {
               // At Scale 1, a hit more than 1.5 from the ray origin (0.5 below the body) adds a
               // small downward pull each step.
               if (hit.distance > 1f + 0.5f * Scale)
               {
                   rigidbody.AddForce(Vector3.down * 0.3f, ForceMode.VelocityChange);
               }
           }
           if (before != Standing)
           {
               if (Standing)
               {
                   // The radius is halved on landing and doubled on leaving the ground, so a
                   // land-and-leave pair restores it. Drag is then reapplied for the new state.
                   GetComponent<CapsuleCollider>().radius = GetComponent<CapsuleCollider>().radius * 0.5f;
               }
               else
               {
                   GetComponent<CapsuleCollider>().radius = GetComponent<CapsuleCollider>().radius * 2f;
               }
               this.SetupDrag();
           }
       }
       protected override void DodgeObtacle()
       {
           RaycastHit Hit;
           // About a 70% chance per call. It casts along the forward direction plus a random
           // offset, with a range that grows with scale and speed. On a hit, the target turns up
           // to 10 degrees towards the surface normal twice, once with up and once with down as
           // the reference.
           if (UnityEngine.Random.Range(0f, 100f) < 70f)
           {
                   if ((Physics.Raycast(new Ray(Position, Forward + new Vector3(UnityEngine.Random.Range(-1, 1), UnityEngine.Random.Range(-1, 1), UnityEngine.Random.Range(-1, 1))), out Hit, 2.5f * Scale + 1f + this.Magnitude, 256)))
                   {
                       Vector3 normal = Hit.normal;
                       this.TargetRotation = Quaternion.RotateTowards(this.TargetRotation, Quaternion.LookRotation(normal, Vector3.up), 10f);
                       this.TargetRotation = Quaternion.RotateTowards(this.TargetRotation, Quaternion.LookRotation(normal, Vector3.down), 10f);
                   }

           }
       }
       protected override void RotateToTargetFree()
       {
           if (RigidControll )
           {
               return;
           }
           // Angular velocity is cleared so physics spin does not fight the kinematic turn. Target
           // roll eases towards 0 at 3 degrees per second (0.85 of that for AI), and the body
           // lerps towards the target at 5 × deltaTime.
           rigidbody.angularVelocity = Vector3.zero;
           Vector3 angles = TargetRotation.eulerAngles;
           TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.Euler(new Vector3(angles.x, angles.y, 0)), 3f * Time.deltaTime * (IsContolledExternaly? 1 : 0.85f)); 
           rigidbody.MoveRotation(Quaternion.Lerp(rigidbody.rotation, TargetRotation, Time.deltaTime *5 )); 
         

       }
       protected override void TorqueRigid()
       {
           // Torque strength pulses with the stride: swim clip time mod 3 gives 0 to 3, and walk
           // clip time mod 0.4 × 3 gives 0 to 1.2.
           float EncreaseSpeed = 1;
           if (!Standing)
               EncreaseSpeed *= Animation["Walk-Swim"].time % 3f;
           if (Standing)
               EncreaseSpeed *= Animation["Walk-Stand"].time % 0.4f * 3f;
           if (Standing)
           {
               Vector3 prev = TargetRotation.eulerAngles;
               Vector3 hitRot = Quaternion.FromToRotation(Vector3.up, hit.normal).eulerAngles;
               // On land the target takes pitch and roll from the ground-normal tilt and a yaw
               // halfway between the previous yaw and that tilt's yaw.
               TargetRotation = Quaternion.Euler(new Vector3(hitRot.x, (Mathf.LerpAngle(prev.y, hitRot.y, 0.5f)), hitRot.z));

           }
           else
           {
               TargetRotation = Quaternion.Lerp(TargetRotation, transform.rotation, FixedDeltaTime() * 2f);

           }
           // Torque is applied only when the current and target axes are within about 72 degrees
           // of each other (absolute dot product over 0.3). Dividing by Scale turns larger
           // penguins more slowly.
           if (Mathf.Abs(Vector3.Dot(Forward, TargetRotation * Vector3.forward)) > 0.3f)
               rigidbody.AddTorque(Vector3.Cross(transform.forward, (TargetRotation * Vector3.forward)) * EncreaseSpeed * 5 * DragBoost / Scale, ForceMode.VelocityChange);
           if (Mathf.Abs(Vector3.Dot(transform.up, TargetRotation * Vector3.up)) > 0.3f)
               rigidbody.AddTorque(Vector3.Cross(transform.up,  (TargetRotation * Vector3.up)) * EncreaseSpeed * 5 * DragBoost / Scale, ForceMode.VelocityChange);
       }

       protected override void RandomMovement(float ACTION = 1)
       {
         
           base.RandomMovement(ACTION);
           if (!Standing && Chance(10))
           {
               Vector3 angles = TargetRotation.eulerAngles;
               // In water, low oxygen (below 0.3) points the nose 80 degrees up towards the
               // surface, and oxygen above 0.9 points it 80 degrees down to dive.
               if (breathing.Oxygen < 0.3f)
               {
                   TargetRotation = Quaternion.Euler(-80, angles.y, 0);
               }
               else if (breathing.Oxygen > 0.9f)
               {
                   TargetRotation = Quaternion.Euler(80, angles.y, 0);
               }
           }
           if (Standing && Chance(20) && Friend != null)
           {
               // On land with a friend: walk towards it while farther than 0.7, otherwise stop and
               // go idle.
               if (Vector3.Distance(Position, Friend.Position) > 0.7)
               {
                   TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(Friend.Position - Position), 90);
                   IsSwimming = true;
               }
               else
               {
                   IsSwimming = false;
                   state = State.Idle;
               }
           }

       }
       public override void Confront(ActiveThing other)
       {
           base.Confront(other);
           // Only the first BabyPenguin confronted is kept; later ones do not replace it.
           if (Friend == null && other is BabyPenguin)
           {
               Friend = other as BabyPenguin;
           }

       }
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
