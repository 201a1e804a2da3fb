using UnityEngine;

[System.Flags]
public enum ObjectFlags
{
}
