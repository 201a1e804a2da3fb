/// <summary>
/// Something an advertising campaign can be run for (a shop, an attraction or the whole park).
/// Campaigns keep a reference to it in savegames, so it is a serialized object.
/// </summary>
public interface IAdvertisable : ISerialized
{
    /// <summary>
    /// The name a campaign shows for what it advertises.
    /// </summary>
    string getAdvertisingName();
}
