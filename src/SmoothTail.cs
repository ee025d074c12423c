/*
 * Keeps a rolling history of this tail's world positions. Start registers it with the parent
 * LivingEntity, and OnEnable fills every slot with the current position. While the owner is alive,
 * each LateUpdate shifts the history back and stores the newest position at index 0.
 */
using Assets.Code;
using UnityEngine;

public class SmoothTail : Tail
{
    Quaternion Default;
    private Vector3[] Positions;

    float Lerp;

    private void Start()
    {
        Thing = GetComponentInParent<LivingEntity>();
        if (Thing != null)
        {
            Thing.AddTail(this);
            Default = transform.rotation;
        }
    }

    private void OnEnable()
    {
        if (Positions == null)
        {
            Positions = new Vector3[memory];
        }
        for (int i = 0; i < memory; i++)
        {
            Positions[i] = transform.position;
        }
    }

    void LateUpdate()
    {
        if (Thing != null && !Thing.Dead)
        {
            Vector3 position = transform.position;
            Push();
            Positions[0] = position;
        }
    }

    private void Push()
    {
        // Copying from the end lets each slot read its neighbour before that neighbour is
        // overwritten.
        for (int i = memory - 1; i >= 1; i--)
        {
            Positions[i] = Positions[i - 1];
        }
    }
}
