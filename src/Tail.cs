/*
 * Makes an object lag behind its owner's turning. Each LateUpdate it shifts a history of world
 * rotations back by one and stores the current rotation at the front. It then blends toward the
 * oldest entry, limited to MaxDegree, by subStrenght. The owning LivingEntity is found and
 * registered at Start. OnEnable fills the history with the current rotation, so the tail starts
 * straight. Nothing runs while the owner is missing, dead or stunned.
 */
using Assets.Code;
using UnityEngine;

public class Tail : MonoBehaviour
{
    [HideInInspector]
    public LivingEntity Thing;
    private Quaternion Default;
    protected Quaternion[] qo;
    private float Lerp;
    protected float subStrenght;

    public Vector3 lookVector = new Vector3(0, 1, 0);
    public Vector3 directionVector = new Vector3(0, 0, 1);
    public float MaxDegree = 45f;
    public float strenght = 0.75f;
    public int memory = 10;

    void Start()
    {
        Thing = GetComponentInParent<LivingEntity>();
        if (Thing != null)
        {
            Thing.AddTail(this);
            Default = transform.rotation;
        }
    }

    void OnEnable()
    {
        if (qo == null)
        {
            qo = new Quaternion[memory];
        }
        for (int i = 0; i < memory; i++)
        {
            qo[i] = transform.rotation;
        }
    }

    protected virtual void LateUpdate()
    {
        if (Thing != null && !Thing.Dead && !Thing.Stunned)
        {
            // subStrenght eases at 3 per second toward strenght, or toward 10% of it while
            // sprinting, so the lag fades smoothly instead of snapping.
            SubStrenghtCalculation();
            Quaternion current = transform.rotation;
            Push();
            qo[0] = current;
            FinalRoatation(current);
        }
    }

    protected virtual void SubStrenghtCalculation()
    {
        if (Thing.IsSprinting)
        {
            subStrenght = Mathf.MoveTowards(subStrenght, strenght * 0.1f, Time.deltaTime * 3);
        }
        else
        {
            subStrenght = Mathf.MoveTowards(subStrenght, strenght, Time.deltaTime * 3);
        }
    }

    protected virtual void FinalRoatation(Quaternion rot)
    {
        // With memory 10 the target is the rotation from nine frames ago. RotateTowards keeps it
        // within MaxDegree of the current rotation, and subStrenght sets how far toward it to go.
        transform.rotation = Quaternion.Lerp(rot, Quaternion.RotateTowards(rot, qo[memory - 1], MaxDegree), subStrenght);
    }

    private void Push()
    {
        for (int i = memory - 1; i >= 1; i--)
        {
            qo[i] = qo[i - 1];
        }
    }
}
