/*
 * Runs the autosave loop and the quicksave hotkey for the current game. Awake registers the hotkey
 * and the settings-change listener and publishes the static Instance. Start copies the configured
 * interval, and every assignment to AutosaveInterval stops and restarts the autosave coroutine.
 * The running flag keeps start and stop calls from doubling up.
 */
using Parkitect.UI;
using System.Collections;
using UnityEngine;

public class SaveController : MonoBehaviour
{
    public static readonly string fileName = "autosave";

    private bool running = false;
    public static SaveController Instance;

    private int __autosaveInterval;
    public int AutosaveInterval
    {
        get
        {
            return __autosaveInterval;
        }
        set
        {
            __autosaveInterval = value;
            resetAutoSave();
        }
    }

    private Hotkey quicksaveHotkey;

    public void Awake()
    {
        // A second instance only logs an error, then replaces Instance further down.
        if (Instance != null) Debug.LogError("There already is an existing SaveController instance!");

        KeyMapping quickSaveKeyMapping = ScriptableSingleton<InputManager>.Instance.getKeyMapping("Quicksave");

        if (quickSaveKeyMapping != null)
        {
            quicksaveHotkey = new Hotkey(quickSaveKeyMapping);
            // Quicksave overwrites the file the game was loaded from; when there is no such file
            // it opens the save window instead.
            quicksaveHotkey.onKeyDown = delegate ()
            {
                if (GameController.Instance.loadedSavegamePath != null)
                {
                    GameController.Instance.saveGame(GameController.Instance.loadedSavegamePath, true);
                }
                else
                {
                    Parkitect.UI.SaveGameWindow saveGameWindow = UIWindowsController.Instance.spawnWindowFromPrefab<Parkitect.UI.SaveGameWindow>(UIAssetManager.Instance.saveGameWindowGO);
                    saveGameWindow.windowFrame.centerToScreen();
                }
            };
            HotkeyManager.Instance.registerHotkey(quicksaveHotkey);
        }

        Instance = this;
        InternalEventManager.Instance.OnAutoSaveIntervalChanged += onAutoSaveIntervalChanged;
    }

    public void Start()
    {
        // The setter already restarts autosave, so the following startAutoSave call finds running
        // set and does nothing.
        AutosaveInterval = Settings.Instance.autosaveInterval;
        startAutoSave();
    }

    public void OnDestroy()
    {
        // Cleanup is skipped while quitting, so the hotkey and the listener stay registered in
        // that case.
        if (GameController.Instance.isQuittingGame) return;

        HotkeyManager.Instance.unregisterHotkey(quicksaveHotkey);

        InternalEventManager.Instance.OnAutoSaveIntervalChanged -= onAutoSaveIntervalChanged;
    }

    private void onAutoSaveIntervalChanged()
    {
        AutosaveInterval = Settings.Instance.autosaveInterval;
    }

    private IEnumerator autosave()
    {
        while (true)
        {
            // The interval is reread after each wait and counted in real seconds, so pausing or
            // time scaling does not delay saves.
            yield return new WaitForSecondsRealtime(AutosaveInterval);

            // A finished game is not saved, but the loop keeps running and checks again after the
            // next interval.
            if (GameController.Instance.park.isGameOver) continue;

            if (GameController.Instance.isInScenarioEditor)
            {
                GameController.Instance.saveGame(GameController.scenariosPath + fileName + ".scenario", false);
            }
            else
            {
                GameController.Instance.saveGame(GameController.savegamesPath + fileName + ".park", false);
            }
        }
    }

    private void resetAutoSave()
    {
        stopAutoSave();
        startAutoSave();
    }

    public void startAutoSave()
    {
        if (!running)
        {
            running = true;

            // An interval of zero or less leaves running true with no coroutine, which turns
            // autosave off until the interval changes.
            if (AutosaveInterval > 0)
            {
                // The coroutine is started by name because StopCoroutine with a string only stops
                // coroutines that were started with a string.
                StartCoroutine("autosave");
            }
        }
    }

    public void stopAutoSave()
    {
        if (running)
        {
            running = false;
            StopCoroutine("autosave");
        }
    }
}
