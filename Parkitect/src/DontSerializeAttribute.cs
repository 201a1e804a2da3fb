using System;

/// <summary>
/// Objects of a class with this attribute are never written to savegames or blueprints.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class DontSerializeAttribute : Attribute
{
}
