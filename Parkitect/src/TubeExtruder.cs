using UnityEngine;

/// <summary>
/// Extrudes a circle of the given radius, approximated by vertCount points.
/// </summary>
public class TubeExtruder : Extruder
{
    /// <summary>
    /// Smooth shading around the tube; off gives every face its own flat normal. Set before extruding.
    /// </summary>
    public bool faceSmoothing
    {
        get { return smoothShape; }
        set { smoothShape = value; }
    }

    public TubeExtruder(float radius, int vertCount)
    {
        // Fewer than three points enclose no area, so the count is raised to 3.
        vertCount = Mathf.Max(3, vertCount);
        shape = new Vector3[vertCount];
        for (int i = 0; i < vertCount; i++)
        {
            float angle = 2f * Mathf.PI * i / vertCount;
            // The negated sine makes the points run from (r,0) to (0,-r); with vertCount 4 they
            // are (r,0), (0,-r), (-r,0), (0,r).
            shape[i] = new Vector3(Mathf.Cos(angle) * radius, -Mathf.Sin(angle) * radius, 0f);
        }

        smoothShape = true;
    }
}
