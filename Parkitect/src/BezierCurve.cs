using UnityEngine;

/// <summary>
/// A Bezier curve through its control points (as many as set: two give a line, four a cubic curve), in the space the
/// points are given in.
/// </summary>
public class BezierCurve : MonoBehaviour
{
    public Vector3[] points = new Vector3[0];

    /// <summary>
    /// The point of the curve at t from 0 (the first control point) to 1 (the last), by de Casteljau's algorithm.
    /// </summary>
    public Vector3 getPoint(float t)
    {
        // No points give the origin; a single point is returned as it is, since the loop then does
        // not run.
        if (points == null || points.Length == 0)
        {
            return Vector3.zero;
        }
        // Values outside 0..1 are clamped to the end points.
        t = Mathf.Clamp01(t);
        // Works on a copy, so the control points stay unchanged.
        Vector3[] work = (Vector3[])points.Clone();
        for (int level = work.Length - 1; level > 0; level--)
        {
            for (int i = 0; i < level; i++)
            {
                // Each level blends neighbouring points, one fewer per level: 4 points take 3 + 2
                // + 1 = 6 blends.
                work[i] = Vector3.LerpUnclamped(work[i], work[i + 1], t);
            }
        }
        return work[0];
    }
}
