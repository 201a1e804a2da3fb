/*
 * Save dialog in which the user types a file name or picks an existing file, and the park is
 * written under the savegames or scenarios folder. Awake chooses the scenario manager inside the
 * scenario editor and the savegame manager otherwise, keeps the loaded file's extension if that
 * manager accepts it, and hides autosave files from the picker. Start preselects the loaded file
 * or fills in the park name, and a double click selects and saves at once. onSave refuses autosave
 * names and asks before replacing an existing file other than the loaded one.
 */
using System.IO;
using System.Linq;
using Parkitect.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    using Path = System.IO.Path;
    public class SaveGameWindow : UIWindow
    {
        [SerializeField] private SavegamePicker savegamePicker;
        [SerializeField] private TMP_InputField filenameInput;
        [SerializeField] private TextMeshProUGUI fileExtensionText;
        [SerializeField] private Button saveButton;

        private string usedFileExtension;

        protected override void Awake()
        {
            base.Awake();

            savegamePicker.OnSelectionChanged += onSelectedSavegameFile;
            savegamePicker.showFileFilter = isNotAutoSaveFile;

            var savegameManager = GameController.Instance.isInScenarioEditor
                ? SavegameManager.Scenarios
                : SavegameManager.Savegames;

            // For example, a loaded path ending in .scenario keeps that extension only if the
            // manager lists it; otherwise, or when no file was loaded, the manager's default
            // extension is used.
            usedFileExtension = Path.GetExtension(GameController.Instance.loadedSavegamePath);
            if (!savegameManager.acceptedExtensions.Contains(usedFileExtension))
                usedFileExtension = savegameManager.fileExtension;

            savegamePicker.setSavegameManager(savegameManager);

            fileExtensionText.text = usedFileExtension;
        }

        private bool isNotAutoSaveFile(SavegameFile savegameFile)
        {
            return isNotAutoSaveFile(savegameFile.path);
        }

        private bool isNotAutoSaveFile(string filePath)
        {
            // A path counts as an autosave when it contains the autosave file name followed by a
            // dot, anywhere in the path.
            return !filePath.Contains(SaveController.fileName + ".");
        }

        protected override void Start()
        {
            base.Start();

            if (GameController.Instance.loadedSavegamePath != null)
                savegamePicker.setSelectedSavegameEntry(GameController.Instance.loadedSavegamePath);
            else
                filenameInput.text = GameController.Instance.park.parkName;

            savegamePicker.OnDoubleClicked += savegameEntry =>
            {
                onSelectedSavegameFile(savegameEntry);
                onSave();
            };
        }

        private void onSelectedSavegameFile(SavegameFile savegameFile)
        {
            if (savegameFile == null)
                return;

            filenameInput.text = Path.GetFileNameWithoutExtension(savegameFile.path);
        }

        public void onSave()
        {
            var savePath = getFilePath();
            if (savePath.Length <= 0)
                return;
            
            if (!isNotAutoSaveFile(savePath))
            {
                ErrorWindow.launch(I18N.GetString("You can't manually overwrite this file. Please pick a different file name."), null)
                    .windowFrame.windowSettings.modal = true;
                return;
            }
            
            //Ask if the user really wants to overwrite the file
            if (string.IsNullOrEmpty(GameController.Instance.loadedSavegamePath)
                || !Path.GetFullPath(savePath).Equals(Path.GetFullPath(GameController.Instance.loadedSavegamePath)))
                if (File.Exists(savePath))
                {
                    // Reached only when the target differs from the loaded file and already
                    // exists; doSave runs only if the user confirms.
                    ConfirmationWindow.launch(I18N.GetString(
                        "The file \"{0}\" already exists.\nAre you sure that you want to replace it?",
                        savePath), doSave);
                    return;
                }

            doSave();
        }

        public void onFileNameChanged()
        {
            // Keeps the save button disabled while the name is empty.
            saveButton.interactable = !string.IsNullOrEmpty(filenameInput.text);
        }

        private void doSave()
        {
            GameController.Instance.saveGame(getFilePath(), true);
            onClose();
        }

        private string getFilePath()
        {
            // The folder follows the extension rather than the manager: .scenario goes under
            // scenariosPath and any other extension under savegamesPath, with the typed name in
            // between.
            return usedFileExtension == ".scenario"
                ? GameController.scenariosPath + filenameInput.text + usedFileExtension
                : GameController.savegamesPath + filenameInput.text + usedFileExtension;
        }

        public void onClose()
        {
            windowFrame.close();
        }
    }
}
