/*
 * Shows one blueprint file as a toggle in a list. Initialize stores the file path and fills
 * whichever of the two texts are assigned, and a double click is passed on through
 * OnDoubleClicked.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
    /// <summary>
    /// One blueprint file in a BlueprintPicker list: a toggle showing the blueprint's name, that can be double clicked.
    /// </summary>
    public class BlueprintEntry : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private TextMeshProUGUI nameText;
        [SerializeField] private TextMeshProUGUI fileNameText;

        public delegate void OnDoubleClickedHandler();

        public event OnDoubleClickedHandler OnDoubleClicked;

        public Toggle toggle { get; private set; }

        public string filePath { get; private set; }

        private void Awake()
        {
            // Taken from the same game object; it stays null if there is no Toggle on it.
            toggle = GetComponent<Toggle>();
        }

        public void Initialize(string filePath, BlueprintFile blueprintFile)
        {
            this.filePath = filePath;

            if (nameText != null)
            {
                // Without a parsed blueprint file, the name falls back to the file name without
                // its extension: a path ending in "Loop.ext" shows "Loop".
                nameText.text = blueprintFile != null ? blueprintFile.getName() : System.IO.Path.GetFileNameWithoutExtension(filePath);
            }

            if (fileNameText != null)
            {
                fileNameText.text = System.IO.Path.GetFileName(filePath);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Only a click count of exactly 2 fires the event, so a third quick click does not
            // fire it again.
            if (eventData.clickCount == 2 && OnDoubleClicked != null)
            {
                OnDoubleClicked();
            }
        }
    }
}
