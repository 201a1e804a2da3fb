/// <summary>
/// An object the player can give a name of its own.
/// </summary>
public interface ICustomizableName
{
    event EventHandlers.OnCustomizedNameChangedHandler OnCustomizedNameChanged;

    /// <summary>
    /// Listeners learn of the new name through OnCustomizedNameChanged.
    /// </summary>
    void setCustomizedName(string customizedName);

    string getCustomizedName();
}
