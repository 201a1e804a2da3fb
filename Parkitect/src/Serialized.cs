using System;

/// <summary>
/// Marks a field or property that the Serializer writes and reads back. It is stored under the member's name,
/// or under <see cref="name"/> if one is given.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class Serialized : Attribute
{
    /// <summary>
    /// Left empty, the member's own name is the key, so renaming the member changes the saved key.
    /// </summary>
    public string name = string.Empty;
}
