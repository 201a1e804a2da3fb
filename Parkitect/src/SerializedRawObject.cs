using System.Collections.Generic;

/// <summary>
/// Base of the plain (non-Unity) objects that are saved. The Serializer writes them as nested objects with their
/// type name under "@type" and creates them again from that name; one that can be referenced also gets an "@id".
/// Subclasses add or read values of their own in serialize/deserialize.
/// </summary>
public abstract class SerializedRawObject : ISerialized
{
    private string id;

    public bool isDeserialized { get; private set; }

    public virtual void serialize(SerializationContext context, Dictionary<string, object> values)
    {
    }

    public virtual void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
    }

    public virtual bool canBeReferenced()
    {
        // By default such objects are written inline without "@id"; a SerializedReference to one
        // logs an error and stores nothing.
        return false;
    }

    /// <summary>
    /// The name of the type, as Serializer.deserializeObject finds it with Type.GetType.
    /// </summary>
    public virtual string getReferenceName()
    {
        // No assembly name is written, so Type.GetType only finds the type in the loading assembly
        // or mscorlib. Renaming or moving the class breaks loading of saved data.
        return GetType().ToString();
    }

    /// <summary>
    /// The id other objects use to reference this one, the same for as long as the object lives.
    /// </summary>
    public string getId()
    {
        // Assigned on first request; a deserialized object gets a fresh id, not the saved one.
        if (id == null)
            id = Serializer.nextId(this);

        return id;
    }

    public void setIsDeserialized(bool value)
    {
        isDeserialized = value;
    }
}
