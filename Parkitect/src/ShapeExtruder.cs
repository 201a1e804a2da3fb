using UnityEngine;

/// <summary>
/// Extrudes a cross-section given as a list of points (x sideways, y against the normal). The faces point outwards
/// for outlines that run down their +x side first (as the shapes of the mesh generators do); setInverted flips them,
/// e.g. for mirrored outlines.
/// </summary>
public class ShapeExtruder : Extruder
{
    public bool connectLastVertexToFirst
    {
        get { return connectShape; }
        set { connectShape = value; }
    }

    /// <param name="loopAround">Whether neighbouring faces share their vertices all around the shape (smooth shading) instead of meeting at hard edges.</param>
    public void setShape(Vector3[] shape, bool loopAround)
    {
        // Copied, so later changes to the caller's array don't change what is extruded.
        this.shape = (Vector3[])shape.Clone();
        smoothShape = loopAround;
    }

    public void setInverted(bool inverted)
    {
        this.inverted = inverted;
    }
}
