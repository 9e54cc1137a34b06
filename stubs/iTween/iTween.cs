// Stands in for iTween's path helper: a Catmull-Rom curve through the given points.
using UnityEngine;

public class iTween
{
    /// <summary>Point at percent (0..1) along the smooth curve that passes through every point of path.</summary>
    public static Vector3 PointOnPath(Vector3[] path, float percent)
    {
        int n = path.Length;
        if (n == 1) return path[0];
        // Ends are extended by mirroring the neighbouring point so the curve starts and ends on the path.
        var p = new Vector3[n + 2];
        System.Array.Copy(path, 0, p, 1, n);
        p[0] = path[0] + (path[0] - path[1]);
        p[n + 1] = path[n - 1] + (path[n - 1] - path[n - 2]);
        int sections = n - 1;
        float t = Mathf.Clamp01(percent) * sections;
        int i = Mathf.Min(Mathf.FloorToInt(t), sections - 1);
        float u = t - i;
        Vector3 a = p[i], b = p[i + 1], c = p[i + 2], d = p[i + 3];
        return 0.5f * ((-a + 3f * b - 3f * c + d) * (u * u * u) + (2f * a - 5f * b + 4f * c - d) * (u * u) + (-a + c) * u + 2f * b);
    }
}
