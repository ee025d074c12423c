// Stands in for the BezierSpline script: a chain of cubic Bezier segments through control points in local space.
using UnityEngine;

public class BezierSpline : MonoBehaviour
{
    public Vector3[] points = new Vector3[0];

    public Vector3 GetPoint(float t)
    {
        if (points.Length == 0)
        {
            return transform.position;
        }
        int segments = (points.Length - 1) / 3;
        if (segments == 0)
        {
            return transform.TransformPoint(points[0]);
        }
        t = Mathf.Clamp01(t) * segments;
        int i = Mathf.Min((int)t, segments - 1);
        t -= i;
        i *= 3;
        float u = 1f - t;
        Vector3 p = u * u * u * points[i] + 3f * u * u * t * points[i + 1] + 3f * u * t * t * points[i + 2] + t * t * t * points[i + 3];
        return transform.TransformPoint(p);
    }
}
