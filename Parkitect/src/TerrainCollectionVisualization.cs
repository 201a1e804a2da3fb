/*
 * Makes the highlight and its own copy of the material on the first setCollection. After that it
 * redraws every land patch of the collection each time the collection's OnChanged fires.
 */
using UnityEngine;

/// <summary>
/// Shows the land patches of a TerrainCollection on the terrain in a color, following the collection's changes.
/// </summary>
public class TerrainCollectionVisualization : MonoBehaviour
{
    public Material material;

    private TerrainCollection collection;
    private TerrainAreaHighlight highlight;
    private Material materialInstance;
    /// <summary>
    /// Stored so it can be read back; it reaches the material only once materialInstance exists.
    /// </summary>
    private Color __color = Color.white;

    public Color color
    {
        get { return __color; }
        set
        {
            __color = value;
            if (materialInstance != null)
            {
                materialInstance.color = value;
            }
        }
    }

    public void setCollection(TerrainCollection collection, Color color)
    {
        if (this.collection != null)
        {
            // Without this, the old collection would still call render and draw its patches here.
            this.collection.OnChanged -= render;
        }

        this.collection = collection;
        if (highlight == null)
        {
            highlight = Instantiate(ScriptableSingleton<AssetManager>.Instance.terrainAreaHighlightGO);
            highlight.transform.SetParent(transform, false);
            // Each visualization gets its own material copy, so setting color leaves the shared
            // asset untouched; with no material assigned, a Standard shader material is made.
            materialInstance = material != null ? Instantiate(material) : new Material(Shader.Find("Standard"));
            highlight.setMaterial(materialInstance);
        }

        this.color = color;
        collection.OnChanged += render;
        render();
    }

    private void render()
    {
        // Each render starts from an empty highlight, so patches removed from the collection
        // disappear.
        highlight.clear();
        foreach (LandPatch landPatch in collection.getLandPatches())
        {
            highlight.addLandPatch(landPatch);
        }

        highlight.render();
    }

    private void OnDestroy()
    {
        if (collection != null)
        {
            collection.OnChanged -= render;
        }

        if (materialInstance != null)
        {
            // Only the copy made here is destroyed, never the assigned asset.
            Destroy(materialInstance);
        }
    }
}
