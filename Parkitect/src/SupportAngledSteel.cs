/*
 * Builds an angled steel support. Starting from an offset origin, it casts a ray along the
 * configured direction onto terrain. It then extrudes a shape from that start to the hit point,
 * adds a base piece at the foot and repeats middle decorators along the leg. The extruded mesh
 * also becomes a Support-layer bounding volume, which the base class uses to decide visibility.
 */
using UnityEngine;

public class SupportAngledSteel : SupportSteel
{
    protected override bool build()
    {
        Vector3 g_point = this.origin;
        if (this.supportOffsetOrientation == SupportSteel.SupportPartOrientation.NORMAL)
        {
            g_point += this.normal * this.supportOffset;
        }
        else
        {
            g_point += Vector3.down * this.supportOffset;
        }
        
        Ray ray = new Ray(g_point, this.direction);
        RaycastHit hit;
        // Only the terrain layer is tested; a miss fails the whole build.
        if (Physics.Raycast(ray, out hit, float.PositiveInfinity, 1 << LayerMasks.ID_TERRAIN))
        {
            this.bottom = hit.point;
        }
        else
        {
            return false;
        }

        // Rejects starts less than 0.25 above the hit point. For example, a start at y 10 and a
        // hit at y 9.8 leave a 0.2 drop and fail.
        if (g_point.y - bottom.y < 0.25f)
        {
            return false;
        }

        transform.position = g_point;
        this.foundValidLocation = true;

        GameObject instantiatedBaseAngle = GameObject.Instantiate(this.supportBaseGO) as GameObject;
        instantiatedBaseAngle.transform.parent = this.instance.transform;
        instantiatedBaseAngle.transform.position = this.bottom;
        Vector3 dir = this.bottom - g_point;
        // Flattened so that the base piece turns only around the vertical axis.
        dir.y = 0.0f;
        instantiatedBaseAngle.transform.forward = dir;
        this.instance.gameObject.AddComponent<MeshRenderer>().sharedMaterial = this.material;
        
        Extruder extruder = this.getShapeExtruder();
        extruder.extrude(g_point, Vector3.down, Vector3.forward);
        extruder.extrude(this.bottom, Vector3.down, Vector3.forward);
        // Vertices are moved into instance space once, so the bounding mesh and getMesh with the
        // identity matrix share the same local coordinates.
        extruder.transform(this.instance.transform.worldToLocalMatrix);
        BoundingMesh bm = this.instance.AddComponent<BoundingMesh>();
        bm.layers = BoundingVolume.Layers.Support;
        bm.setMesh(extruder.vertices.ToArray(), extruder.indizes.ToArray());
        this.boundingVolumes.Add(bm);
        
        Mesh mesh = extruder.getMesh(Matrix4x4.identity);
        MeshFilter mf = this.instance.gameObject.AddComponent<MeshFilter>();
        mf.mesh = mesh;
        this.generatedMeshes.Add(mesh);

        float meshLength = (g_point - bottom).magnitude;
        float middlePositionOffset = 0.6f;

        // Decorators start 0.6 from the foot and step back toward the start. For a length of 2 and
        // a spacing of 0.5 they land at 0.6, 1.1 and 1.6; the next offset, 2.1, is not more than
        // 0.2 short of 2, so the loop stops.
        while ((meshLength - middlePositionOffset) > 0.2f)
        {
            GameObject newSupportMiddle = GameObject.Instantiate(supportMiddleGO) as GameObject;
            newSupportMiddle.transform.parent = this.instance.transform;
            newSupportMiddle.transform.position = bottom - this.direction * middlePositionOffset;
            newSupportMiddle.transform.up = -this.direction;

            // Non-positive spacing places a single decorator instead of looping forever.
            if (this.middleDecoratorSpacings <= 0.0f) break;
            middlePositionOffset += this.middleDecoratorSpacings;
        }

        return true;

    }
}
