using System;
using System.Collections.Generic;

/// <summary>
/// The state of one loading run (a savegame, scenario or blueprint), from start() to Dispose().
/// While the objects are read, each one that can be referenced is kept under the id it was saved with, and the
/// Serializer and the objects queue handlers; onAfterDeserialization() runs them once every object is loaded:
/// first those that resolve references by id, then those that finish objects off.
/// </summary>
public class Deserializer : IDisposable
{
    public delegate void ResolveReferenceHandler();

    public delegate void AfterDeserializationHandler();

    /// <summary>
    /// One shared instance for every loading run; start() and Dispose() reset it between runs.
    /// </summary>
    private static Deserializer instance;

    private readonly Dictionary<string, ISerialized> referenceableObjects = new Dictionary<string, ISerialized>();
    private readonly List<ResolveReferenceHandler> resolveReferenceHandlers = new List<ResolveReferenceHandler>();
    private readonly List<AfterDeserializationHandler> afterDeserializationHandlers = new List<AfterDeserializationHandler>();

    public static Deserializer Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new Deserializer();
            }

            return instance;
        }
    }

    public bool isDeserializing { get; private set; }

    public void start()
    {
        // Drops anything left by a run that never reached Dispose().
        clear();
        isDeserializing = true;
    }

    public void addReferenceableObject(ISerialized serializedObject, string id)
    {
        // An id added twice keeps only the object added last.
        referenceableObjects[id] = serializedObject;
    }

    /// <summary>
    /// The object loaded with the given id, or null if there is none (or it isn't a T).
    /// </summary>
    public T resolveReference<T>(string id) where T : class
    {
        ISerialized serializedObject;
        if (id == null || !referenceableObjects.TryGetValue(id, out serializedObject))
        {
            return null;
        }

        return serializedObject as T;
    }

    public void addResolveReferenceHandler(ResolveReferenceHandler handler)
    {
        resolveReferenceHandlers.Add(handler);
    }

    public void addAfterDeserializationHandler(AfterDeserializationHandler handler)
    {
        afterDeserializationHandlers.Add(handler);
    }

    /// <summary>
    /// Resolves the references, then runs the after-deserialization handlers; handlers queued meanwhile run as well.
    /// </summary>
    public void onAfterDeserialization()
    {
        // Handlers may queue further handlers, so this loops until both lists stay empty. In each
        // pass, all reference handlers run before any after-deserialization handler, including
        // those queued by an after-deserialization handler.
        while (resolveReferenceHandlers.Count > 0 || afterDeserializationHandlers.Count > 0)
        {
            while (resolveReferenceHandlers.Count > 0)
            {
                // The lists are copied and cleared before running them. Handlers added meanwhile
                // go to the next pass and don't change the list being iterated.
                List<ResolveReferenceHandler> handlers = new List<ResolveReferenceHandler>(resolveReferenceHandlers);
                resolveReferenceHandlers.Clear();
                foreach (ResolveReferenceHandler handler in handlers)
                {
                    handler();
                }
            }

            if (afterDeserializationHandlers.Count > 0)
            {
                List<AfterDeserializationHandler> handlers = new List<AfterDeserializationHandler>(afterDeserializationHandlers);
                afterDeserializationHandlers.Clear();
                foreach (AfterDeserializationHandler handler in handlers)
                {
                    handler();
                }
            }
        }
    }

    /// <summary>
    /// Ends the loading run and forgets its objects and handlers.
    /// </summary>
    public void Dispose()
    {
        clear();
        isDeserializing = false;
    }

    private void clear()
    {
        referenceableObjects.Clear();
        resolveReferenceHandlers.Clear();
        afterDeserializationHandlers.Clear();
    }
}
