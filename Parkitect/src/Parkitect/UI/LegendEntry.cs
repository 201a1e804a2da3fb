using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    // One line of a Legend: a color and what it means.
    public class LegendEntry : MonoBehaviour
    {
        [SerializeField] private Image colorImage;
        [SerializeField] private TextMeshProUGUI descriptionText;

        /// <summary>
        /// Called by Legend.addEntry right after the entry is instantiated.
        /// </summary>
        public void set(Color color, string description)
        {
            colorImage.color = color;
            descriptionText.text = description;
        }
    }
}
