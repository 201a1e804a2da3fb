using UnityEngine;

public class TreesPreset : ScriptableObject
{
}
