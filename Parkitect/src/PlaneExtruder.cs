using UnityEngine;

/// <summary>
/// Extrudes a flat strip of the given width, lying across the normal and facing against it (upwards on an upright
/// track). Its uv runs from uFrom to uTo across the strip and along the strip with the distance travelled.
/// </summary>
public class PlaneExtruder : Extruder
{
    /// <summary>
    /// Round the repetitions of the texture along the strip to whole ones over the length given to setUVRange.
    /// </summary>
    public bool cleanUVRepeat = true;

    private bool doubleSided;

    private float uFrom = 0f;

    private float uTo = 1f;

    private float uvLength;

    private float repeatsPerUnit = 1f;

    public PlaneExtruder(float width, bool doubleSided = false)
    {
        this.doubleSided = doubleSided;
        connectShape = false;
        smoothShape = true;
        shape = new Vector3[]
        {
            new Vector3(-width / 2f, 0f, 0f),
            new Vector3(width / 2f, 0f, 0f)
        };
    }

    /// <summary>
    /// u goes from uFrom to uTo across the strip; along it the texture repeats repeatsPerUnit times per unit of a
    /// strip that is length long (cleaned up to whole repetitions if cleanUVRepeat is set).
    /// </summary>
    public void setUVRange(float uFrom, float uTo, float length, float repeatsPerUnit)
    {
        this.uFrom = uFrom;
        this.uTo = uTo;
        uvLength = length;
        this.repeatsPerUnit = repeatsPerUnit;
    }

    public override void extrude(Vector3 position, Vector3 tangent, Vector3 normal)
    {
        // These counts are taken before base.extrude so the loops below touch only what this call
        // added.
        int ringStart = vertices.Count;
        int indexStart = indizes.Count;
        base.extrude(position, tangent, normal);
        if (!doubleSided)
        {
            return;
        }

        // the back side: a copy of the ring (so the normals don't cancel out) right after it, and the triangles
        // the other way round; every front ring is followed by its copy, so a copy lies ringSize after its original
        int ringSize = vertices.Count - ringStart;
        for (int i = 0; i < ringSize; i++)
        {
            vertices.Add(vertices[ringStart + i]);
            uv.Add(uv[ringStart + i]);
        }

        int frontIndexCount = indizes.Count - indexStart;
        for (int i = 0; i < frontIndexCount; i += 3)
        {
            // Swapping the second and third index reverses the winding, so the copied triangles
            // face the other way.
            indizes.Add(indizes[indexStart + i] + ringSize);
            indizes.Add(indizes[indexStart + i + 2] + ringSize);
            indizes.Add(indizes[indexStart + i + 1] + ringSize);
        }
    }

    protected override Vector2 getUV(int shapeIndex)
    {
        float vPerUnit = repeatsPerUnit;
        if (cleanUVRepeat && uvLength > 0f)
        {
            // This gives whole repetitions over uvLength. For example, length 2.5 at 1 per unit
            // gives Round(2.5) = 2, so vPerUnit = 0.8 and v ends at exactly 2. At least one
            // repetition is kept, and a length of 0 skips this step so it never divides by zero.
            vPerUnit = Mathf.Max(1f, Mathf.Round(uvLength * repeatsPerUnit)) / uvLength;
        }

        return new Vector2(shapeIndex == 0 ? uFrom : uTo, stripLength * vPerUnit);
    }
}
