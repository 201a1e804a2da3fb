using UnityEngine;

/// <summary>
/// A kind of ground (grass, sand, ...): its texture, the cliff material of its steep sides and the decorators
/// (grass tufts, stones) that are spawned on and at the sides of land patches of this type.
/// </summary>
public class TerrainType : ScriptableObject
{
    public Texture2D groundTexture;
    public Material cliffMaterial;
    /// <summary>
    /// Empty by default, so a type without decorators has nothing to loop over.
    /// </summary>
    public GameObject[] sideDecoratorGOs = new GameObject[0];
    public GameObject[] groundDecoratorGOs = new GameObject[0];
    public GameObject[] groundDecoratorSprinkledGOs = new GameObject[0];
    public int sortOrder;

    /// <summary>
    /// The asset's name doubles as the translation key.
    /// </summary>
    public string getName()
    {
        return I18N.GetString(name);
    }
}
