/*
 * Serializable pair linking a CaldavoEvent to an MObject, both set by the constructor.
 */
using Caldavo;
using System;

[Serializable]
public class MFabricEvent
{
    public CaldavoEvent FabricEvent;
    public MObject MObject;

    public MFabricEvent(CaldavoEvent e, MObject o)
    {
        this.FabricEvent = e;
        this.MObject = o;
    }
}
