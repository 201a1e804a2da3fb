/*
 * Per-shop settings for one product: whether it is sold, its price, its colors and per-resource
 * settings keyed by resource reference name, plus a running sales count, profits and a
 * satisfaction average. Setters raise events only on changes the code detects, and the statistics
 * raise main-thread events. Serialization nests each resource setting under "resourceSettings".
 * Deserialization only fills entries already present in resourceNameSettingsAssoc, so that map
 * must be built before deserialize runs.
 */
using System.Collections.Generic;
using UnityEngine;

public class ProductSettings : SerializedRawObject {
    [Serialized] public bool selected;
    public Product product;
    [Serialized] public bool synchronizedPrice = true;

    public Dictionary<string, ResourceSettings> resourceNameSettingsAssoc = new Dictionary<string, ResourceSettings>();

    public ProductSettings() {
        // Starts at 0.5, the middle of the 0..1 range that receiveRating keeps.
        satisfactionRate = 0.5f;
    }

    public delegate void OnPriceChangedHandler();
    public event OnPriceChangedHandler OnPriceChanged;
    
    public delegate void OnColorsChangedHandler();
    public event OnColorsChangedHandler OnColorsChanged;

    public MainThreadEvent OnSalesNumbersChanged = new MainThreadEvent();
    public MainThreadEvent<float> OnSatisfactionChanged = new MainThreadEvent<float>();

    [Serialized]
    public float price { get; private set; }

    [Serialized, DontSerializeIn(SerializationContext.Context.Scenario)]
    public float satisfactionRate { get; private set; }

    [Serialized, DontSerializeIn(SerializationContext.Context.Scenario)]
    public int salesNumbers { get; private set; }

    [Serialized, DontSerializeIn(SerializationContext.Context.Scenario)]
    public float profits { get; private set; }
    
    [Serialized]
    public Color[] colors { get; private set; }

    public ResourceSettings getResourceSetting(Resource resource) {
        // Uses the Dictionary indexer, so a resource with no entry throws KeyNotFoundException.
        return resourceNameSettingsAssoc[resource.getReferenceName()];
    }

    public void increaseSalesCount() {

        salesNumbers++;

        // Each sale adds the price minus ingredient costs scaled by their percentages; for
        // example, price 2 with one ingredient costing 1 at percentage 0.5 adds 1.5 to profits.
        float totalCosts = 0;
        foreach (Ingredient ingredient in product.ingredients) {
            ResourceSettings resourceSetting = getResourceSetting(ingredient.resource);

            totalCosts += ingredient.resource.getCosts() * resourceSetting.percentage;
        }
        profits += price - totalCosts;

        OnSalesNumbersChanged.raise();
    }

    public void setPrice(float price) {
        // Setting an equal price returns early and raises no OnPriceChanged.
        if (this.price == price) return;
        this.price = price;
        if (OnPriceChanged != null) {
            OnPriceChanged();
        }
    }

    public void setColors(Color[] colors) {
        // Only two nulls count as unchanged; any other call, even with the same array, raises
        // OnColorsChanged.
        if (colors == null && this.colors == null) {
            return;
        }

        this.colors = colors;
        if (OnColorsChanged != null) {
            OnColorsChanged();
        }
    }

    public void receiveRating(float satisfaction) {
        // An exponential moving average in which each rating, clamped to 0..1, weighs 5%; starting
        // from 0.5, a rating of 1 gives 0.525.
        satisfactionRate = satisfactionRate * 0.95f + Mathf.Clamp(satisfaction, 0, 1f) * 0.05f;
        OnSatisfactionChanged.raise(satisfactionRate);
    }

    public override void serialize(SerializationContext context, Dictionary<string, object> values) {
        base.serialize(context, values);

        Dictionary<string, Dictionary<string, object>> resourceSettingsDict = new Dictionary<string, Dictionary<string, object>>();

        foreach (var kvp in resourceNameSettingsAssoc) {
            resourceSettingsDict[kvp.Key] = Serializer.serialize(context, kvp.Value);
        }

        values.Add("resourceSettings", resourceSettingsDict);
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values) {
        base.deserialize(context, values);

        Dictionary<string, object> resourceSettingsDict;
        resourceSettingsDict = (Dictionary<string, object>) values["resourceSettings"];

        foreach (var kvp in resourceSettingsDict) {
            // Stored entries for resources this product lacks are skipped with a warning, as are
            // names the AssetManager cannot resolve.
            if (!resourceNameSettingsAssoc.ContainsKey(kvp.Key)) {
                Debug.LogWarning("This product has stored settings for a resource named \"" + kvp.Key + "\" that it doesn't contain.");
                continue;
            }

            var res = ScriptableSingleton<AssetManager>.Instance.getReferenceableScriptableObject<Resource>(kvp.Key);

            if (res != null) {
                ResourceSettings resourceSettings = resourceNameSettingsAssoc[kvp.Key];
                Serializer.deserialize(context, resourceSettings, (Dictionary<string, object>)kvp.Value);
            } else {
                Debug.LogWarning("There's no resource named " + kvp.Key);
            }
        }
    }
}
