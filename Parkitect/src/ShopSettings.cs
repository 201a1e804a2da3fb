/// <summary>
/// Base for per-shop settings; serialized under "settings".
/// </summary>
public class ShopSettings : SerializedRawObject
{}
