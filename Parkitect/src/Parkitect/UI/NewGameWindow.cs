/*
 * Lets the player pick a savegame file and, when sandbox play is allowed, toggle money, research
 * and goals before starting a park. Three private flags hold the toggle state; each click handler
 * flips one and calls updateButtonStates to repaint the icons and tooltips. Starting goes through
 * startScenario, from the start button or from a double click in the picker. It writes the flags
 * into the chosen file's park settings only when sandbox play is allowed, raises OnStart with the
 * file and those settings, then closes the window.
 */
using Parkitect.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class NewGameWindow : UIWindow
    {
        /// <summary>
        /// Receives the chosen file together with the park settings from that file's header, after
        /// any sandbox flags have been written into them.
        /// </summary>
        public delegate void OnStartHandler(SavegameFile savegameFile, ParkSettings settings);

        public event OnStartHandler OnStart;

        [SerializeField] public SavegamePicker savegamePicker;
        [SerializeField] private Button newGameButton;

        private bool moneyEnabled = true;

        private bool researchEnabled = false;
        private bool goalsEnabled = true;
        /// <summary>
        /// Defaults to true, so unless setCanPlayInSandboxMode(false) is called, starting marks the
        /// park as sandbox and applies the three flags.
        /// </summary>
        private bool canPlayInSandboxMode = true;

        public Button moneyEnabledButton;
        public Button researchEnabledButton;
        public Button goalsEnabledButton;
        public Image moneyEnabledImage;
        public Image researchEnabledImage;
        public Image goalsEnabledImage;
        public UITooltip moneyEnabledTooltip;
        public UITooltip researchEnabledTooltip;
        public UITooltip goalsEnabledTooltip;

        private ParkSettings settings;

        protected override void Start()
        {
            base.Start();
            savegamePicker.OnDoubleClicked += startScenario;

            // Only runs when nothing is preselected; the picker selects its first row later, after
            // its list has finished an update, not immediately.
            if (savegamePicker.getSelectedSavegameFile() == null)
                savegamePicker.setFirstSavegameEntrySelected();

            updateButtonStates();
        }

        private void updateButtonStates()
        {
            // White marks an enabled option and black a disabled one, the same scheme the picker
            // uses for a file's stored settings.
            moneyEnabledImage.color = moneyEnabled ? Color.white : Color.black;
            researchEnabledImage.color = researchEnabled ? Color.white : Color.black;
            goalsEnabledImage.color = goalsEnabled ? Color.white : Color.black;

            moneyEnabledTooltip.text = moneyEnabled ? I18N.GetString("Money enabled") : I18N.GetString("Money disabled");
            researchEnabledTooltip.text = researchEnabled ? I18N.GetString("Research enabled") : I18N.GetString("Research disabled");
            goalsEnabledTooltip.text = goalsEnabled ? I18N.GetString("Goals enabled") : I18N.GetString("Goals disabled");
        }
        
        public void onMoneyEnabledClicked()
        {
            moneyEnabled = !moneyEnabled;
            updateButtonStates();
        }
        
        public void onResearchEnabledClicked()
        {
            researchEnabled = !researchEnabled;
            updateButtonStates();
        }
        
        public void onGoalsEnabledClicked()
        {
            goalsEnabled = !goalsEnabled;
            updateButtonStates();
        }
        
        public void onStartClicked()
        {
            startScenario(savegamePicker.getSelectedSavegameFile());
        }

        public void setCanPlayInSandboxMode(bool value)
        {
            canPlayInSandboxMode = value;
            // Hides the three toggle buttons when sandbox play is not allowed; the flags keep
            // their values, but startScenario then ignores them.
            moneyEnabledButton.gameObject.SetActive(value);
            researchEnabledButton.gameObject.SetActive(value);
            goalsEnabledButton.gameObject.SetActive(value);
        }
        
        private void startScenario(SavegameFile savegameFile)
        {
            if (savegameFile != null)
            {
                if (OnStart != null)
                {
                    // Disabled so a second click cannot raise OnStart again before the window
                    // closes.
                    newGameButton.interactable = false;
                    
                    //Change park settings based on selected checkboxes
                    if (canPlayInSandboxMode)
                    {
                        // Writes straight into the header of the picked file object, so the
                        // settings instance passed to OnStart below carries these values.
                        savegameFile.savegameHeader.parkSettings.isSandboxMode = true;
                        savegameFile.savegameHeader.parkSettings.moneyEnabled = moneyEnabled;
                        savegameFile.savegameHeader.parkSettings.researchEnabled = researchEnabled;
                        savegameFile.savegameHeader.parkSettings.goalsEnabled = goalsEnabled;
                    }
                    
                    OnStart(savegameFile, savegameFile.savegameHeader.parkSettings);
                }

                // Closes even when nothing subscribed to OnStart; a null file, meaning nothing is
                // selected, leaves the window open and does nothing.
                onClose();
            }
        }

        public void onClose()
        {
            windowFrame.close();
        }
    }
}
