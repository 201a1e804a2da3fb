/// <summary>
/// A component that customizes a placed object (colors, size, particle settings) and is saved along with it.
/// </summary>
public interface IObjectCustomization
{
    object serialize();

    /// <summary>
    /// Receives what serialize returned, when the object is loaded.
    /// </summary>
    void deserialize(object data);
}
