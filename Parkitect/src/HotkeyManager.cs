using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Calls the registered hotkeys when their key is pressed, unless the player types into an input field or the
/// park's input is locked (by a menu). It lives across scenes; destroying it turns all hotkeys off until the next
/// setup().
/// </summary>
public class HotkeyManager : MonoBehaviour
{
    private static HotkeyManager instance;

    private readonly List<Hotkey> hotkeys = new List<Hotkey>();

    /// <summary>
    /// Creates the manager on first access, so registering never needs a separate setup call.
    /// </summary>
    public static HotkeyManager Instance
    {
        get
        {
            if (instance == null)
            {
                setup();
            }
            return instance;
        }
    }

    /// <summary>
    /// Calling this again while an instance exists does nothing.
    /// </summary>
    public static void setup()
    {
        if (instance != null)
        {
            return;
        }

        GameObject go = new GameObject("HotkeyManager");
        instance = go.AddComponent<HotkeyManager>();
        // Survives scene loads together with its registered hotkeys.
        DontDestroyOnLoad(go);
    }

    public void registerHotkey(Hotkey hotkey)
    {
        // Null and duplicate registrations are ignored, so a hotkey fires at most once per press.
        if (hotkey != null && !hotkeys.Contains(hotkey))
        {
            hotkeys.Add(hotkey);
        }
    }

    public void unregisterHotkey(Hotkey hotkey)
    {
        hotkeys.Remove(hotkey);
    }

    private void Update()
    {
        // Typing into a field or a locked game swallows every hotkey.
        if (UIUtility.isInputFieldFocused() || (GameController.Instance != null && GameController.Instance.isGameInputLocked()))
        {
            return;
        }

        // a hotkey may register or unregister hotkeys
        foreach (Hotkey hotkey in hotkeys.ToArray())
        {
            if (hotkey.onKeyDown != null && InputManager.getKeyDown(hotkey.keyMapping.keyIdentifier))
            {
                hotkey.onKeyDown();
            }
        }
    }

    private void OnDestroy()
    {
        // Only the live instance clears the static reference, so destroying a stray second manager
        // keeps the real one.
        if (instance == this)
        {
            instance = null;
        }
    }
}
