/*
 * Builds unit directions spreading out around the back axis, for a cone of rays, and draws them as
 * gizmos.
 */
using System.Collections.Generic;
using Assets.Code;
using UnityEngine;

public class CameraRayCastHelper : MonoBehaviour
{
    public float angleOffset = 5;
    public float angleOffset2 = 20;

    [Range(1, 500)]
    public int count = 20;
    public float distance = 3;

    /// <summary>
    /// Each of count rounds widens the angle by a and adds four vectors: back tilted by ±wholeAngle
    /// around X and around Y. Between rounds the whole cross turns a2 around forward, so the result
    /// spirals out; it holds 4 × count vectors. With a = 5 and a2 = 20, round two tilts 10° with
    /// the cross turned 20°.
    /// </summary>
    public static List<Vector3> GenerateConeVectors(float a, int count, float a2)
    {
        var vecs = new List<Vector3>();

        int c = 0;

        float wholeAngle = 0;

        Quaternion forwardOffset = Quaternion.identity;

        while (c < count)
        {
            c++;

            wholeAngle += a;

            var upperOne = forwardOffset * Quaternion.AngleAxis(wholeAngle, Vector3.right) * Vector3.back;
            vecs.Add(upperOne);

            var rightOne = forwardOffset  * Quaternion.AngleAxis(wholeAngle, Vector3.up) * Vector3.back;
            vecs.Add(rightOne);

            var lowerone = forwardOffset * Quaternion.AngleAxis(-wholeAngle, Vector3.right) * Vector3.back;
            vecs.Add(lowerone);

            var leftone = forwardOffset * Quaternion.AngleAxis(-wholeAngle, Vector3.up) * Vector3.back;
            vecs.Add(leftone);

            forwardOffset *= Quaternion.AngleAxis(a2, Vector3.forward);
        }

        return vecs;
    }

    void OnDrawGizmos()
    {
        var vec = GenerateConeVectors(angleOffset, count, angleOffset2);

        // A green ray for each vector except the last, plus a blue edge joining each endpoint to
        // the next.
        for (int i = 0; i < vec.Count - 1; i++)
        {
            Gizmos.color = Color.green;

            Gizmos.DrawLine(transform.position, transform.position + (transform.rotation * vec[i]) * distance);

            Gizmos.color = Color.blue;
            Gizmos.DrawLine(transform.position + (transform.rotation * vec[i + 1]) * distance, transform.position + (transform.rotation * vec[i]) * distance);
        }
    }
}
