/*
 * Holds a shop's per-product settings keyed by product reference name and writes them into save
 * data as one nested dictionary under "productSettings". Loading only updates entries already
 * present, and it skips names that have no product prefab or that the shop does not sell. The
 * dictionary must therefore be filled first, as ProductShop.getSettings does.
 */
using System.Collections.Generic;
using UnityEngine;

public class ProductShopSettings : ShopSettings
{
    public Dictionary<string, ProductSettings> productNameSettingsAssoc = new Dictionary<string, ProductSettings>();

    /// <summary>
    /// Returns null for a product that has no entry.
    /// </summary>
    public ProductSettings getProductSettings(Product product)
    {
        ProductSettings result = null;
        productNameSettingsAssoc.TryGetValue(product.getReferenceName(), out result);
        return result;
    }

    public override void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.serialize(context, values);

        Dictionary<string, Dictionary<string, object>> resultsDictionary = new Dictionary<string, Dictionary<string, object>>();
        
        foreach (var productSettings in productNameSettingsAssoc)
        {
            resultsDictionary[productSettings.Key] = Serializer.serialize(context, productSettings.Value);
        }
        
        values.Add("productSettings", resultsDictionary);
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);

        // The indexer throws if the key is absent; serialize always writes it.
        Dictionary<string, object> results = (Dictionary<string, object>) values["productSettings"];
        foreach (var pair in results)
        {
            if (AssetManager.Instance.getPrefab<Product>(pair.Key) == null)
            {
                Debug.LogWarning("There's no product named " + pair.Key);
                continue;
            }

            if (!productNameSettingsAssoc.ContainsKey(pair.Key))
            {
                Debug.LogWarning("This shop has stored settings for a product named \"" + pair.Key + "\" but it doesn't sell this product.");
                continue;
            }
            
            ProductSettings productSettings = this.productNameSettingsAssoc[pair.Key];

            // The existing ProductSettings object is passed in, so loaded values land on the entry
            // getSettings created.
            Serializer.deserialize(context, productSettings, (Dictionary<string, object>) pair.Value);
        }
    }
}
