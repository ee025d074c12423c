/*
 * Styxosaurus, a predator that swims with separate left and right flipper clips. UpdateSwimAnim
 * measures the signed turn toward TargetRotation, banks into it and plays the two flipper clips at
 * different speeds to steer. OnAttemptToSwim then reads their phases to set the thrust.
 * RotateToTargetFree turns the rigidbody toward TargetRotation, levelling the roll when healthy
 * and rolling toward 180° when wounded.
 */
using UnityEngine;

public class Styxosaurus : Assets.Code.GameLogic.Things.SpecialFishes.Predator
{
	public Transform[] flipersR;
	public Transform[] flipersL;

	protected override void Start()
	{
		base.Start();
		// Separate layers let the right, left and idle flipper clips blend independently; each
		// clip moves only its own flippers and their children.
		Animation["Swim-Right"].layer = 3;
		Animation["Swim-Left"].layer  = 4;
		Animation["Swim-Idle"].layer  = 5;

		for(int i = 0; i < flipersR.Length; i++)
		{
			Animation["Swim-Right"].AddMixingTransform(flipersR[i], true);
			Animation["Swim-Idle"].AddMixingTransform(flipersR[i], true);
		}

		for(int i = 0; i < flipersL.Length; i++)
		{
			Animation["Swim-Left"].AddMixingTransform(flipersL[i], true);
			Animation["Swim-Idle"].AddMixingTransform(flipersL[i], true);
		}
    }

	protected override void UpdateSwimAnim()
	{
		if(this.IsWounded && NerfTime())
		{
			this.IsSwimming = false;
		}

        Vector3 c = TargetRotation.eulerAngles;
        Vector3 c2 = transform.forward;
        Vector3 c3 = TargetRotation * Vector3.forward;
        float a = Vector3.Angle(c2, c3);
        Vector3 cross = Vector3.Cross(c2, c3);
        // a is the signed turn angle: positive when the target heading lies to the right, negative
        // to the left.
        if (cross.y < 0.0f) a = -a;
		// Base clip rate: Magnitude/3 plus 1 when swimming, 3 when sprinting, or −0.1 when not
		// swimming; at Magnitude 6 while swimming it is 3.
		float multip = this.Magnitude / 3.0f + ((this.IsSwimming) ? 1 * ((this.IsSprinting) ? 3 : 1) : -0.1f);
		float direction = -a / 90.0f;
		float direction2 = a / 90.0f;

        // Times are wrapped to one cycle, then pulled toward each other by half a second per
        // second so the flippers stay in phase.
        Animation["Swim-Right"].time = Animation["Swim-Right"].time % Animation["Swim-Right"].length;
        Animation["Swim-Left"].time = Animation["Swim-Left"].time % Animation["Swim-Left"].length;
        
        Animation["Swim-Right"].time = Mathf.MoveTowards(Animation["Swim-Right"].time, Animation["Swim-Left"].time, Time.deltaTime / 2.0f);
        Animation["Swim-Left"].time = Mathf.MoveTowards(Animation["Swim-Left"].time, Animation["Swim-Right"].time, Time.deltaTime / 2.0f);

		// The idle flipper clip takes over only when gliding faster than 30 without swimming.
		if(!IsSwimming && this.Magnitude > 30)
				Animation.Blend("Swim-Idle", 1.00f);
			else
				Animation.Blend("Swim-Idle", 0.01f);
		Animation.Blend("Idle" , 1.00f);

		Animation.Blend("Swim-Right" , Mathf.Abs(a / 90.0f) + multip, ((this.IsSwimming) ? 0.3f : 1) * 2 * this.Scale);
		Animation.Blend("Swim-Left"  , Mathf.Abs(a / 90.0f) + multip, ((this.IsSwimming) ? 0.3f : 1) * 2 * this.Scale);
		
		// Banks by rolling the target heading opposite to the turn.
		c.z = -a;
		this.TargetRotation = Quaternion.Lerp(this.TargetRotation, Quaternion.Euler(c),  Time.deltaTime);

		var dist = Quaternion.Angle(TargetRotation, transform.rotation);
		// Keeps TargetRotation within 150° of the body.
		if(dist > 150)
        {
			TargetRotation = Quaternion.RotateTowards(TargetRotation, transform.rotation, dist - 150);
        }

		// A right turn slows the right clip and speeds up the left: a=45, multip 3 and Scale 1
		// give speeds 2 and 4.
		Animation["Swim-Right"].speed = (direction * 2 + multip) * 1 / this.Scale + ((this.IsSprinting) ? 2 : 0);
		Animation["Swim-Left"].speed  = (direction2 * 2 + multip) * 1 / this.Scale  + ((this.IsSprinting) ? 2 : 0);
	}

	protected override void RotateToTargetFree()
	{
		if(RigidControll || this.rigidbody == null)
			return;

		// Bleeds 2% of the spin each call.
		this.rigidbody.angularVelocity *= 0.98f;

		if(Magnitude > 1)
		{
			float angleForward = Vector3.Dot(this.transform.forward, this.rigidbody.velocity.normalized);
			// When heading and velocity differ (dot below 0.9), the target swings toward the
			// velocity, ten times faster above water.
			if(angleForward < 0.9f)
				this.TargetRotation = Quaternion.Lerp(this.TargetRotation, Quaternion.LookRotation((Forward * 0.0001f) + (this.rigidbody.velocity * angleForward), Upward), Time.deltaTime * ((IsAboveWaterLevel) ? 10 : 1));
		}

        // The turn-rate factor eases toward 0.05+Magnitude/5, for example 1.05 at Magnitude 5.
        this._freeRotationMultiplier = Mathf.MoveTowards(this._freeRotationMultiplier, 0.05f + Magnitude / 5f, Time.deltaTime * 2f);


        var euls = this.TargetRotation.eulerAngles;
		if(!this.IsWounded)
        {
            this.TargetRotation = Quaternion.RotateTowards(this.TargetRotation, Quaternion.Euler(new Vector3(euls.x, euls.y, 0)), 30 * Time.deltaTime * ((this.IsContolledExternaly)?3f:3f));
        }
		else
        {
			if(NerfTime())
				this.TargetRotation = Quaternion.Lerp(this.TargetRotation, Quaternion.Euler(new Vector3(euls.x - 5, euls.y, 180)), Time.deltaTime);
			else
				this.TargetRotation = Quaternion.Lerp(this.TargetRotation, Quaternion.Euler(new Vector3(euls.x, euls.y, 180)), Time.deltaTime * 0.1f);
		}
			
			
		if(Sail && Sail.RotateOnMove)
		{
			if(Quaternion.Angle(this.rigidbody.rotation, this.TargetRotation) > 1)
				this.IsSwimming = true;
			
			// Sail turning scales with (Magnitude/(MaxSpeed/3))², clamped between RotateOnMoveMin
			// and 1: MaxSpeed 9 at Magnitude 1.5 gives 0.25.
			this.rigidbody.MoveRotation(Quaternion.RotateTowards(this.rigidbody.rotation, this.TargetRotation, RotationSpeed * Time.deltaTime * Mathf.Clamp( Mathf.Pow(Magnitude / (Sail.MaxSpeed / 3.0f), 2.0f), Sail.RotateOnMoveMin, 1.0f)));
		}
		else if(this.IsContolledExternaly || (this.state == Assets.Code.LivingEntity.State.Killing || this.state == Assets.Code.LivingEntity.State.None) )
        {
			this.rigidbody.MoveRotation(Quaternion.RotateTowards(this.rigidbody.rotation, this.TargetRotation, RotationSpeed * Time.deltaTime / Mathf.Clamp(_scale,1,3) * _freeRotationMultiplier));
        }
		else
        {
			float Deflig = Quaternion.Angle(this.rigidbody.rotation, this.TargetRotation);

			// Errors over 45° close proportionally; smaller ones turn at a third of the
			// RotationSpeed-based rate.
			if(Deflig > 45)
				this.rigidbody.MoveRotation(Quaternion.Lerp(this.rigidbody.rotation, this.TargetRotation, 5 * Time.deltaTime / Mathf.Clamp(_scale,1,3) * _freeRotationMultiplier));
			else
				this.rigidbody.MoveRotation(Quaternion.RotateTowards(this.rigidbody.rotation, this.TargetRotation, RotationSpeed * Time.deltaTime / Mathf.Clamp(_scale,1,3) / 3 * _freeRotationMultiplier));
		}	
	}

	protected override void OnAttemptToSwim()
	{
		// Each clip adds the |cos| of its phase, so the sum lies in 0–2, and the thrust,
		// MovemSpeed × sum², ranges from 0 to 4 times MovemSpeed.
		float averangSpeed = Mathf.Abs(Mathf.Cos((Mathf.PI/4.0f + Animation["Swim-Right"].time/Animation["Swim-Right"].length) * Mathf.PI * 2));
		averangSpeed += Mathf.Abs(Mathf.Cos((Mathf.PI/4.0f + Animation["Swim-Left"].time/Animation["Swim-Left"].length) * Mathf.PI * 2));

		this.CurrentSpeed = this.MovemSpeed * (averangSpeed * averangSpeed);
		base.OnAttemptToSwim();
	}

	// ======================================================================== //

    private void UNetVersion()
    {
    }

    public override bool OnSerialize(UnityEngine.Networking.NetworkWriter writer, bool forceAll)
    {
        bool wroteSyncVar = false;
        bool baseWritten = base.OnSerialize(writer, forceAll);
        return wroteSyncVar || baseWritten;
    }

    public override void OnDeserialize(UnityEngine.Networking.NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);
    }
}
