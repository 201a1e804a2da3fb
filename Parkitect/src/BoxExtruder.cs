using UnityEngine;

/// <summary>
/// Extrudes a rectangle of the given width (along the sideways axis) and height (along the normal), centred on the
/// extruded positions, with hard edges.
/// </summary>
public class BoxExtruder : Extruder
{
    private float width;

    public float height { get; private set; }

    public BoxExtruder(float width, float height)
    {
        this.width = width;
        // The shape is built from both fields, so both are set first.
        this.height = height;
        updateShape();
    }

    /// <summary>
    /// Changes the width for the rings extruded from now on.
    /// </summary>
    public void setWidth(float width)
    {
        this.width = width;
        updateShape();
    }

    /// <summary>
    /// Changes the height for the rings extruded from now on.
    /// </summary>
    public void setHeight(float height)
    {
        this.height = height;
        updateShape();
    }

    private void updateShape()
    {
        // Cross-section corners around the extruded point, with x sideways and y along the normal.
        // Width 0.012 and height 0.05 give (±0.006, ±0.025).
        float x = width / 2f;
        float y = height / 2f;
        shape = new Vector3[]
        {
            new Vector3(x, y, 0f),
            new Vector3(x, -y, 0f),
            new Vector3(-x, -y, 0f),
            new Vector3(-x, y, 0f)
        };
    }
}
