using UnityEngine;
using UnityEngine.UI;

public static class ExtensionMethods
{
    /// <summary>
    /// The first transform of the given name below parent, searched depth first through the whole hierarchy
    /// (Transform.Find only looks at direct children or follows a path); null if there is none.
    /// </summary>
    public static Transform FindRecursive(this Transform parent, string name)
    {
        // Depth first: a child's whole subtree is searched before its later siblings. The parent
        // itself is never matched.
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
        // Example: rotating (2,0,0) by 90 degrees about the y axis around pivot (1,0,0) gives
        // (1,0,-1).
        return rotation * (point - pivot) + pivot;
    }

    /// <summary>
    /// The toggle of the group that is on; null if none is.
    /// </summary>
    public static Toggle GetActive(this ToggleGroup toggleGroup)
    {
        // Returns the first active toggle; a group that allows switching off may have none.
        foreach (Toggle toggle in toggleGroup.ActiveToggles())
        {
            return toggle;
        }
        return null;
    }

    /// <summary>
    /// The corner of the tile the position lies on, at the tile height nearest to it.
    /// </summary>
    public static Vector3 RoundToTile(this Vector3 position)
    {
        // Flooring rounds negative coordinates down, so x = -0.5 gives -1, not 0.
        return new Vector3(Mathf.FloorToInt(position.x), MathUtility.roundToTileY(position.y), Mathf.FloorToInt(position.z));
    }

    /// <summary>
    /// The corner of the tile the position lies on, at the position's own height.
    /// </summary>
    public static Vector3 RoundToTileAtGivenHeight(this Vector3 position)
    {
        return new Vector3(Mathf.FloorToInt(position.x), position.y, Mathf.FloorToInt(position.z));
    }

    /// <summary>
    /// The position rounded to a thousandth of a unit, so that the endpoints of track segments that meet are equal
    /// although they were computed along different ways.
    /// </summary>
    public static Vector3 RoundToValidTracksegmentEndpointPosition(this Vector3 position)
    {
        // Example: 1.23456 becomes 1.235.
        return new Vector3(Mathf.Round(position.x * 1000f) / 1000f, Mathf.Round(position.y * 1000f) / 1000f, Mathf.Round(position.z * 1000f) / 1000f);
    }

    /// <summary>
    /// The angle in degrees from "from" to "to", seen along the axis normal: positive when turning clockwise.
    /// </summary>
    public static float AngleSigned(this Vector3 from, Vector3 to, Vector3 normal)
    {
        // Result lies from -180 to 180. Example: from (1,0,0) to (0,0,1) about up gives -90.
        return Mathf.Atan2(Vector3.Dot(normal, Vector3.Cross(from, to)), Vector3.Dot(from, to)) * Mathf.Rad2Deg;
    }

    /// <summary>
    /// Whether the position lies in front of the main camera and within its view.
    /// </summary>
    public static bool IsSeenByCamera(this Vector3 position)
    {
        Camera camera = Camera.main;
        if (camera == null)
        {
            return false;
        }

        Vector3 viewportPoint = camera.WorldToViewportPoint(position);
        // z > 0 rules out points behind the camera, whose x and y can still fall in the 0 to 1
        // range.
        return viewportPoint.z > 0f && viewportPoint.x >= 0f && viewportPoint.x <= 1f && viewportPoint.y >= 0f && viewportPoint.y <= 1f;
    }

    /// <summary>
    /// The value rounded to the nearest multiple of step.
    /// </summary>
    public static float roundToNearest(this float value, float step)
    {
        return MathUtility.roundToNearest(value, step);
    }

    /// <summary>
    /// Puts the list's items into a random order (Fisher-Yates).
    /// </summary>
    public static void Shuffle<T>(this System.Collections.Generic.IList<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            // Random.Range with ints excludes the maximum, so i + 1 lets an item stay in place.
            int j = Random.Range(0, i + 1);
            T item = list[i];
            list[i] = list[j];
            list[j] = item;
        }
    }

    /// <summary>
    /// A random number from min (inclusive) to max (exclusive).
    /// </summary>
    public static float NextFloat(this System.Random random, float min, float max)
    {
        // NextDouble is below 1, so max itself is never returned.
        return min + (float)random.NextDouble() * (max - min);
    }

    /// <summary>
    /// Puts the object and everything below it on the layer.
    /// </summary>
    public static void SetLayerRecursively(this GameObject gameObject, int layer)
    {
        gameObject.layer = layer;
        Transform transform = gameObject.transform;
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetLayerRecursively(layer);
        }
    }

    /// <summary>
    /// The nearest of the parents above the object that has the tag; null if none has.
    /// </summary>
    public static GameObject FindParentWithTag(this GameObject gameObject, string tag)
    {
        for (Transform parent = gameObject.transform.parent; parent != null; parent = parent.parent)
        {
            if (parent.gameObject.CompareTag(tag))
            {
                return parent.gameObject;
            }
        }
        return null;
    }

    /// <summary>
    /// The world space box around the bounds given in the transform's local space.
    /// </summary>
    public static Bounds TransformBounds(this Transform transform, Bounds localBounds)
    {
        Vector3 axisX = transform.TransformVector(new Vector3(localBounds.extents.x, 0f, 0f));
        Vector3 axisY = transform.TransformVector(new Vector3(0f, localBounds.extents.y, 0f));
        Vector3 axisZ = transform.TransformVector(new Vector3(0f, 0f, localBounds.extents.z));
        // Summing the absolute axis parts bounds a rotated box. Example: a unit cube turned 45
        // degrees about y gives an x extent of about 0.707 instead of 0.5.
        Vector3 extents = new Vector3(
            Mathf.Abs(axisX.x) + Mathf.Abs(axisY.x) + Mathf.Abs(axisZ.x),
            Mathf.Abs(axisX.y) + Mathf.Abs(axisY.y) + Mathf.Abs(axisZ.y),
            Mathf.Abs(axisX.z) + Mathf.Abs(axisY.z) + Mathf.Abs(axisZ.z));
        return new Bounds(transform.TransformPoint(localBounds.center), extents * 2f);
    }

    /// <summary>
    /// Every renderer below the transform draws all its parts with the material.
    /// </summary>
    public static void turnIntoMaterial(this Transform transform, Material material)
    {
        foreach (Renderer renderer in transform.GetComponentsInChildren<Renderer>(true))
        {
            // sharedMaterials returns a copy, so the array must be assigned back for the change to
            // apply.
            Material[] materials = renderer.sharedMaterials;
            for (int i = 0; i < materials.Length; i++)
            {
                materials[i] = material;
            }
            renderer.sharedMaterials = materials;
        }
    }

    /// <summary>
    /// Moves the rect of a screen space overlay canvas so that it lies within the screen, as far as it fits.
    /// </summary>
    public static void ClampToScreenBounds(this RectTransform rectTransform)
    {
        Vector3[] corners = new Vector3[4];
        // Corners run bottom left, top left, top right, bottom right; 0 and 2 are the bottom left
        // and top right.
        rectTransform.GetWorldCorners(corners);

        Vector3 offset = Vector3.zero;
        if (corners[2].x > Screen.width)
        {
            offset.x = Screen.width - corners[2].x;
        }
        // Left and bottom are checked after right and top. A rect larger than the screen thus ends
        // up aligned at the left and bottom edges.
        if (corners[0].x + offset.x < 0f)
        {
            offset.x = -corners[0].x;
        }
        if (corners[2].y > Screen.height)
        {
            offset.y = Screen.height - corners[2].y;
        }
        if (corners[0].y + offset.y < 0f)
        {
            offset.y = -corners[0].y;
        }

        rectTransform.position += offset;
    }

    /// <summary>
    /// Whether the layer of the animator plays the state (given by the hash of its full path, "Layer.State").
    /// </summary>
    public static bool IsInState(this Animator animator, int layerIndex, int stateFullPathHash)
    {
        return animator.GetCurrentAnimatorStateInfo(layerIndex).fullPathHash == stateFullPathHash;
    }

    /// <summary>
    /// Whether the layer of the animator plays the state or is blending over into it.
    /// </summary>
    public static bool IsInOrTransitioningToState(this Animator animator, int layerIndex, int stateFullPathHash)
    {
        // The next state is consulted only during a transition, where it is meaningful.
        return animator.IsInState(layerIndex, stateFullPathHash) ||
               (animator.IsInTransition(layerIndex) && animator.GetNextAnimatorStateInfo(layerIndex).fullPathHash == stateFullPathHash);
    }

    /// <summary>
    /// Whether the layer of the animator plays a state with the tag (given by its hash) or is blending over into one.
    /// </summary>
    public static bool IsInOrTransitioningToTaggedState(this Animator animator, int layerIndex, int tagHash)
    {
        return animator.GetCurrentAnimatorStateInfo(layerIndex).tagHash == tagHash ||
               (animator.IsInTransition(layerIndex) && animator.GetNextAnimatorStateInfo(layerIndex).tagHash == tagHash);
    }
}
