public class ShopSettings : SerializedRawObject
{}
