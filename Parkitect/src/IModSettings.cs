/// <summary>
/// A mod with settings of its own, drawn with GUILayout in the mods tab of the settings window.
/// </summary>
public interface IModSettings
{
    void onSettingsOpened();

    /// <summary>
    /// GUILayout runs every GUI pass while the mods tab is shown, so this must stay cheap.
    /// </summary>
    void onDrawSettingsUI();

    void onSettingsClosed();
}
