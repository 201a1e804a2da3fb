/*
 * Gives outside code a reference to an MInstance; the constructor links the instance back to this
 * handle, and TimeStamp and Age return -1 once no instance is held.
 */
using Caldavo;

/// <summary>
/// An external reference to an MInstance
/// </summary>
public class MHandle
{
    internal MInstance _instance = null;

    public MHandle(MInstance inst)
    {
        this.SetInstance(inst);
        if (inst != null)
            inst.Handle = this;
    }

    public bool HasInstance { get { return _instance != null; } }
    public float TimeStamp { get { return _instance == null ? -1f : _instance.TimeStamp; } }
    public float Age { get { return !HasInstance ? -1f : _instance.Age; } }
}
