/*
 * Compares ScriptableObjectPrefab values with == and hashes each by its integer value, so equal
 * keys always hash alike; Instance is one shared comparer.
 */
using System.Collections.Generic;

/// <summary>
/// Compares ScriptableObjectPrefab keys without boxing them.
/// </summary>
public class ScriptableObjectPrefabComparer : IEqualityComparer<ScriptableObjectPrefab>
{
    public static readonly ScriptableObjectPrefabComparer Instance = new ScriptableObjectPrefabComparer();

    public bool Equals(ScriptableObjectPrefab x, ScriptableObjectPrefab y)
    {
        return x == y;
    }

    public int GetHashCode(ScriptableObjectPrefab obj)
    {
        return (int)obj;
    }
}
