/*
 * Asset holding a list of MFabricEvent results, each pairing an event with an object.
 */
using System;
using System.Collections.Generic;
using Caldavo;
using UnityEngine;

[Serializable]
public class FabricConversionOutput : ScriptableObject
{
    public List<MFabricEvent> Results = new List<MFabricEvent>();
}
