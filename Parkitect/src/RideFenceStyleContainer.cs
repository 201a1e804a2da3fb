/*
 * Holds the serialized list of ride fence styles and answers lookups by identifier or by list
 * position. The identifier dictionary is not serialized; it is rebuilt lazily from the list on
 * first access, and after that registration and unregistration update the list and the dictionary
 * together. Registering an identifier that is already present replaces the old style and moves the
 * new one to the end of the list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

[System.Serializable]
public class RideFenceStyleContainer
{
    public List<RideFenceStyle> rideFenceStyles = new List<RideFenceStyle>();

    [System.NonSerialized]
    private Dictionary<string, RideFenceStyle> __rideFenceStyleAssoc;

    private Dictionary<string, RideFenceStyle> rideFenceStyleAssoc {
        get{
            // The dictionary is built on first use from the serialized list. Two list entries with
            // the same identifier make Dictionary.Add throw here.
            if(__rideFenceStyleAssoc == null) {
                __rideFenceStyleAssoc = new Dictionary<string, RideFenceStyle>();
                foreach(RideFenceStyle rideFenceStyle in rideFenceStyles) {
                    __rideFenceStyleAssoc.Add(rideFenceStyle.identifier, rideFenceStyle);
                }
            }
            return __rideFenceStyleAssoc;
        }
    }

    public ReadOnlyCollection<RideFenceStyle> getRideFenceStyles() {
        return rideFenceStyles.AsReadOnly();
    }

    public RideFenceStyle getRideFenceStyle(string identifier) {
        // A null identifier returns null before it reaches the dictionary, whose lookups throw on
        // a null key.
        if (identifier != null && rideFenceStyleAssoc.ContainsKey(identifier)) {
            return rideFenceStyleAssoc[identifier];
        }
        return null;
    }

    public RideFenceStyle getRideFenceStyle(int rideFenceStyleIndex) {
        // Out-of-range indices, including negative ones, return null instead of throwing.
        if (rideFenceStyleIndex < 0 || rideFenceStyleIndex >= rideFenceStyles.Count) {
            return null;
        }
        return rideFenceStyles[rideFenceStyleIndex];
    }

    public void registerRideFenceStyle(RideFenceStyle rideFenceStyle) {
        if (rideFenceStyle.identifier == null) {
            Debug.LogError("Can't register ride fence style - identifier property is null.");
            return;
        }
        if (rideFenceStyleAssoc.ContainsKey(rideFenceStyle.identifier)) {
            unregisterRideFenceStyle(rideFenceStyle.identifier);
        }
        rideFenceStyles.Add(rideFenceStyle);
        rideFenceStyleAssoc.Add(rideFenceStyle.identifier, rideFenceStyle);
    }

    public void unregisterRideFenceStyle(string rideFenceStyleIdentifier) {
        // The dictionary indexer throws KeyNotFoundException for an identifier that was never
        // registered.
        unregisterRideFenceStyle(rideFenceStyleAssoc[rideFenceStyleIdentifier]);
    }

    /// <summary>
    /// List.Remove compares by reference here, so only this exact instance leaves the list.
    /// </summary>
    public void unregisterRideFenceStyle(RideFenceStyle rideFenceStyle) {
        rideFenceStyleAssoc.Remove(rideFenceStyle.identifier);
        rideFenceStyles.Remove(rideFenceStyle);
    }
}
