/*
 * Eases the in-game camera's fog reduction toward this object's FogReduce while the camera is
 * inside its collider bounds, and back toward zero otherwise.
 */
using Assets.Code.Generic;
using Assets.Code.GameLogic;
using UnityEngine;
using System;

public class FogReducer : MonoBehaviour
{

    public float FogReduce = 0.5f;

    private void FixedUpdate()
    {
        if (Monosingleton<InGameCamera>.Exists)
        {
            // bounds is the axis-aligned box around the collider, not its exact shape.
            if (GetComponent<Collider>().bounds.Contains(Monosingleton<InGameCamera>.Instance.transform.position))
            {
                // Each step closes fixedDeltaTime times 2 of the gap, which is 4% per step at 0.02
                // s.
                Monosingleton<InGameCamera>.Instance.FogReduce = Mathf.Lerp(Monosingleton<InGameCamera>.Instance.FogReduce, FogReduce, Time.fixedDeltaTime * 2);
                Debug.Log("Reducing");
            }
            else
            {
                Monosingleton<InGameCamera>.Instance.FogReduce = Mathf.Lerp(Monosingleton<InGameCamera>.Instance.FogReduce, 0, Time.fixedDeltaTime * 2);
            }
        }
    }

    private void OnDisable()
    {
        if (Monosingleton<InGameCamera>.Exists)
        {
            // Disabling snaps the camera's value straight back to zero.
            Monosingleton<InGameCamera>.Instance.FogReduce = 0;
        }
    }
}
