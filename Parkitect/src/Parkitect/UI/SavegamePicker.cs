/*
 * Scrollable list of savegame files backed by a UIListPanel, with a details panel for the selected
 * file. setSavegameManager must be called to fill the list: it refreshes the manager's cache, adds
 * each file the optional showFileFilter accepts, and subscribes to later additions and deletions.
 * updateEntryUI rewires each row's toggle and double-click events, and a toggle switching on
 * routes to onSelectedSavegameFile. That method stores the selection, raises OnSelectionChanged
 * and fills in the details. Sorting is by date or by file name, kept in Settings and chosen
 * through a dropdown or fixed by the owner.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Parkitect.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    using Path = System.IO.Path;
    public class SavegamePicker : MonoBehaviour
    {
        public delegate void OnDoubleClickedHandler(SavegameFile savegameFile);

        public delegate void OnSelectionChangedHandler(SavegameFile selectedSavegameFile);

        public delegate bool ShowFileFilter(SavegameFile selectedSavegameFile);

        [SerializeField] private RectTransform contentPanel;
        [SerializeField] private RectTransform infoPanel;
        [SerializeField] private ToggleGroup toggleGroup;
        [SerializeField] private TextMeshProUGUI selectedSavegameParkNameText;
        [SerializeField] private TextMeshProUGUI selectedSavegameInfoText;
        [SerializeField] private RawImage selectedSavegameIcon;
        [SerializeField] private TextMeshProUGUI selectedSavegameFileDateText;
        [SerializeField] private TextMeshProUGUI selectedSavegameFilePathText;
        [SerializeField] private RectTransform selectedSavegameUsedModsPanel;
        [SerializeField] private TextMeshProUGUI selectedSavegameModListText;
        [SerializeField] private TMP_Dropdown sortOrderDropdown;
        [SerializeField] private RectTransform settings;
        [SerializeField] private Image moneySetting;
        [SerializeField] private Image researchSetting;
        [SerializeField] private Image goalSetting;

        /// <summary>
        /// Read it through the savegameListPanel property, which fetches it from contentPanel on
        /// first use.
        /// </summary>
        private UIListPanel __savegameListPanel;

        private SavegameFile selectedSavegameFile;
        /// <summary>
        /// Must be set before setSavegameManager to take effect; it only filters the initial load,
        /// not files added later through onSavegameChanged.
        /// </summary>
        public ShowFileFilter showFileFilter;

        /// <summary>
        /// Set by setFirstSavegameEntrySelected and consumed by onAfterUpdate once the list has at
        /// least one row.
        /// </summary>
        private bool selectFirstSavegameEntry;

        private Settings.SavegameSortOrder sortOrder;

        private SavegameManager savegameManager;

        public event OnSelectionChangedHandler OnSelectionChanged;
        public event OnDoubleClickedHandler OnDoubleClicked;

        private UIListPanel savegameListPanel
        {
            get
            {
                if (__savegameListPanel == null)
                    __savegameListPanel = contentPanel.GetComponent<UIListPanel>();

                return __savegameListPanel;
            }
        }

        private void Awake()
        {
            // The panel calls back sortSavegames to order entries, updateEntryUI for each row and
            // onAfterUpdate after each update.
            savegameListPanel.setEntryUIGO(ScriptableSingleton<UIAssetManager>.Instance.savegameEntryGO);
            savegameListPanel.setFilterWordsExtractor(UIListPanelDelegates.FilterWordsSavegameFile);
            savegameListPanel.setSortMethod(sortSavegames);
            savegameListPanel.setUpdateViewAction(updateEntryUI);
            savegameListPanel.setOnAfterUpdateHandler(onAfterUpdate);

            // Options are appended in the index order that changeSortOrder expects: 0 for date, 1
            // for file name.
            sortOrderDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Date")));
            sortOrderDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("File Name")));
            sortOrderDropdown.RefreshShownValue();
            sortOrder = Settings.Instance.savegameSortOrder;
            if (sortOrder == Settings.SavegameSortOrder.FILE_NAME)
                sortOrderDropdown.value = 1;
        }

        private void Start()
        {
            // Hides the details panel unless a selection already exists.
            infoPanel.gameObject.SetActive(selectedSavegameFile != null);
        }

        public void setSavegameManager(SavegameManager manager)
        {
            savegameManager = manager;
            savegameManager.OnSavegameChanged += onSavegameChanged;
            loadSavegameList();
        }

        private void OnDestroy()
        {
            // While the game quits, the unsubscribe is skipped.
            if (GameController.Instance != null && GameController.Instance.isQuittingGame)
                return;
            if (savegameManager != null)
                savegameManager.OnSavegameChanged -= onSavegameChanged;
        }

        private void onAfterUpdate()
        {
            //have to wait until last blocker task is done since bugs out
            if (selectFirstSavegameEntry && savegameListPanel.getEntryUIs().Count > 0)
            {
                // Turning row 0's toggle on selects its file through the listener set up in
                // updateEntryUI.
                var entry = savegameListPanel.getEntryUI(0) as SavegameEntry;
                if (entry != null)
                    entry.toggle.isOn = true;

                // Cleared only once the list has rows, so a request made while the list is empty
                // waits for the next update that has entries.
                selectFirstSavegameEntry = false;
            }
        }

        private void loadSavegameList()
        {
            savegameManager.updateCache();
            var savegameFiles = savegameManager.getFiles();

            savegameListPanel.clear();
            foreach (var savegameFile in savegameFiles)
            {
                var showEntry = true;
                if (showFileFilter != null)
                    showEntry = showFileFilter(savegameFile);

                if (showEntry)
                    savegameListPanel.addEntry(savegameFile);
            }
        }

        private void onSavegameChanged(SavegameFile savegameFile, bool deleted)
        {
            if (deleted)
            {
                // A deleted file is removed from the list; any other change is added as an entry
                // without passing through showFileFilter.
                savegameListPanel.removeEntry(savegameFile);

                //unselect if the file was opened while deleting
                if (savegameFile == selectedSavegameFile)
                    onSelectedSavegameFile(null);
            }
            else
                savegameListPanel.addEntry(savegameFile);
        }

        private void updateEntryUI(IUIListPanelEntry entryUI)
        {
            var savegameEntryUI = (entryUI as SavegameEntry);

            // Rows are reused, so each update resets the group, the toggle state and the listeners
            // for the row's current file.
            savegameEntryUI.toggle.group = toggleGroup;

            //Force change of onValueChanged 
            var allowsSwitchOff = toggleGroup.allowSwitchOff;
            // Allowing switch-off lets the toggle go off even when it is the group's only active
            // one; the previous setting is restored right after.
            toggleGroup.allowSwitchOff = true;
            savegameEntryUI.toggle.isOn = savegameEntryUI.getObject() == selectedSavegameFile;
            toggleGroup.allowSwitchOff = allowsSwitchOff;

            // Removing first keeps a single listener per row; otherwise every update would add
            // another one and the selection would fire repeatedly.
            savegameEntryUI.toggle.onValueChanged.RemoveAllListeners();
            savegameEntryUI.toggle.onValueChanged.AddListener(selected =>
            {
                // Only switching on selects; switching off, as when another row in the group is
                // chosen, is ignored.
                if (selected)
                    onSelectedSavegameFile(savegameEntryUI.getObject());
            });

            // Same reset for the double-click event, which forwards the row's file to this
            // picker's OnDoubleClicked.
            savegameEntryUI.clearOnDoubleClicked();
            savegameEntryUI.OnDoubleClicked += () =>
            {
                if (OnDoubleClicked != null)
                    OnDoubleClicked(savegameEntryUI.getObject());
            };
        }

        private void onSelectedSavegameFile(SavegameFile newSelectedSavegameFile)
        {
            // Selecting the same file again, including null to null, returns early without raising
            // OnSelectionChanged.
            if (selectedSavegameFile == newSelectedSavegameFile)
                return;

            selectedSavegameFile = newSelectedSavegameFile;

            // Raised before the details are filled in, so handlers see the new selection while the
            // panel still shows the old one.
            if (OnSelectionChanged != null)
                OnSelectionChanged(selectedSavegameFile);

            infoPanel.gameObject.SetActive(selectedSavegameFile != null);

            if (selectedSavegameFile != null)
            {
                selectedSavegameParkNameText.text = selectedSavegameFile.savegameHeader.name;
                selectedSavegameFilePathText.text = selectedSavegameFile.path;
                selectedSavegameFileDateText.text = new System.DateTime(selectedSavegameFile.savegameHeader.date).ToString();

                var iconTexture = selectedSavegameFile.getPreviewImage();
                if (iconTexture != null)
                    selectedSavegameIcon.texture = iconTexture; 
                else
                    selectedSavegameIcon.texture = ScriptableSingleton<UIAssetManager>.Instance.noImageTexture;

                // The settings block and the three images are optional and checked before use. For
                // a scenario file the block is hidden; the colors use white for enabled and black
                // for disabled.
                if (settings != null)
                {
                    if(selectedSavegameFile.type == SavegameFile.SavegameType.SCENARIO)
                        settings.gameObject.SetActive(false);

                    if (moneySetting != null && researchSetting != null && goalSetting != null)
                    {
                        moneySetting.color = selectedSavegameFile.savegameHeader.parkSettings.moneyEnabled ? Color.white : Color.black;
                        researchSetting.color = selectedSavegameFile.savegameHeader.parkSettings.researchEnabled ? Color.white : Color.black;
                        goalSetting.color = selectedSavegameFile.savegameHeader.parkSettings.goalsEnabled ? Color.white : Color.black;
                    }
                }
                
                // Builds the description, then a blank line if both parts exist, then "Used mods:"
                // with one mod name per line; the panel is shown only when this text is non-empty.
                var sb = new StringBuilder();
                var description = selectedSavegameFile.getDescription();
                if (!string.IsNullOrEmpty(description))
                    sb.AppendLine(description);

                if (selectedSavegameFile.savegameHeader.containsMods())
                {
                    if (sb.Length > 0)
                        sb.AppendLine();

                    sb.AppendLine(I18N.GetString("Used mods:"));
                    foreach (var modInfo in selectedSavegameFile.savegameHeader.getContainedMods())
                        sb.AppendLine(modInfo.name);
                }

                selectedSavegameModListText.text = sb.ToString();
                selectedSavegameUsedModsPanel.gameObject.SetActive(sb.Length > 0);
                // Four lines: in-game date, money, guest count with the plural form chosen by the
                // count, and park rating stored as a fraction and multiplied by 100, so 0.853
                // becomes 85.3 before formatting.
                selectedSavegameInfoText.text = (TextUtility.formatDate(selectedSavegameFile.savegameHeader.parkDate) + '\n' +
                    TextUtility.formatMoney(selectedSavegameFile.savegameHeader.money) + '\n' +
                    I18N.GetPluralString("{0} guest", "{0} guests", selectedSavegameFile.savegameHeader.guestCount,
                        TextUtility.formatNumber(selectedSavegameFile.savegameHeader.guestCount)) + '\n' +
                    I18N.GetString("Park rating: {0}%", TextUtility.formatNumber(selectedSavegameFile.savegameHeader.parkRating * 100f, 2)));
            }
        }

        public void setSelectedSavegameEntry(string filePath)
        {
            if (filePath == null)
                return;

            // Compares full paths ignoring case, so relative or differently cased paths to the
            // same file match, and the first match is selected. With no match the selection stays
            // unchanged.
            foreach (var savegame in savegameManager.getFiles())
                if (string.Equals(Path.GetFullPath(savegame.path), Path.GetFullPath(filePath),
                    StringComparison.OrdinalIgnoreCase))
                {
                    onSelectedSavegameFile(savegame);
                    return;
                }
        }

        public void setSelectedSavegameEntry(SavegameFile savegame)
        {
            if (savegame == null)
                return;

            // Only files the manager currently lists are selected; both overloads need
            // setSavegameManager to have been called first.
            if (savegameManager.getFiles().Contains(savegame))
                onSelectedSavegameFile(savegame);
        }

        public void setFirstSavegameEntrySelected()
        {
            // Deferred: the row is selected in onAfterUpdate, after the list panel finishes an
            // update that has entries.
            selectFirstSavegameEntry = true;
        }
        
        public SavegameFile getSelectedSavegameFile()
        {
            return selectedSavegameFile;
        }

        public void changeSortOrder(int index)
        {
            // Indices match the dropdown options added in Awake; any other index keeps the current
            // order but still stores it and refreshes the list.
            if (index == 0)
                sortOrder = Settings.SavegameSortOrder.DATE;
            else if (index == 1)
                sortOrder = Settings.SavegameSortOrder.FILE_NAME;

            // Stored in Settings, so the next picker opens with this order.
            Settings.Instance.savegameSortOrder = sortOrder;
            savegameListPanel.refresh();
        }

        public void setFixedSortOrder(Settings.SavegameSortOrder sortOrder)
        {
            this.sortOrder = sortOrder;
            // Hides the dropdown and does not write to Settings, so the user's stored choice stays
            // as it was.
            sortOrderDropdown.gameObject.SetActive(false);
        }

        /// <summary>
        /// Comparison used by the list panel, and values that are not SavegameFile sort after
        /// files. By date, when content sources differ, a user-created file goes after the other
        /// one, and in every other case the newer header date comes first. With x dated 100 and y
        /// dated 200, y.CompareTo(x) is positive, so x sorts after y. By file name, full paths are
        /// compared in ascending order with current-culture rules.
        /// </summary>
        public int sortSavegames(object x, object y)
        {
            var xsavegameFile = x as SavegameFile;
            if (xsavegameFile == null) return 1;

            var ysavegameFile = y as SavegameFile;
            if (ysavegameFile == null) return -1;

            if (sortOrder == Settings.SavegameSortOrder.DATE)
            {
                if (xsavegameFile.contentSource != ysavegameFile.contentSource)
                {
                    // When the sources differ but neither is user-created, neither check returns
                    // and the date comparison decides.
                    if (xsavegameFile.contentSource == AbstractGameContent.ContentSource.USER_CREATED)
                        return 1;
                    if (ysavegameFile.contentSource == AbstractGameContent.ContentSource.USER_CREATED)
                        return -1;
                }

                return ysavegameFile.savegameHeader.date.CompareTo(xsavegameFile.savegameHeader.date);
            }
            else
            {
                return xsavegameFile.path.CompareTo(ysavegameFile.path);
            }
        }
    }
}
