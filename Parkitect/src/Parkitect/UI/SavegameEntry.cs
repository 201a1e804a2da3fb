/*
 * List row for one savegame file. setObject fills in the park name, in-game date, file name, file
 * timestamp and preview image, and hands the file to the row's delete button. A double click
 * raises OnDoubleClicked, which the owning picker clears and resubscribes each time it updates the
 * row. A deletion makes the manager for the file's type refresh its cache.
 */
using System.IO;
using Parkitect.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
    using Path = System.IO.Path;
    public class SavegameEntry : UIListPanelEntry<SavegameFile>, IPointerClickHandler
    {
        [SerializeField] private TextMeshProUGUI parkNameText;
        [SerializeField] private TextMeshProUGUI parkDateText;
        [SerializeField] private TextMeshProUGUI fileNameText;
        [SerializeField] private TextMeshProUGUI fileDateText;
        [SerializeField] private RawImage parkIcon;
        [SerializeField] private DeleteGameContentButton deleteButton;

        public delegate void OnDoubleClickedHandler();
        
        public event OnDoubleClickedHandler OnDoubleClicked;

        public Toggle toggle { get; private set; }
        public SavegameFile savegameFile => getObject();

        private void Awake()
        {
            toggle = GetComponent<Toggle>();
            deleteButton.OnDeleted += onDeleted;
        }

        public override void setObject(SavegameFile listObject)
        {
            base.setObject(listObject);

            deleteButton.setGameContent(listObject);

            parkNameText.text = listObject.savegameHeader.name;
            parkDateText.text = TextUtility.formatDate(listObject.savegameHeader.parkDate);

            fileNameText.text = Path.GetFileName(listObject.path);
            // The header date is read as DateTime ticks and shown in the current culture's format.
            fileDateText.text = new System.DateTime(listObject.savegameHeader.date).ToString();

            var iconTexture = listObject.getPreviewImage();
            if (iconTexture != null)
                parkIcon.texture = iconTexture;
        }

        public void clearOnDoubleClicked()
        {
            OnDoubleClicked = null;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Fires only when the count is exactly 2; a third quick click reports 3 and is
            // ignored. Single clicks still reach the Toggle on the same object.
            if (eventData.clickCount == 2 && OnDoubleClicked != null)
                OnDoubleClicked();
        }

        public void onDeleted()
        {
            SavegameManager.getManager(savegameFile.type).updateCache();
        }
    }
}
