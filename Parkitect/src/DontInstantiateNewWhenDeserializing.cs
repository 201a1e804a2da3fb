using System;

/// <summary>
/// When loading, the saved values are read into the object (or list) the member already holds
/// instead of into a new one.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class DontInstantiateNewWhenDeserializing : Attribute
{
}
