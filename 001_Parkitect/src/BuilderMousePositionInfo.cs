using UnityEngine;

public struct BuilderMousePositionInfo
{
}
