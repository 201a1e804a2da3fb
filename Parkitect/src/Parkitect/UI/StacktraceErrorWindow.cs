using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
    /// <summary>
    /// An error window that also shows a diagnostic report. The report is the given stack trace
    /// plus optional extra info, the error message, the operating system, a game version line,
    /// whether the scenario editor is active and every mod with its enabled state. initialize
    /// builds this report, shows it, copies it to the system clipboard and writes it to the error
    /// log. launch spawns the window and then calls initialize.
    /// </summary>
    public class StacktraceErrorWindow: ErrorWindow
    {
        [SerializeField]
        protected TMP_InputField stacktraceInputComponent;

        public void setStacktraceText(string stacktraceText)
        {
            stacktraceInputComponent.text = stacktraceText;
        }

        public void initialize(string text, string stacktraceText, string additionalInfo = null)
        {
            // The additional info section is added only when it is non-empty, and it comes
            // straight after the stack trace.
            if ( !string.IsNullOrEmpty(additionalInfo) )
            {
                stacktraceText += System.Environment.NewLine + System.Environment.NewLine + "Additional Info:" + System.Environment.NewLine + additionalInfo;
            }

            stacktraceText += System.Environment.NewLine + System.Environment.NewLine + "Error Message: " + text;
            stacktraceText += System.Environment.NewLine + System.Environment.NewLine + "Operating System: " + SystemInfo.operatingSystem;
            stacktraceText += System.Environment.NewLine + "Game Version: Version 1.4";

            // The scenario editor flag is added only when a GameController exists, because the
            // window can appear before or without one.
            if (GameController.Instance != null)
            {
                stacktraceText += System.Environment.NewLine + "Scenario Editor: " + GameController.Instance.isInScenarioEditor;
            }

            stacktraceText += System.Environment.NewLine + System.Environment.NewLine + "Mods:";
            foreach (var modEntry in ModManager.Instance.getModEntries())
            {
                stacktraceText += System.Environment.NewLine + modEntry.mod.Name + " (" + modEntry.mod.Identifier + "), " + (modEntry.isEnabled ? "enabled" : "disabled");
            }

            // The short message tells the player the report is already on the clipboard, since
            // copying happens a few lines later without any further action.
            this.textComponent.text = text + System.Environment.NewLine + I18N.GetString("The error message has been copied to your clipboard.");

            stacktraceInputComponent.text = stacktraceText;
            GUIUtility.systemCopyBuffer = stacktraceText;
            Debug.LogError(text + System.Environment.NewLine + stacktraceText);
        }

        public static StacktraceErrorWindow launch(string text, string stacktraceText, string additionalInfo = null)
        {
            var window = UIWindowsController.Instance.spawnWindowFromPrefab<StacktraceErrorWindow>(
                ScriptableSingleton<UIAssetManager>.Instance.stacktraceErrorWindowGO, null);

            window.initialize(text, stacktraceText, additionalInfo);

            return window;
        }
    }
}
