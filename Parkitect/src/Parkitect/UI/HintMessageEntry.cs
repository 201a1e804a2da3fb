using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
    // One shown control hint of the HintMessages.
    public class HintMessageEntry : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI messageText;

        /// <summary>
        /// The text is passed in already translated and with key tokens replaced.
        /// </summary>
        public void setText(string text)
        {
            messageText.text = text;
        }
    }
}
