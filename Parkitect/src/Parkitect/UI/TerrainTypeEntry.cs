/*
 * Shows one terrain type as a selectable entry, with its ground texture as the image and its name
 * as the tooltip, both updated whenever terrainType is set.
 */
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class TerrainTypeEntry : MonoBehaviour
    {
        public RawImage image;
        public Toggle toggle;
        private UITooltip tooltip;

        public int terrainType
        {
            get { return __terrainType; }
            // Uses tooltip, which is only added in Awake, so this must be set after Awake; the
            // value indexes AssetManager's terrainTypes and must be in range.
            set
            {
                __terrainType = value;

                image.texture = ScriptableSingleton<AssetManager>.Instance.terrainTypes[__terrainType].groundTexture;
                tooltip.text = ScriptableSingleton<AssetManager>.Instance.terrainTypes[__terrainType].getName();
            }
        }

        private int __terrainType;

        private void Awake()
        {
            tooltip = gameObject.AddComponent<UITooltip>();
        }
    }
}
