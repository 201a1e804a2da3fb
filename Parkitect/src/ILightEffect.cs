/// <summary>
/// A light or light show on an attraction or shop that is switched on and off with it.
/// </summary>
public interface ILightEffect
{
    /// <summary>
    /// Follows the attraction or shop: true when it is switched on, false when off.
    /// </summary>
    void setEnabled(bool enabled);
}
