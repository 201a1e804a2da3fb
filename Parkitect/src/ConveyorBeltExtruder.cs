using UnityEngine;

/// <summary>
/// A conveyor belt that carries boats up a lift: a flat guide with the belt on top, scrolled like a lift chain,
/// shifted sideways from the extruded positions by offsetLeft (along Cross(normal, tangent)).
/// </summary>
public class ConveyorBeltExtruder : ChainLiftExtruder
{
    public float offsetLeft;

    public ConveyorBeltExtruder(float width) : base(width, 0.02f, 0f)
    {
    }

    public override void extrude(Vector3 position, Vector3 tangent, Vector3 normal)
    {
        // A negative offsetLeft shifts the belt to the right. When tangent and normal are
        // parallel, the cross product is zero and no shift happens.
        Vector3 left = Vector3.Cross(normal, tangent).normalized;
        base.extrude(position + left * offsetLeft, tangent, normal);
    }
}
