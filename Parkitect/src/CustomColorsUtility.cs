/*
 * Writes up to four colors into the _CustomColor1 to _CustomColor4 shader properties of renderers
 * beneath a transform, using one shared static MaterialPropertyBlock. recursiveApply builds the
 * property IDs once, then passes each renderer to apply, except renderers owned by a nested
 * CustomColorsAbstract. apply either recolors a particle system's start color or, when a material
 * qualifies, fills the renderer's property block.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class CustomColorsUtility
{
    private static int[] colorNameIDs;
    private static MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
    private static Dictionary<Material, bool> recolorableMaterialsCache = new Dictionary<Material, bool>();

    public static void recursiveApply(Color[] colors, Transform toTransform, bool forceApplyToAllMaterials, bool applyToParticleSystems=false)
    {
        if (colors == null || colors.Length <= 0 || toTransform == null)
        {
            return;
        }

        // The IDs are set lazily here and apply reads them, so apply must only be reached through
        // this method.
        if (colorNameIDs == null)
        {
            colorNameIDs = new int[4];
            for (var i = 0; i < colorNameIDs.Length; i++)
            {
                colorNameIDs[i] = Shader.PropertyToID($"_CustomColor{i+1}");
            }
        }

        var renderers = toTransform.GetComponentsInChildren<Renderer>();
        foreach (var r in renderers)
        {
            var cc = r.GetComponentInParent<CustomColorsAbstract>();
            // Renderers under a different CustomColorsAbstract inside toTransform get their colors
            // from that component, so they are skipped.
            if (cc != null && cc.transform != toTransform && cc.transform.IsChildOf(toTransform))
            {
                continue;
            }

            apply(colors, r, forceApplyToAllMaterials, applyToParticleSystems);
        }
    }

    private static void apply(Color[] colors, Renderer renderer, bool forceApplyToAllMaterials, bool applyToParticleSystems=false)
    {
        if (applyToParticleSystems && renderer is ParticleSystemRenderer)
        {
            var pRenderer = renderer.GetComponent<ParticleSystem>();
            var main = pRenderer.main;
            // Only colors[0] is used, and the particle system's existing alpha is kept.
            float previousAlpha = main.startColor.color.a;
            var selectedColor = colors[0];
            selectedColor.a = previousAlpha;
            main.startColor = selectedColor;
        }
        else
        {
            var mats = renderer.sharedMaterials;
            bool applyToRenderer = false;

            for (var j = 0; j < mats.Length; j++)
            {
                if (mats[j] == null)
                {
                    continue;
                }

                // One qualifying material is enough to color the whole renderer;
                // forceApplyToAllMaterials qualifies every non-null material.
                if (!forceApplyToAllMaterials && !isRecolorableShader(mats[j]))
                {
                    continue;
                }

                applyToRenderer = true;
                break;
            }

            if (applyToRenderer)
            {
                // Reading the block first keeps other properties already set on this renderer
                // before the colors are written back.
                renderer.GetPropertyBlock(materialPropertyBlock);
                for (int j = 0; j < colors.Length; j++)
                {
                    materialPropertyBlock.SetColor(colorNameIDs[j], colors[j]);
                }
                renderer.SetPropertyBlock(materialPropertyBlock);
            }
        }
    }

    private static bool isRecolorableShader(Material material)
    {
        //make the cache have the value for this material
        if (!recolorableMaterialsCache.ContainsKey(material))
        {
            recolorableMaterialsCache.Add(material,material.shader.name.Contains("CustomColor"));
        }

        return recolorableMaterialsCache[material];
    }
}
