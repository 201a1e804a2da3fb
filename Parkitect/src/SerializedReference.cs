using System;

/// <summary>
/// Marks a field or property (or a list) holding objects that are saved on their own: only their ids are stored,
/// and the references are resolved once every object has been loaded.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class SerializedReference : Serialized
{
}
