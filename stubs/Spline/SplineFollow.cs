// Stands in for the spline package's follower: moves its transform along movementSpline as its parameter runs from 0 to 1.
using UnityEngine;

public class SplineFollow : MonoBehaviour
{
    public Spline movementSpline;
    /// <summary>Seconds for the whole spline; 0 leaves the parameter to whatever animates it.</summary>
    public float duration = 1f;
    /// <summary>Position along the spline, 0 to 1.</summary>
    public float parameter;

    void Update()
    {
        if (movementSpline == null) return;
        if (duration > 0f) parameter = Mathf.Clamp01(parameter + Time.deltaTime / duration);
        transform.position = movementSpline.GetPositionOnSpline(parameter);
    }
}
