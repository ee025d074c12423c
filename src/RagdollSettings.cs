/*
 * Inspector data: an axis, angular values and angle limits, with no behaviour of its own.
 */
using UnityEngine;

public class RagdollSettings : MonoBehaviour 
{
    public Vector3 axis = Vector3.forward;
    public Vector3 anglulars = Vector3.zero;
    public float minangle = -45;
    public float angle = 45;
}
