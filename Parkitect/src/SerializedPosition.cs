using System;

/// <summary>
/// Saves the world position of a SerializedMonoBehaviour of this class under <see cref="name"/>.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class SerializedPosition : Attribute
{
    /// <summary>
    /// Default key. Member names can't start with '@', so it never clashes with a member.
    /// </summary>
    public string name = "@position";
}
