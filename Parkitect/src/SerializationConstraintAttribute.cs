using System;

/// <summary>
/// A condition on a serialized field or property: the value is only written if every constraint agrees.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
public abstract class SerializationConstraintAttribute : Attribute
{
    /// <summary>
    /// Return false to leave the member out. Constraints run before null values are dropped, so
    /// value may be null.
    /// </summary>
    public abstract bool shouldSerialize(SerializationContext context, object value);
}
