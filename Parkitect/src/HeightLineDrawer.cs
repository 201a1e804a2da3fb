using UnityEngine;

/// <summary>
/// Draws the vertical line of the builder's height marker between two points.
/// </summary>
[RequireComponent(typeof(LineRenderer))]
public class HeightLineDrawer : MonoBehaviour
{
    private LineRenderer line;

    private void Awake()
    {
        line = GetComponent<LineRenderer>();
        // World space makes the two points absolute, wherever this object sits. The two positions
        // draw a single segment.
        line.useWorldSpace = true;
        line.positionCount = 2;
    }

    public void setPoints(Vector3 from, Vector3 to)
    {
        line.SetPosition(0, from);
        line.SetPosition(1, to);
    }
}
