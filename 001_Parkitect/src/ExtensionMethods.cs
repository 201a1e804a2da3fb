using UnityEngine;

public static class ExtensionMethods
{
    /// <summary>
    /// The first transform of the given name below parent, searched depth first through the whole hierarchy
    /// (Transform.Find only looks at direct children or follows a path); null if there is none.
    /// </summary>
    public static Transform FindRecursive(this Transform parent, string name)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform child = parent.GetChild(i);
            if (child.name == name)
            {
                return child;
            }
            Transform found = child.FindRecursive(name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    /// <summary>
    /// The point rotated by rotation around pivot.
    /// </summary>
    public static Vector3 RotateAroundPivot(Vector3 point, Vector3 pivot, Quaternion rotation)
    {
        return rotation * (point - pivot) + pivot;
    }
}
