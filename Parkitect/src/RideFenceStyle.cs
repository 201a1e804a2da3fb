/*
 * A serializable record that pairs a fence style's identifier and display name with the GameObject
 * used for that fence.
 */
using System;
using UnityEngine;

[Serializable]
public class RideFenceStyle
{
    public string identifier;
    public string name;
    public GameObject fenceGO;
}
