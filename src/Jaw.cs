/*
 * Holds an open rotation and local position, using the starting local position when the open
 * position is left at zero. It draws each collision contact normal as a white debug ray.
 */
using System.Diagnostics;
using Assets.Code;
using UnityEngine;
using UnityEngine.Serialization;
using Debug = UnityEngine.Debug;

public class Jaw : MonoBehaviour
{
    public Vector3 OpenRotation = new Vector3(0,250f,0);
    public Vector3 OpenLocalposition = new Vector3(0, 0, 0);

    void Start()
    {
        if (OpenLocalposition == Vector3.zero)
        {
            OpenLocalposition = transform.localPosition;
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        foreach (var point in collision.contacts)
        {
            Debug.DrawRay(point.point, point.normal, Color.white);
        }
    }
}
