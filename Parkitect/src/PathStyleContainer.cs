/*
 * Keeps an ordered list of path styles with a lazily built lookup by identifier; registering a
 * style whose identifier already exists removes the old one first, so the new one goes to the end
 * of the list.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class PathStyleContainer {

    public List<PathStyle> pathStyles = new List<PathStyle>();

    /// <summary>
    /// Not serialized, so it is rebuilt from pathStyles on first use after loading.
    /// </summary>
    [NonSerialized]
    Dictionary<string, PathStyle> __pathStyleAssoc;

    Dictionary<string, PathStyle> pathStyleAssoc {
        get {
            if(__pathStyleAssoc == null) {
                __pathStyleAssoc = new Dictionary<string, PathStyle>();
                foreach(var pathStyle in pathStyles) {
                    // Dictionary.Add throws if two listed styles share an identifier.
                    __pathStyleAssoc.Add(pathStyle.identifier, pathStyle);
                }
            }
            return __pathStyleAssoc;
        }
    }

    public System.Collections.ObjectModel.ReadOnlyCollection<PathStyle> getPathStyles() {
        return pathStyles.AsReadOnly();
    }

	public PathStyle getPathStyle(string identifier) {
        // A null or unknown identifier falls back to the first listed style.
        if(identifier != null && pathStyleAssoc.ContainsKey(identifier))
            return pathStyleAssoc[identifier];
        else 
            return pathStyles[0];
    }

    public void registerPathStyle(PathStyle pathStyle) {
        if (pathStyle.identifier == null) {
            UnityEngine.Debug.LogError("Can't register path style - identifier property is null.");
            return;
        }

        if(pathStyleAssoc.ContainsKey(pathStyle.identifier)) {
            unregisterPathStyle(pathStyle.identifier);
        }

        pathStyles.Add(pathStyle);
        pathStyleAssoc.Add(pathStyle.identifier, pathStyle);
    }

    public void unregisterPathStyle(string pathStyleIdentifier) {
        // The identifier must be registered; the dictionary indexer throws otherwise.
        unregisterPathStyle(pathStyleAssoc[pathStyleIdentifier]);
    }

    public void unregisterPathStyle(PathStyle pathStyle) {
        pathStyleAssoc.Remove(pathStyle.identifier);
        pathStyles.Remove(pathStyle);
    }
}
