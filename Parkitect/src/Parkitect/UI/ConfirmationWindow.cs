/*
 * Spawns the confirmation prefab with a message and an optional subtitle and keeps the callback.
 * Either button plays its sound and closes the frame. confirm takes the callback out and clears it
 * before closing, and only then runs it, so each window runs its callback at most once.
 */
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
    // Asks the player to confirm an action ("Are you sure you want to remove this?"): confirming runs the
    // action and closes the window, cancelling only closes it.
    public class ConfirmationWindow : UIWindow
    {
        public delegate void OnConfirmedHandler();

        [SerializeField] private TextMeshProUGUI messageText;

        private OnConfirmedHandler onConfirmed;

        public static ConfirmationWindow launch(string message, OnConfirmedHandler onConfirmed)
        {
            return launch(message, null, onConfirmed);
        }

        public static ConfirmationWindow launch(string message, string title, OnConfirmedHandler onConfirmed)
        {
            ConfirmationWindow window = UIWindowsController.Instance.spawnWindowFromPrefab(
                ScriptableSingleton<UIAssetManager>.Instance.confirmationWindowGO);
            window.messageText.text = message;
            window.onConfirmed = onConfirmed;
            // A null or empty title leaves the frame's subtitle as it is in the prefab.
            if (!string.IsNullOrEmpty(title))
            {
                window.windowFrame.setSubtitle(title);
            }

            return window;
        }

        public void confirm()
        {
            ScriptableSingleton<SoundAssetManager>.Instance.confirmSound.play2D();
            // Taken and cleared before closing, so a second call of confirm finds nothing to run
            // and the action runs after the window has closed.
            OnConfirmedHandler confirmedAction = onConfirmed;
            onConfirmed = null;
            windowFrame.close();
            if (confirmedAction != null)
            {
                confirmedAction();
            }
        }

        public void cancel()
        {
            ScriptableSingleton<SoundAssetManager>.Instance.cancelSound.play2D();
            // Cleared so that a later confirm on this window does nothing.
            onConfirmed = null;
            windowFrame.close();
        }
    }
}
