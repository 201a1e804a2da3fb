/*
 * Recolors each direct child's Image from the colors array in a repeating cycle whenever the
 * children change, so neighbouring rows get alternating colors.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
    /// <summary>
    /// Sets the displayed color for zebra-striped transforms
    /// </summary>
    public class ZebraStripes : UIBehaviour
    {
        /// <summary>
        /// Available colors for stripes
        /// </summary>
        [SerializeField] private Color[] colors;

        private void OnTransformChildrenChanged()
        {
            updateStripes();
        }

        private void updateStripes()
        {
            int index = 0;
            foreach (Transform child in transform)
            {
                Image image = child.GetComponent<Image>();

                if (image != null)
                {
                    image.color = colors[index % colors.Length];
                }
                // Children without an Image still advance index, so they keep their slot in the
                // color cycle.
                index++;
            }
        }
    }
}
