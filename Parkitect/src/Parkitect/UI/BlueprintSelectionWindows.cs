/*
 * Two blueprint windows built on BlueprintBaseWindow and its blueprintPicker. LoadBlueprintWindow
 * raises OnLoad with the chosen entry and the skip-deco toggle state, then closes; this happens
 * from either the load button or a double-click. SaveBlueprintWindow takes a file name and a
 * manufacturer name and builds a ".png" path under the blueprints folder. It asks before
 * overwriting an existing file, then serializes the objects given in serializedObjects, refreshes
 * the BlueprintManager cache, raises OnSaved and shows a notification. Choosing an existing entry
 * copies its name into the file name field, and double-clicking one saves over it.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;
using TMPro;

namespace Parkitect.UI
{
    using Path = System.IO.Path;
    public class LoadBlueprintWindow : BlueprintBaseWindow
    {
        public delegate void OnLoadHandler(BlueprintEntry selectedBlueprintEntry, bool skipDeco);

        public event OnLoadHandler OnLoad;

        public Toggle skipDecoToggle;

        protected override void Start()
        {
            base.Start();

            // Double-clicking an entry loads it the same way the load button does.
            blueprintPicker.OnDoubleClicked += loadBlueprint;
        }

        public void onLoadClicked()
        {
            loadBlueprint(blueprintPicker.getSelectedBlueprintEntry());
        }

        private void loadBlueprint(BlueprintEntry blueprintEntry)
        {
            // With nothing selected the entry is null, so nothing is raised and the window stays
            // open.
            if (blueprintEntry != null)
            {
                if (OnLoad != null)
                    OnLoad(blueprintEntry, skipDecoToggle.isOn);

                // The window closes only after OnLoad listeners have run.
                windowFrame.close();
            }
        }
    }

    /**
     * Window for saving blueprint files
    */

    public class SaveBlueprintWindow : BlueprintBaseWindow
    {
        public delegate void OnSavedHandler(BlueprintFile blueprintFile);

        public event OnSavedHandler OnSaved;

        /// <summary>
        /// Blueprints are stored as PNG files. This extension is shown beside the name field and
        /// appended by getFilePath.
        /// </summary>
        private const string fileExtension = ".png";

        /// <summary>
        /// Both fields are set by whoever opens the window. defaultName is read in Start, and
        /// serializedObjects holds the objects written by doSave. NonSerialized keeps Unity from
        /// serializing either field.
        /// </summary>
        [NonSerialized]
        public string defaultName;
        [NonSerialized]
        public List<SerializedMonoBehaviour> serializedObjects;

        [SerializeField] TMP_InputField filenameInput;
        [SerializeField] TextMeshProUGUI fileExtensionText;
        [SerializeField] TMP_InputField manufacturerInput;
        [SerializeField] Button saveButton;

        protected override void Start()
        {
            base.Start();
            fileExtensionText.text = fileExtension;

            blueprintPicker.OnSelectionChanged += onSelectedBlueprintEntry;

            if (defaultName != null)
                filenameInput.text = defaultName;

            if (Settings.Instance.blueprintManufacturerName != null)
                manufacturerInput.text = Settings.Instance.blueprintManufacturerName;

            // A double-click first copies the entry's name into the field and then saves. An
            // existing file still goes through the overwrite confirmation.
            blueprintPicker.OnDoubleClicked += delegate(BlueprintEntry blueprintEntry)
            {
                onSelectedBlueprintEntry(blueprintEntry);
                onSave();
            };
        }

        private void onSelectedBlueprintEntry(BlueprintEntry blueprintEntry)
        {
            // For example, ".../Coaster.png" puts "Coaster" in the field, and getFilePath adds
            // ".png" back.
            filenameInput.text = Path.GetFileNameWithoutExtension(blueprintEntry.filePath);
        }

        public void onSave()
        {
            string fullFilePath = getFilePath();
            if (fullFilePath.Length <= 0)
                return;

            if (File.Exists(fullFilePath))
            {
                // doSave is handed to the confirmation window rather than called. Nothing is
                // written here when the file already exists.
                ConfirmationWindow.launch(I18N.GetString(
                    "The file {0} already exists. Are you sure that you want to replace it?", fullFilePath),
                    this.doSave);
            }
            else
            {
                doSave();
            }
        }

        public void onFileNameChanged()
        {
            // Keeps the save button disabled while the name field is empty.
            saveButton.interactable = !string.IsNullOrEmpty(filenameInput.text);
        }

        private void doSave()
        {
            // The manufacturer name is stored in Settings before the write is attempted, so it is
            // kept even if saving throws.
            Settings.Instance.blueprintManufacturerName = manufacturerInput.text;

            // The path is rebuilt from the field's current text, which matters when this runs
            // later as the confirmation callback.
            string fullFilePath = getFilePath();

            BlueprintSerializer serializer = new BlueprintSerializer(
                serializedObjects,
                filenameInput.text
            );

            try
            {
                BlueprintFile blueprintFile = serializer.save(fullFilePath);

                // Refreshing the cache after writing lets later blueprint lists include the new
                // file.
                BlueprintManager.Instance.updateCache();

                if (OnSaved != null)
                {
                    OnSaved(blueprintFile);
                }

                // The window closes only on success. On either caught exception it stays open, so
                // a different name can be tried.
                windowFrame.close();

                NotificationBar.Instance.addNotification(
                    new Notification(
                        I18N.GetString("Blueprint saved"),
                        I18N.GetString("Saved as {0}", Path.GetFileName(fullFilePath)),
                        Notification.Type.SAVE
                    ), false
                );
            }
            catch (UnauthorizedAccessException)
            {
                // UnauthorizedAccessException is not an IOException, so it needs its own catch. It
                // gets a short message naming the path.
                ErrorWindow.launch(
                    I18N.GetString("Your PC disallowed the game from writing to \"{0}\".", fullFilePath),
                    I18N.GetString("Whoops!")
                );
            }
            catch (IOException e)
            {
                // Any other I/O failure shows the full exception text.
                StacktraceErrorWindow.launch(
                    GlobalStrings.IO_WRITING_FILE_FAILED,
                    e.ToString()
                );
            }
        }

        private string getFilePath()
        {
            // The parts are joined as plain text with no separator added. For example,
            // blueprintsPath + "MyRide" + ".png".
            return GameController.blueprintsPath + filenameInput.text + fileExtension;
        }
    }
}
