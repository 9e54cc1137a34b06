// Stands in for the spline package's Spline: a Catmull-Rom curve through its child transforms, in order.
using UnityEngine;

public class Spline : MonoBehaviour
{
    /// <summary>World position at t, 0 at the first child and 1 at the last.</summary>
    public Vector3 GetPositionOnSpline(float t)
    {
        int n = transform.childCount;
        if (n < 2) return n == 0 ? transform.position : transform.GetChild(0).position;
        Segment(t, n, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3, out float u);
        return 0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (u * u) + (3f * p1 - p0 - 3f * p2 + p3) * (u * u * u));
    }

    /// <summary>Unit direction of travel at t; zero with fewer than two children.</summary>
    public Vector3 GetTangentToSpline(float t)
    {
        int n = transform.childCount;
        if (n < 2) return Vector3.zero;
        Segment(t, n, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3, out float u);
        return (0.5f * ((p2 - p0) + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (2f * u) + (3f * p1 - p0 - 3f * p2 + p3) * (3f * u * u))).normalized;
    }

    void Segment(float t, int n, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3, out float u)
    {
        float s = Mathf.Clamp01(t) * (n - 1);
        int i = Mathf.Min((int)s, n - 2);
        u = s - i;
        p0 = Node(i - 1, n);
        p1 = Node(i, n);
        p2 = Node(i + 1, n);
        p3 = Node(i + 2, n);
    }

    Vector3 Node(int i, int n) => transform.GetChild(Mathf.Clamp(i, 0, n - 1)).position;
}
