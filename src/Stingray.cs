/*
 * Drives a stingray whose right and left fins are separate layered clips. Start binds each fin set
 * to its own clip. UpdateSwimAnim takes the signed turn angle and sets per-side clip speeds, blend
 * weights, a roll and a breathing blend shape. OnAttemptToSwim reads the two clip phases to derive
 * CurrentSpeed, and _doMovement turns that speed into force. DodgeObtacle steers away from
 * surfaces ahead, and feeding is limited to things it can swallow whole.
 */
using UnityEngine;
using DigitalSalmon;
using UnityEngine.Networking;

public class Stingray : Assets.Code.Things.Fish
{
    public static HarmonicMotion.DampenedSpringMotionParams Params = HarmonicMotion.CalcDampedSpringMotionParams(0.7f, 30f);
    [SerializeField] private SkinnedMeshRenderer _renderer;
    public Transform[] flipersR;
    public Transform[] flipersL;
    private float breathingDelta;
    private Vector3 bottomNormal = Vector3.up;

    // Use this for initialization
    protected override void Start()
    {
        base.Start();
        // Separate layers, each limited to its fin bones, let the two sides play at different
        // speeds at the same time.
        Animation["SwimRight"].layer = 3;
        Animation["SwimLeft"].layer = 4;

        for (int i = 0; i < flipersR.Length; i++)
        {
            Animation["SwimRight"].AddMixingTransform(flipersR[i], true);
        }

        for (int i = 0; i < flipersL.Length; i++)
        {
            Animation["SwimLeft"].AddMixingTransform(flipersL[i], true);
        }
    }
    protected override void UpdateSwimAnim()
    {
        if (IsWounded && NerfTime()) IsSwimming = false;
        Vector3 angles = TargetRotation.eulerAngles;
        Vector3 fwd = transform.forward;
        Vector3 targetFwd = TargetRotation * Vector3.forward;
        float angle = Vector3.Angle(fwd, targetFwd);
        Vector3 cross = Vector3.Cross(fwd, targetFwd);
        // Cross(fwd, target).y is positive for a target to the right, so right turns are positive
        // and left turns negative.
        if (cross.y < 0) angle = -angle;

        // Example: Magnitude 2 while sprinting and swimming gives 0.5 + 1.5 = 2. Not swimming
        // gives 0.5 - 0.1 = 0.4.
        float swimSpeed = Magnitude / 4 + (IsSwimming ? (1 * (IsSprinting ? 1.5f : 1)) : -0.1f);
        float leftT = -angle / 90f;
        float rightT = angle / 90f;

        // Wraps both times into one clip cycle, then pulls each toward the other by deltaTime / 2
        // so the fin phases drift back into step.
        Animation["SwimRight"].time = Animation["SwimRight"].time % Animation["SwimRight"].length;
        Animation["SwimLeft"].time = Animation["SwimLeft"].time % Animation["SwimLeft"].length;
        Animation["SwimRight"].time = Mathf.MoveTowards(Animation["SwimRight"].time, Animation["SwimLeft"].time, Time.deltaTime / 2f);
        Animation["SwimLeft"].time = Mathf.MoveTowards(Animation["SwimLeft"].time, Animation["SwimRight"].time, Time.deltaTime / 2f);

        Animation.Blend("Idle", 1);
        // The fade time grows with Scale: 0.6 * Scale while swimming, 2 * Scale otherwise.
        Animation.Blend("SwimRight", Mathf.Abs(angle / 90f) + swimSpeed, ((IsSwimming ? 0.3f : 1f)) * 2f * Scale);
        Animation.Blend("SwimLeft", Mathf.Abs(angle / 90f) + swimSpeed, ((IsSwimming ? 0.3f : 1f)) * 2f * Scale);

        // Rolls against the turn, eased by deltaTime per frame.
        angles.z = -angle;
        TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.Euler(angles), Time.deltaTime);
        float currAngle = Quaternion.Angle(TargetRotation, transform.rotation);
        // Keeps the target within 150 degrees of the current rotation by rotating it back by the
        // excess.
        if (currAngle > 150)
            TargetRotation = Quaternion.RotateTowards(TargetRotation, transform.rotation, currAngle - 150f);

        // Example: a 45 degree right turn with swimSpeed 1 and Scale 1 gives SwimRight 0.5 and
        // SwimLeft 1.5.
        Animation["SwimRight"].speed = (leftT * 1f + swimSpeed) / Scale;
        Animation["SwimLeft"].speed = (rightT * 1f + swimSpeed) / Scale;

        // Blend shape 0 ping-pongs between 0 and 100 over 2 s. The delta advances at 2 * (1 -
        // Energy) per second, so low energy speeds up the breathing.
        _renderer.SetBlendShapeWeight(0, Mathf.PingPong((Time.time + breathingDelta), 1) * 100);
        breathingDelta += (1 - Energy) * Time.deltaTime * 2f;
    }

    protected override void OnAttemptToSwim()
    {
        // Each term is the absolute cosine of an offset phase taken from one clip's normalized
        // time, so t lies between 0 and 2. CurrentSpeed = MovemSpeed * t² reaches up to 4 *
        // MovemSpeed.
        float t = Mathf.Abs(Mathf.Cos((0.7853982f + Animation["SwimRight"].time / Animation["SwimRight"].length) * Mathf.PI * 2f));
        t += Mathf.Abs(Mathf.Cos((0.7853982f + Animation["SwimLeft"].time / Animation["SwimLeft"].length) * Mathf.PI * 2f));
        CurrentSpeed = MovemSpeed * (t * t);
        base.OnAttemptToSwim();
    }

    protected override void _doMovement()
    {
        // The sprint factor is 0.2 * Energy + 0.4: Energy 1 gives 0.6 against 0.4 when not
        // sprinting.
        float speed = DragBoost * GlobalFishSpeed * CurrentSpeed * (IsSprinting ? ((0.2f) * Energy + 0.4f) : 0.4f) * TotalSpeedModfier;

        if (IsSprinting)
            Energy -= 0.1f * FixedDeltaTime() * CurrentSpeed;

        // Slow scales the force down linearly, and Slow 1 leaves none.
        GetComponent<Rigidbody>().AddRelativeForce(GoVector * speed * FixedDeltaTime() * 10000f * (1 - Slow), ForceMode.Acceleration);
    }

    protected override void DodgeObtacle()
    {
        float dodgeChance = 10f;
        float maxAngle = 40f;

        // The defaults are 10 and 40. Searching raises them to 40 and 65, and Killing lowers them
        // to 2 and 20.
        switch (state)
        {
            case Assets.Code.LivingEntity.State.SearchingForFood:
                dodgeChance += 30f;
                maxAngle += 25f;
                break;
            case Assets.Code.LivingEntity.State.Killing:
                dodgeChance -= 8f;
                maxAngle -= 20f;
                break;
        }

        if (Chance(dodgeChance))
        {
            RaycastHit hit;
            float dist = 1.5f * Scale + 1;
            // The probe is tilted upward by 0.4 * Upward and reaches 1.5 * Scale + 1.
            if (Physics.Raycast(new Ray(Position, Forward + Upward * 0.4f), out hit, dist, 256))
            {
                Vector3 flat = hit.normal;
                // Turns toward the surface normal, first with up and then with down as the up
                // hint, each step capped at maxAngle degrees.
                TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(flat, Vector3.up), maxAngle);
                TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(flat, Vector3.down), maxAngle);
            }
            else
            {
                Vector3 angles = TargetRotation.eulerAngles;
                // No surface ahead: pitch eases halfway toward 10 degrees nose-down.
                TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.Euler(10f, angles.y, angles.z), 0.5f);
            }
        }
    }
    

    #region OVERRIDED_FUNCS

    public override bool CanEatThisTing(Assets.Code.ActiveThing thing)
    {
        // Also requires CanBeSwallowedWhole.
        return base.CanEatThisTing(thing) && CanBeSwallowedWhole(thing);
    }


    #endregion
  

    #region UNET
    private void UNetVersion()
    {
    }
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        bool wroteSyncVar = default(bool);
        bool baseWriter = base.OnSerialize(writer, forceAll);
        return (false || wroteSyncVar || baseWriter);
    }
    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);
    }
    #endregion
}
