/*
 * Abstract serializable motor: tick advances it by dt, and isStopped reports whether it has
 * halted.
 */
using UnityEngine;

public abstract class Motor : SerializedRawObject
{
    public abstract void tick(float dt);

    public abstract bool isStopped();
}
