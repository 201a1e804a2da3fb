/*
 * Lets the player pick a savegame and raises OnLoad with it. The load button is enabled only while
 * a file is selected. Both the button and a double click go through loadSavegame, which ignores
 * null, disables the button, notifies listeners and closes the window.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class LoadGameWindow : UIWindow
    {
        public delegate void OnLoadHandler(SavegameFile selectedSavegameFile);

        public event OnLoadHandler OnLoad;

        [SerializeField]
        public SavegamePicker savegamePicker;

        [SerializeField]
        private Button loadGameButton;

        protected override void Start()
        {
            base.Start();

            loadGameButton.interactable = false;

            savegamePicker.OnSelectionChanged += onSelectionChanged;
            savegamePicker.OnDoubleClicked += loadSavegame;

            // Handlers are attached first, so any selection event raised by this call already sets
            // the button state.
            savegamePicker.setFirstSavegameEntrySelected();
        }

        private void onSelectionChanged(SavegameFile savegameFile)
        {
            loadGameButton.interactable = savegameFile != null;
        }

        //called by UI
        public void onLoadClicked()
        {
            loadSavegame(savegamePicker.getSelectedSavegameFile());
        }

        private void loadSavegame(SavegameFile savegameFile)
        {
            if (savegameFile != null)
            {
                loadGameButton.interactable = false;
                
                if (OnLoad != null)
                {
                    OnLoad(savegameFile);
                }
        
                onClose();
            }
        }

        //called by UI
        public void onClose()
        {
            windowFrame.close();
        }
    }
}
