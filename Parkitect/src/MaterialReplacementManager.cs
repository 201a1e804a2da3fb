/*
 * Keeps one entry per tag in push order and shows the last one on the renderer. apply records the
 * renderer's materials, enabled state and property block once, and isApplied marks that record.
 * apply then fills every material slot with the entry's material. restore puts the record back and
 * clears isApplied. OnEnable and OnDisable call these, so re-enabling shows the top entry again.
 * Popping the last entry restores the originals and destroys the component.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Temporarily replaces the materials of the renderer on this object (for stat visualizers, selection highlights, ...).
/// Replacements are stacked by tag; the last pushed one is shown. When the last one is popped, the original
/// materials come back and the manager removes itself. While the manager is disabled the originals are shown.
/// </summary>
public class MaterialReplacementManager : MonoBehaviour
{
    /// <summary>
    /// The material goes into every slot. The property block may be null, and rendererEnabled is
    /// the renderer's enabled state while this entry is shown.
    /// </summary>
    public class ReplacementEntry
    {
        public Material material;
        public MaterialPropertyBlock materialPropertyBlock;
        public string replacementTag;
        public bool rendererEnabled;
    }

    /// <summary>
    /// The last element is the active one. Because push removes any entry with the same tag, each
    /// tag appears at most once.
    /// </summary>
    private readonly List<ReplacementEntry> entries = new List<ReplacementEntry>();

    private Renderer targetRenderer;
    private Material[] originalMaterials;
    private MaterialPropertyBlock originalPropertyBlock;
    private bool originalRendererEnabled;
    /// <summary>
    /// This flag stops apply from recording replacement materials as originals, and stops restore
    /// from acting twice.
    /// </summary>
    private bool isApplied;

    private void OnEnable()
    {
        apply();
    }

    private void OnDisable()
    {
        restore();
    }

    public ReplacementEntry pushReplacementMaterial(Material material, MaterialPropertyBlock materialPropertyBlock,
        string replacementTag, bool rendererEnabled)
    {
        // Re-pushing a tag moves it to the top with its new values. For example, pushing A, B and
        // then A again leaves the order B, A, with A shown.
        entries.RemoveAll(entry => entry.replacementTag == replacementTag);

        ReplacementEntry replacementEntry = new ReplacementEntry();
        replacementEntry.material = material;
        replacementEntry.materialPropertyBlock = materialPropertyBlock;
        replacementEntry.replacementTag = replacementTag;
        replacementEntry.rendererEnabled = rendererEnabled;
        entries.Add(replacementEntry);

        apply();
        return replacementEntry;
    }

    public void popReplacementMaterial(string replacementTag)
    {
        // An unknown tag changes nothing.
        if (entries.RemoveAll(entry => entry.replacementTag == replacementTag) == 0)
        {
            return;
        }

        if (entries.Count == 0)
        {
            // restore runs first, so the OnDisable that Destroy triggers finds isApplied false and
            // does nothing.
            restore();
            Destroy(this);
        }
        else
        {
            apply();
        }
    }

    public ReplacementEntry getActiveReplacementEntry()
    {
        return entries.Count > 0 ? entries[entries.Count - 1] : null;
    }

    public ReplacementEntry getReplacementEntry(string replacementTag)
    {
        for (int i = 0; i < entries.Count; i++)
        {
            if (entries[i].replacementTag == replacementTag)
            {
                return entries[i];
            }
        }

        return null;
    }

    /// <summary>
    /// The owner of the renderer put new materials on it: take them as the originals and show the replacement again.
    /// </summary>
    public void reapplyWithChangedOriginalMaterials()
    {
        // Clearing the flag makes apply record the renderer's current materials as the new
        // originals.
        isApplied = false;
        apply();
    }

    private void apply()
    {
        ReplacementEntry entry = getActiveReplacementEntry();
        // When the component is disabled or has no entries, nothing is shown; OnEnable or the next
        // push applies later.
        if (entry == null || !isActiveAndEnabled)
        {
            return;
        }

        if (targetRenderer == null)
        {
            // The renderer is looked up once and cached. Without one, nothing is applied and
            // isApplied stays false.
            targetRenderer = GetComponent<Renderer>();
            if (targetRenderer == null)
            {
                return;
            }
        }

        if (!isApplied)
        {
            originalMaterials = targetRenderer.sharedMaterials;
            originalRendererEnabled = targetRenderer.enabled;
            originalPropertyBlock = null;
            if (targetRenderer.HasPropertyBlock())
            {
                originalPropertyBlock = new MaterialPropertyBlock();
                targetRenderer.GetPropertyBlock(originalPropertyBlock);
            }

            isApplied = true;
        }

        // Each original slot gets the replacement, with at least one slot. For example, 3
        // originals give [m, m, m] and 0 originals give [m].
        Material[] materials = new Material[Mathf.Max(1, originalMaterials.Length)];
        for (int i = 0; i < materials.Length; i++)
        {
            materials[i] = entry.material;
        }

        targetRenderer.sharedMaterials = materials;
        targetRenderer.enabled = entry.rendererEnabled;
        // An entry without a block leaves the renderer's current block in place.
        if (entry.materialPropertyBlock != null)
        {
            targetRenderer.SetPropertyBlock(entry.materialPropertyBlock);
        }
    }

    private void restore()
    {
        if (!isApplied)
        {
            return;
        }

        isApplied = false;
        // The flag is cleared even when the renderer is gone, so a later apply records fresh
        // originals.
        if (targetRenderer == null)
        {
            return;
        }

        targetRenderer.sharedMaterials = originalMaterials;
        targetRenderer.enabled = originalRendererEnabled;
        // A null block here means the renderer had no property block when the originals were
        // recorded.
        targetRenderer.SetPropertyBlock(originalPropertyBlock);
    }
}
