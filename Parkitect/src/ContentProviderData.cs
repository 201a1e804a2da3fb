using System.Collections.Generic;

/// <summary>
/// What a content provider remembers about one piece of game content (for example its id in the Steam Workshop).
/// </summary>
public class ContentProviderData
{
    private readonly Dictionary<string, object> values = new Dictionary<string, object>();

    public void set(string key, object value)
    {
        values[key] = value;
    }

    /// <summary>
    /// The value stored under key, or the default of T when there is none.
    /// </summary>
    public T get<T>(string key)
    {
        object value;
        // A missing key, a stored null or a value of another type all return default(T) instead of
        // throwing.
        if (values.TryGetValue(key, out value) && value is T)
        {
            return (T)value;
        }

        return default(T);
    }
}
