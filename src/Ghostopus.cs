/*
 * Ghostopus: a Fish with slow animation and no swim-anim updates. It has its own low drag and
 * speed caps on thrust, velocity kept along its facing, and an ability fired when it escapes.
 */
using UnityEngine;

public class Ghostopus : Assets.Code.Things.Fish
{
    private float _lastPassiveValue;
    public  Ghostopus()
    {
    }
    protected override void Start()
    {
        base.Start();
        SwimAnimSpeedModifier = 0.19f;
    }

    protected override void UpdateSwimAnim()
    {

    }
    protected override void Escape()
    {
        base.Escape();
        if (ActiveCooldown < 0.1f && Active != null)
        {
            Active.Activate(this);
        }
    }

    /// <summary>
    /// Replaces the base drag, so both drags are 0.09 times DragBoost.
    /// </summary>
    protected override void SetupDrag()
    {
        GetComponent<Rigidbody>().drag = 0.09f * DragBoost;
        GetComponent<Rigidbody>().angularDrag = 0.09f * DragBoost;
    }
    protected override void OnAttemptToSwim()
    {
        // Normal thrust applies below 4×MovemSpeed. Sprinting while swimming raises the cap to 7×
        // and costs Energy equal to one physics step per step. Sprinting without swimming gives no
        // thrust.
        if (Magnitude < MovemSpeed*4f && !IsSprinting)
        {
            base.OnAttemptToSwim();
        }
        else if (Magnitude < MovemSpeed*7f && IsSprinting && IsSwimming)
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
            rigidbody.velocity = Vector3.Lerp(rigidbody.velocity, transform.forward * rigidbody.velocity.magnitude,
                Time.fixedDeltaTime*5f);
        }
    }
}
