using UnityEngine;

/// <summary>
/// A ScriptableObject of which the game uses one instance, reached through the static Instance.
/// The instance is the asset named after the class in a Resources folder; when there is no such asset (as in the
/// stand-in engine) the first instance made of the class is used, and if none was made one is created on first use.
/// </summary>
public abstract class ScriptableSingleton<T> : ScriptableObject where T : ScriptableObject
{
    /// <summary>
    /// Static fields are per closed generic type, so every T keeps an instance of its own.
    /// </summary>
    private static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                // The Resources asset named after the type wins over any other loaded instance.
                instance = Resources.Load<T>(typeof(T).Name);
            }
            if (instance == null)
            {
                T[] instances = Resources.FindObjectsOfTypeAll<T>();
                if (instances.Length > 0)
                {
                    instance = instances[0];
                }
            }
            if (instance == null)
            {
                // registers itself as the instance while it is constructed, so its OnEnable may use Instance already
                ScriptableObject.CreateInstance<T>();
            }
            return instance;
        }
    }

    /// <summary>
    /// Only the first instance constructed claims the slot; later ones never replace it.
    /// </summary>
    protected ScriptableSingleton()
    {
        if (instance == null)
        {
            instance = this as T;
        }
    }
}
