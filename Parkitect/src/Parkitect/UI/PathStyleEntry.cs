/*
 * One entry in a path style picker: shows a style's texture and name, and can preview it with
 * custom colors on its own material copy. A static map shared by all entries remembers the last
 * colors applied to each style, and getCustomColors prefers those over the style's defaults.
 * setPathStyle must run before the color methods, and Awake before setPathStyle.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class PathStyleEntry : MonoBehaviour
    {
        public PathStyle pathStyle { get; private set; }

        /// <summary>
        /// Shared by every entry and keyed by style, so the colors last chosen for a style carry
        /// over to other and later entries. The arrays are stored by reference.
        /// </summary>
        public static Dictionary<PathStyle, Color[]> lastColors = new Dictionary<PathStyle, Color[]>();

        UITooltip tooltip;

        void Awake()
        {
            tooltip = GetComponent<UITooltip>();
        }

        public void setPathStyle(PathStyle pathStyle)
        {
            this.pathStyle = pathStyle;

            GetComponentInChildren<RawImage>().texture = pathStyle.material.mainTexture;

            tooltip.text = I18N.GetString(pathStyle.name);
        }

        /// <summary>
        /// Copies the given material so each entry colors independently, takes the style's mask
        /// texture, and sets one numbered color per array element starting at 1. For example, three
        /// colors set _CustomColor1 to _CustomColor3.
        /// </summary>
        public void applyCustomColors(Color[] customColors, Material customColoredMaterial)
        {
            var material = Object.Instantiate(customColoredMaterial);

            material.SetTexture("_MaskTex", pathStyle.material.GetTexture("_MaskTex"));
            
            for (var i = 0; i < customColors.Length; ++i)
            {
                material.SetColor("_CustomColor" + (i + 1), customColors[i]);
            }

            var image = GetComponentInChildren<RawImage>();
            image.material = material;

            lastColors[pathStyle] = customColors;
        }

        /// <summary>
        /// True only when the style defines at least one default custom color, whatever lastColors
        /// holds.
        /// </summary>
        public bool hasCustomColors()
        {
            return pathStyle.customColors != null && pathStyle.customColors.Length > 0;
        }

        /// <summary>
        /// Returns the colors last applied to this style if there are any, otherwise the style's
        /// defaults, which may be null.
        /// </summary>
        public Color[] getCustomColors()
        {
            if (lastColors.ContainsKey(pathStyle))
                return lastColors[pathStyle];

            return pathStyle.customColors;
        }
    }
}
