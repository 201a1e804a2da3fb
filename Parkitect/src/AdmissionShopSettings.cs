using System.Collections.Generic;

/// <summary>
/// The entrance fee of a shop guests pay to use (toilet, first aid room), and whether it follows the fee of the other
/// shops of its kind.
/// </summary>
public class AdmissionShopSettings : ShopSettings
{
    [Serialized] public float price;

    /// <summary>
    /// On by default, so new shops take on the price shared by their kind.
    /// </summary>
    [Serialized] public bool synchronizedPrice = true;
}
