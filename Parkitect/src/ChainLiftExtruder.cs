using UnityEngine;

/// <summary>
/// The chain of a lift hill: a box-shaped chain guide (coloured from the atlas, second sub-mesh) with the chain running
/// on top of it (first sub-mesh, its v coordinate running along the lift so that ChainLiftAnimator can scroll it:
/// eight chain links per unit of track).
/// </summary>
public class ChainLiftExtruder : BoxExtruder
{
    private const float linksPerUnit = 8f;

    private readonly PlaneExtruder chainExtruder;

    public ChainLiftExtruder(float width, float height, float length) : base(width, height)
    {
        // The chain is 80% as wide as the guide it runs on.
        chainExtruder = new PlaneExtruder(width * 0.8f);
        chainExtruder.setUVRange(0f, 1f, length, linksPerUnit);
    }

    public override void extrude(Vector3 position, Vector3 tangent, Vector3 normal)
    {
        base.extrude(position, tangent, normal);
        // Offset half the box height plus 0.002 from the centre line, so the chain lies just off
        // the box face instead of inside it.
        chainExtruder.extrude(position - normal.normalized * (height / 2f + 0.002f), tangent, normal);
    }

    public override void end()
    {
        base.end();
        chainExtruder.end();
    }

    public override Mesh getMesh(Mesh mesh, Matrix4x4 matrix)
    {
        // Both meshes are closed before they are combined.
        end();
        return MeshCombiner.start().add(chainExtruder).add(new ChainGuide(this)).end(mesh, matrix);
    }

    // the box part of a chain lift, seen as an extruder of its own for combining
    private class ChainGuide : Extruder
    {
        public ChainGuide(ChainLiftExtruder lift)
        {
            vertices = lift.vertices;
            indizes = lift.indizes;
            uv = lift.uv;
            uv2 = lift.uv2;
        }
    }
}
