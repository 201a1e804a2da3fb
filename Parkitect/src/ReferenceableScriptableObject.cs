using UnityEngine;

/// <summary>
/// A ScriptableObject asset (a resource, a car type, ...) that AssetManager registers under its reference name,
/// so that saved objects can name it and find it again.
/// </summary>
public class ReferenceableScriptableObject : ScriptableObject
{
    /// <summary>
    /// Defaults to the asset name; subclasses can override it to register the asset under another
    /// key.
    /// </summary>
    public virtual string getReferenceName()
    {
        return name;
    }
}
