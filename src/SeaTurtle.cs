/*
 * Drives a sea turtle that swims in water and walks on surfaces above the water line, overriding
 * the Fish movement, animation and physics hooks. FixedUpdate raycasts down to set IsWalking, then
 * adjusts the collider and drag whenever that state flips. The animation, thrust, rotation and
 * torque overrides read IsWalking and the cached RaycastHit. Thrust and turning are scaled by the
 * current animation clip time, so movement pulses with the stroke. Network serialization only
 * passes through to the base class.
 */
using Assets.Code.GameLogic.Things.SpecialFishes;
using Assets.Code.Things;
using UnityEngine;
using UnityEngine.Networking;

// Sea turtle game logic

public class SeaTurtle : Fish
{
    /// <summary>
    /// Set only in FixedUpdate from the ground raycast; every other override branches on it.
    /// </summary>
    private bool IsWalking;
    /// <summary>
    /// The ground hit from FixedUpdate. Its normal and distance are only meaningful while IsWalking
    /// is true.
    /// </summary>
    private RaycastHit hit;

    protected override void Update()
    {
        base.Update();

        // While swimming, the yaw target sways with a cosine of time, by 200 degrees for AI
        // turtles and 50 when externally controlled. The local player's target is left alone.
        if (IsSwimming == true)
        {
            Vector3 euler = TargetRotation.eulerAngles;

            if (IsContolledExternaly == false)
                euler.y += Mathf.Cos(Time.time*5)*200;
            else
                euler.y += Mathf.Cos(Time.time*5)*50;

            if (IsMyPlayer == false)
                TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.Euler(euler), Time.deltaTime);
        }
    }


    protected override void UpdateSwimAnim()
    {
        // Example: swimming with Magnitude 2 and MovemSpeed 2 gives 0.25 + 2 / 2 / 2 = 0.75, or
        // 1.25 when sprinting. The value is 0 when not swimming.
        float val = IsSwimming == true
            ? 0.25f + Magnitude/MovemSpeed/MovemSpeed + ((IsSprinting == true) ? 0.5f : 0)
            : 0;

        if (IsWalking == true)
        {
            Animation.Blend("Idle", 0);
            Animation.Blend("Swim", 0);

            // SwimSpeed moves toward val by 5 * deltaTime of the gap each frame, giving a smooth
            // approach instead of a jump.
            SwimSpeed = SwimSpeed + (val - SwimSpeed)*Time.deltaTime*5f;

            Animation.Blend("Walk", 1);
            // The walk clip runs at 0.5 when moving plus 0.5 when sprinting, divided by 1 + Scale
            // / 3. It stops entirely when not swimming.
            Animation["Walk"].speed = ((IsSwimming == true ? 0.5f : 0) + (IsSprinting == true ? 0.5f : 0))/
                                      (1 + Scale/3f)*
                                      SwimAnimSpeedModifier;

            //rotating to normals

            Quaternion normalRotationY = Quaternion.AngleAxis(TargetRotation.eulerAngles.y,
                hit.normal);
            // Aligns up with the ground normal, then applies the target yaw about it, so the shell
            // follows the slope.
            Quaternion normalRotationZ = Quaternion.FromToRotation(Vector3.up, hit.normal);
            Quaternion normalRotation = normalRotationY*normalRotationZ;

            // Pulls the model 70 percent of the hit distance along the negative normal, lowering
            // it toward the ground.
            Animation.transform.localPosition = Vector3.Lerp(Animation.transform.localPosition,
                -hit.normal*hit.distance*0.7f, Time.deltaTime);

            // The model rests at -90 degrees yaw relative to the ground-aligned rotation; the swim
            // branch uses the same offset.
            Animation.transform.rotation = Quaternion.Lerp(Animation.transform.rotation,
                normalRotation*
                Quaternion.Euler(0, -90, 0), Time.deltaTime);
        }
        else
        {
            // An active Action object adds 0.75 to the swim blend, so the turtle keeps stroking
            // during an action even when idle.
            bool HasAnAction = Action != null && Action.gameObject.activeSelf;

            Animation.Blend("Walk", 0);

            SwimSpeed = SwimSpeed + (val - SwimSpeed)*Time.deltaTime*5f;
            // Idle and Swim weights are split by the smoothed SwimSpeed, so they sum to 1 when no
            // action is active.
            Animation.Blend("Idle", 1 - SwimSpeed);
            Animation.Blend("Swim", SwimSpeed + (HasAnAction == true ? (0.75f) : 0));
            Animation["Swim"].speed = (1 + SwimSpeed + ((IsSprinting == true) ? 2 : 0))/(1 + Scale/3f)*
                                      SwimAnimSpeedModifier;

            Animation.transform.localPosition = Vector3.Lerp(Animation.transform.localPosition, Vector3.zero,
                Time.deltaTime);
            Animation.transform.localRotation = Quaternion.Lerp(Animation.transform.localRotation,
                Quaternion.Euler(0, -90, 0), Time.deltaTime);
        }
    }

    protected override void OnAttemptToSwim()
    {
        if (IsSwimming == true)
        {
            // Walking multiplies the speed by 3 * Scale, and swimming by 1. Sprinting spends
            // Energy equal to the speed.
            float speed = DragBoost*Fish.GlobalFishSpeed*CurrentSpeed*
                          (IsSprinting == true
                              ? 2*(0.5f + Energy)*Mathf.Clamp(_scale, 0.7f, 1.3f)
                              : 1)*TotalSpeedModfier*
                          (IsWalking == true ? (3*Scale) : (1));

            if (IsSprinting == true)
                Energy -= speed;

            if (IsWalking == false)
            {
                // Thrust follows the clip time. Swimming uses time % 3 (0 to 3); walking uses
                // (time % 0.4) * 3 clamped to 0–1. Example: Walk time 0.3 gives 0.9.
                speed *= Animation["Swim"].time%3f;
            }

            if (IsWalking == true)
            {
                speed *= Mathf.Clamp01(Animation["Walk"].time%0.4f*3f);
            }

            // Pushes along GoVector in local space in both modes, reduced by Slow.
            rigidbody.AddRelativeForce(GoVector*speed*FixedDeltaTime()*500*(1f - Slow), ForceMode.VelocityChange);
        }
    }

    protected override void SetupDrag()
    {
        // Called from FixedUpdate on a walk/swim change. Walking uses drag 4, so the turtle stops
        // almost at once on land.
        float drag = IsWalking == true ? 4f : 0.75f;

        GetComponent<Rigidbody>().drag = drag*DragBoost;
        GetComponent<Rigidbody>().angularDrag = drag*DragBoost;
    }

    protected override void ApplyGravity()
    {
        // Base gravity is skipped while walking; FixedUpdate's downward push keeps the turtle on
        // the ground instead.
        if (IsWalking == false)
            base.ApplyGravity();
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        // Without authority in a networked session, IsWalking and the collider are not updated
        // here.
        if ( CustomNetworkManager.IsClient || CustomNetworkManager.IsServer)
        { 
            if (this.hasAuthority == false)
            {
                return; //jump from net call, if client don't have autority
            }
        }

        bool lastWalking = IsWalking;
        IsWalking = false;

        if (IsAboveWaterLevel == true)
        {
            // Casts 1.7 * Scale down from the body centre on layer mask 256, and only above the
            // water level.
            if (Physics.Raycast(transform.position, Vector3.down, out hit, 1.7f*Scale,
                256))
            {
                IsWalking = true;
            }
        }

        // If the ground is more than 0.7 * Scale below, a full unit of downward velocity change
        // snaps the turtle toward it.
        if (IsWalking == true && hit.distance > 0.7f*Scale)
        {
            rigidbody.AddForce(Vector3.down, ForceMode.VelocityChange);
        }

        // The collider is halved on landing and doubled on leaving. Both run only on a change, so
        // the radius returns to its original value.
        if (lastWalking != IsWalking)
        {
            if (IsWalking == true)
                GetComponent<CapsuleCollider>().radius = GetComponent<CapsuleCollider>().radius*0.5f;
            else
                GetComponent<CapsuleCollider>().radius = GetComponent<CapsuleCollider>().radius*2f;

            SetupDrag();
        }

        // AI turtles are regularly set back to swimming.
        if (Chance(20) && IsMyPlayer == false)
            IsSwimming = true;
    }

    protected override void DodgeObtacle()
    {
        if (UnityEngine.Random.Range(0f, 100f) < 70f)
        {
            RaycastHit hit;

            // On about 70 percent of calls, probes ahead to a length that grows with Scale and
            // speed. A hit turns the target up to 10 degrees toward the surface normal, twice.
            if (Physics.Raycast(new Ray(Position, Forward + new Vector3((float) UnityEngine.Random.Range(-1, 1), (float) UnityEngine.Random.Range(-1, 1), (float) UnityEngine.Random.Range(-1, 1))), out hit,
                2.5f*Scale + 1f + Magnitude,
                256))
            {
                var rand = hit.normal;

                TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(rand, Vector3.up),
                    10f);
                TargetRotation = Quaternion.RotateTowards(TargetRotation,
                    Quaternion.LookRotation(rand, Vector3.down),
                    10f);
            }
        }
    }

    protected override void RotateToTargetFree()
    {
        if (RigidControll == true)
            return;

        // Clearing angular velocity leaves MoveRotation as the only source of turning here.
        rigidbody.angularVelocity = Vector3.zero;

        var eu = TargetRotation.eulerAngles;
        TargetRotation =
            Quaternion.RotateTowards(TargetRotation,
                Quaternion.Euler(new Vector3(eu.x, eu.y, 0)),
                3f*Time.deltaTime*((IsContolledExternaly == true) ? 1f : 0.85f)); //removing roll to make it cute

        // The turn rate follows the current clip time in the same way as OnAttemptToSwim, so the
        // turtle turns in bursts with its stroke.
        float speed = 1;

        if (IsWalking == false)
        {
            speed *= Animation["Swim"].time%3f;
        }

        if (IsWalking == true)
        {
            speed *= Animation["Walk"].time%0.4f*3f;
        }


        // At medium detail an extra slow lerp toward the target is applied before the clip-paced
        // RotateTowards step.
        if (MediumDetail == true)
            rigidbody.MoveRotation(Quaternion.Lerp(rigidbody.rotation, TargetRotation, Time.deltaTime/3f));

        rigidbody.MoveRotation(Quaternion.RotateTowards(rigidbody.rotation, TargetRotation, Time.deltaTime*speed*RotationSpeed));
    }

    protected override void TorqueRigid()
    {
        float speed = 1;

        if (IsWalking == false)
        {
            speed *= Animation["Swim"].time%3f;
        }

        if (IsWalking == true)
        {
            speed *= Animation["Walk"].time%0.4f*3f;
        }

        if (IsWalking == true)
        {
            // On land the target takes pitch and roll from the ground normal and yaw halfway
            // toward the normal's yaw; in water it relaxes toward the current rotation.
            var eulerTarget = TargetRotation.eulerAngles;

            Quaternion normalRotationZ = Quaternion.FromToRotation(Vector3.up, hit.normal);
            TargetRotation = Quaternion.Euler(new Vector3(normalRotationZ.eulerAngles.x,
                Mathf.LerpAngle(eulerTarget.y, normalRotationZ.eulerAngles.y, 0.5f), normalRotationZ.eulerAngles.z));
        }
        else
        {
            TargetRotation = Quaternion.Lerp(TargetRotation, transform.rotation, FixedDeltaTime()*2f);
        }

        // Torque is applied only when the axes are within about 72 degrees of parallel or
        // anti-parallel (|dot| > 0.3). It is divided by Scale, so larger turtles turn more slowly.
        if (Mathf.Abs(Vector3.Dot(Forward, TargetRotation*Vector3.forward)) > 0.3f)
        {
            rigidbody.AddTorque(
                Vector3.Cross(transform.forward, TargetRotation*Vector3.forward)*speed*5f*DragBoost/Scale,
                ForceMode.VelocityChange);
        }

        if (Mathf.Abs(Vector3.Dot(transform.up, TargetRotation*Vector3.up)) > 0.3f)
        {
            rigidbody.AddTorque(Vector3.Cross(transform.up, TargetRotation*Vector3.up)*speed*5f*DragBoost/Scale,
                ForceMode.VelocityChange);
        }
    }

    protected override void RandomMovement(float ACTION = 1)
    {
        base.RandomMovement(ACTION);

        if (IsWalking == true)
        {
            // While walking, a Chance(30) roll turns the turtle up to 15 degrees toward the fixed
            // point (1024, 1024, 0).
            if (Chance(30))
                TargetRotation = Quaternion.RotateTowards(TargetRotation,
                    Quaternion.LookRotation(new Vector3(1024, 1024, 0) - Position),
                    15f);
        }
    }

    private void UNetVersion()
    {
    }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        bool wrote = false;

        // Writes nothing of its own and returns what the base wrote.
        wrote = base.OnSerialize(writer, forceAll) || wrote;

        return wrote;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        // Reads only base-class state, matching OnSerialize.
        base.OnDeserialize(reader, initialState);
    }
}
