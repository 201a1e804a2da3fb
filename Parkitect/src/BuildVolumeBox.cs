/*
 * Serializable box given by two corner points, lower-left and upper-right.
 */
using UnityEngine;

[System.Serializable]
public class BuildVolumeBox
{
    public Vector3 lowerLeft;

    public Vector3 upperRight;
}
