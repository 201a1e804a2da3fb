using UnityEngine;

public struct VisibilityGridCell
{
}
