/*
 * Holds one instance's RTPC parameters: -1 marks input parameter, velocity and distance as unset,
 * and the filter, volume, pitch, pan and delay fields start at neutral values.
 */
using UnityEngine;
using Caldavo;

public class MInstanceParameters : MValue
{
    public float InputParameter = -1f, Velocity = -1f;
    public double Distance = -1d;
    public float LpfCutoff = 22000f, HpfCutoff = 10f, Volume = 1f, Pitch = 1f, Pan = 0, Delay = 0;
    public MInstanceParameters(float inputParameter = -1, double distance = -1)
    {
        InputParameter = inputParameter;
        Velocity = -1;
        Distance = distance;
        LpfCutoff = 22000;
        HpfCutoff = 10;
        Volume = 1f;
        Pitch = 1f;
        Pan = 0;
        Delay = 0;
        // A new object starts dirty so its first values count as a change.
        IsDirty = true;
    }

    /// <summary>
    /// Null restores the constructor defaults and returns true. Otherwise each differing field is
    /// copied and sets IsDirty, and a dirty input also makes this object dirty; IsDirty is never
    /// cleared here, so an object that was already dirty returns true even when nothing changed.
    /// </summary>
    public bool Set(MInstanceParameters input)
    {
        if (input == null)
        {
            InputParameter = -1;
            Velocity = -1;
            Distance = -1;
            LpfCutoff = 22000;
            HpfCutoff = 10;
            Volume = 1f;
            Pitch = 1f;
            Pan = 0;
            Delay = 0;
            return IsDirty = true;
        }
        if (!IsDirty && input.IsDirty)
            IsDirty = true;
        if (InputParameter != input.InputParameter)
        {
            InputParameter = input.InputParameter;
            IsDirty = true;
        }
        if (Velocity != input.Velocity)
        {
            Velocity = input.Velocity;
            IsDirty = true;
        }
        if (Distance != input.Distance)
        {
            Distance = input.Distance;
            IsDirty = true;
        }
        if (LpfCutoff != input.LpfCutoff)
        {
            LpfCutoff = input.LpfCutoff;
            IsDirty = true;
        }
        if (HpfCutoff != input.HpfCutoff)
        {
            HpfCutoff = input.HpfCutoff;
            IsDirty = true;
        }
        if (Volume != input.Volume)
        {
            Volume = input.Volume;
            IsDirty = true;
        }
        if (Pitch != input.Pitch)
        {
            Pitch = input.Pitch;
            IsDirty = true;
        }
        if (Pan != input.Pan)
        {
            Pan = input.Pan;
            IsDirty = true;
        }
        if (Delay != input.Delay)
        {
            Delay = input.Delay;
            IsDirty = true;
        }
        return IsDirty;
    }
}
