/*
 * Asset holding the support-location prefab and the support prefabs, each with a minimum ground
 * clearance.
 */
using UnityEngine;

public class SupportConfiguration : ScriptableObject
{
    public SupportLocation supportLocationGO;
    public SupportSettings[] supportSettings;
}

[System.Serializable]
public class SupportSettings
{
    public Support supportGO;
    public float minimumHeightAboveGround;
}
