/*
 * Keeps a float amount per resource, keyed by reference name. The prefab and resource overloads
 * all resolve to the name-based methods, and every change raises OnContentChanged. Amounts are
 * saved as a name-to-number dictionary; on load, names matching no resource are skipped with a
 * warning.
 */
using System;
using System.Collections.Generic;

public class Stock : SerializedRawObject
{
    [NonSerialized]
    public Dictionary<string, float> resourceNameContentAssoc = new Dictionary<string, float>();
    public MainThreadEvent OnContentChanged = new MainThreadEvent();

    public void modify(ScriptableObjectPrefab resourcePrefab, float amount)
    {
        this.modify(ScriptableSingleton<AssetManager>.Instance.resolveScriptableObjectName(resourcePrefab), amount);
    }

    public void modify(Resource resource, float amount)
    {
        this.modify(resource.getReferenceName(), amount);
    }

    /// <summary>
    /// Adds amount to the stored value, starting at 0 for a new name. There is no clamping, so
    /// modifying an absent resource by -2 stores -2.
    /// </summary>
    public void modify(string resourceName, float amount)
    {
        float current = 0;
        if(this.resourceNameContentAssoc.ContainsKey(resourceName))
        {
            current = this.resourceNameContentAssoc[resourceName];
        }

        current += amount;
        this.resourceNameContentAssoc[resourceName] = current;

        // Raised on every call, even when amount is zero.
        this.OnContentChanged.raise();
    }

    public float getAmount(ScriptableObjectPrefab resourcePrefab)
    {
        return this.getAmount(ScriptableSingleton<AssetManager>.Instance.resolveScriptableObjectName(resourcePrefab));
    }

    public float getAmount(Resource resource)
    {
        return this.getAmount(resource.getReferenceName());
    }

    public float getAmount(string resourceName)
    {
        // A null or unknown name reads as 0.
        if (resourceName == null || !this.resourceNameContentAssoc.ContainsKey(resourceName))
            return 0;

        return this.resourceNameContentAssoc[resourceName];
    }

    public bool containsEnough(Resource resource, float amount)
    {
        // Requests of zero or less always succeed without a lookup.
        if (amount <= 0)
            return true;

        return this.getAmount(resource) >= amount;
    }

    public override void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.serialize(context, values);

        // The dictionary is written directly as the "content" value.
        values.Add("content", this.resourceNameContentAssoc);
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);

        Dictionary<string, object> resourceDict = (Dictionary<string, object>)values["content"];

        foreach (string resourceName in resourceDict.Keys)
        {
            // Only names resolving to a resource are kept; entries already in the dictionary stay
            // unless overwritten.
            if (ScriptableSingleton<AssetManager>.Instance.getReferenceableScriptableObject<Resource>(resourceName) != null)
            {
                // Saved numbers come back as doubles, so they are unboxed as double before
                // narrowing to float.
                resourceNameContentAssoc[resourceName] = (float)(double)resourceDict[resourceName];
            }
            else
            {
                UnityEngine.Debug.LogWarning("There's no resource named " + resourceName);
            }
        }
    }
}
