/// <summary>
/// A key of the InputManager's key mappings and what happens when it is pressed. Registered with the
/// HotkeyManager while it should work.
/// </summary>
public class Hotkey
{
    public delegate void OnKeyDownHandler();

    public readonly KeyMapping keyMapping;

    /// <summary>
    /// Stays null until assigned. HotkeyManager skips hotkeys without a handler.
    /// </summary>
    public OnKeyDownHandler onKeyDown;

    public Hotkey(KeyMapping keyMapping)
    {
        this.keyMapping = keyMapping;
    }
}
