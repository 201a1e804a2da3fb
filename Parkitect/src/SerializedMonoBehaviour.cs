using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

/// <summary>
/// Base of every object of the park world that is saved (buildable objects, people, items, trains, ...).
/// It is saved under the reference name of the prefab it was instantiated from and loaded again by instantiating
/// that prefab; other objects reference it by id. After it has been created (or loaded) and set up, Initialize()
/// registers it with the GameController and the ObjectEventManager, which calls eventStart() on the next frame.
/// Kill() removes it from the world.
/// </summary>
public class SerializedMonoBehaviour : MonoBehaviour, ISerialized, IStartEvent, IEventedObject, IMouseSelectable
{
    public delegate void OnKilledHandler();

    public delegate void OnStartedHandler();

    public delegate void OnDestroyedHandler();

    public event OnKilledHandler OnKilled;

    /// <summary>
    /// Raised once the ObjectEventManager has run eventStart().
    /// </summary>
    public event OnStartedHandler OnStarted;

    /// <summary>
    /// Raised when the object's GameObject is destroyed (e.g. info windows close then).
    /// </summary>
    public event OnDestroyedHandler OnDestroyed;

    [NonSerialized]
    public bool dontSerialize;

    [NonSerialized]
    public bool isPreview;

    [NonSerialized]
    public bool isBlueprint;

    [NonSerialized, Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    public int spawnedAtTime;

    protected GameController gameController;

    protected SerializationContext deserializedFromContext;

    private string __referenceName;

    private string id;

    private bool __canBeDestroyed = true;

    private bool isRegisteredForEvents;

    private Prefabs? __prefabType;

    public bool isDeserialized { get; private set; }

    public bool hasBeenKilled { get; private set; }

    public bool hasBeenInitialized { get; private set; }

    public static bool exists(SerializedMonoBehaviour serializedMonoBehaviour)
    {
        // Unity's == treats a destroyed object as null; hasBeenKilled also covers the rest of the
        // frame between Kill and the actual destroy.
        return serializedMonoBehaviour != null && !serializedMonoBehaviour.hasBeenKilled;
    }

    protected virtual void Awake()
    {
        // Initialize looks it up again if it was still null here.
        gameController = GameController.Instance;
    }

    protected virtual void Reset()
    {
    }

    public virtual void Initialize()
    {
        if (gameController == null)
            gameController = GameController.Instance;

        Transform initialTransformParent = getInitialTransformParent();
        if (initialTransformParent != null)
            transform.parent = initialTransformParent;

        // built now, or built from a blueprint (which doesn't carry the time)
        if (!isDeserialized || (deserializedFromContext != null && deserializedFromContext.isContext(SerializationContext.Context.Blueprint)))
            spawnedAtTime = ParkInfo.ParkTime;

        // Deserializing already adds the object, so the check keeps it from being added twice.
        if (gameController != null && !gameController.hasSerializedObject(this))
            gameController.addSerializedObject(this);

        ObjectEventManager.add(this);
        // Remembered so OnDestroy only removes objects that were actually added.
        isRegisteredForEvents = true;
        hasBeenInitialized = true;
    }

    public virtual void eventStart()
    {
    }

    void IStartEvent.eventStart()
    {
        // eventStart runs before OnStarted, so handlers see a started object.
        eventStart();

        if (OnStarted != null)
            OnStarted();
    }

    /// <summary>
    /// The transform this object is put under when initialized, or null to leave it where it is.
    /// </summary>
    protected virtual Transform getInitialTransformParent()
    {
        return null;
    }

    public void setCanBeDestroyed(bool canBeDestroyed)
    {
        __canBeDestroyed = canBeDestroyed;
    }

    public virtual bool canBeDestroyed()
    {
        return __canBeDestroyed;
    }

    public virtual bool requiresDestroyConfirmation()
    {
        return false;
    }

    /// <summary>
    /// Kills this object if it may be destroyed; returns whether it was.
    /// </summary>
    public virtual bool TryKill()
    {
        if (!canBeDestroyed())
            return false;

        Kill();
        return true;
    }

    public virtual void Kill()
    {
        // Kill runs once; repeated calls, e.g. from OnKilled handlers, do nothing.
        if (hasBeenKilled)
            return;

        // Set before onKill, so exists() already reports false inside onKill and the handlers.
        hasBeenKilled = true;
        onKill();

        if (OnKilled != null)
            OnKilled();

        if (gameController != null)
            gameController.removeSerializedObject(this);

        // Unity destroys at the end of the frame; OnDestroy then unregisters the object from
        // events.
        Destroy(gameObject);
    }

    /// <summary>
    /// Called once when the object is killed, before its GameObject is destroyed.
    /// </summary>
    protected virtual void onKill()
    {
    }

    protected virtual void OnDestroy()
    {
        if (isRegisteredForEvents)
        {
            ObjectEventManager.remove(this);
            isRegisteredForEvents = false;
        }

        if (OnDestroyed != null)
        {
            OnDestroyed();
        }
    }

    /// <summary>
    /// The object a selection of this one selects (e.g. the ride a platform belongs to), or null.
    /// </summary>
    public virtual SerializedMonoBehaviour getRootObject()
    {
        return this;
    }

    /// <summary>
    /// Adds this object and the objects that are removed, copied or blueprinted together with it.
    /// </summary>
    public virtual void retrieveObjectsBelongingToThis(List<SerializedMonoBehaviour> objectsBelongingToThis)
    {
        objectsBelongingToThis.Add(this);
    }

    public virtual bool canBeSelected()
    {
        return true;
    }

    public virtual void onOpenInfoWindow()
    {
    }

    public virtual string getName()
    {
        return getReferenceName();
    }

    public virtual string getDescription()
    {
        return getName();
    }

    /// <summary>
    /// The Prefabs entry of the prefab this object was instantiated from, or (Prefabs)(-1) if it has none (e.g. an object of a mod).
    /// </summary>
    public Prefabs getPrefabType()
    {
        if (__prefabType == null)
        {
            string referenceName = getReferenceName();
            // Cached after the first call, including the -1 for a name that isn't a Prefabs entry.
            // Enum.IsDefined on a name is case-sensitive.
            __prefabType = referenceName != null && Enum.IsDefined(typeof(Prefabs), referenceName)
                ? (Prefabs)Enum.Parse(typeof(Prefabs), referenceName)
                : (Prefabs)(-1);
        }

        return __prefabType.Value;
    }

    /// <summary>
    /// The components of type T in this object's hierarchy that belong to this object,
    /// not to another SerializedMonoBehaviour placed inside it.
    /// </summary>
    public List<T> GetComponentsBySMB<T>()
    {
        List<T> components = new List<T>();
        foreach (T component in GetComponentsInChildren<T>(true))
        {
            Component unityComponent = component as Component;
            // The nearest SerializedMonoBehaviour above a component owns it, so components under a
            // nested object are left out.
            if (unityComponent != null && unityComponent.GetComponentInParent<SerializedMonoBehaviour>(true) == this)
                components.Add(component);
        }

        return components;
    }

    public string getDebugData()
    {
        return getReferenceName() + " at " + transform.position;
    }

    #region Serialization

    public bool canBeSerialized()
    {
        // A class marked DontSerialize is never saved, whatever the per-object flag says.
        return !dontSerialize && !hasBeenKilled &&
               ReflectionCache.getTypeCache(GetType()).attributeReflectionCache.getCustomAttribute(typeof(DontSerializeAttribute)) == null;
    }

    public string getJSONString(SerializationContext context)
    {
        return Json.Serialize(Serializer.serialize(context, this));
    }

    public virtual Vector3 getPositionForSerialization()
    {
        return transform.position;
    }

    public virtual Quaternion getRotationForSerialization()
    {
        return transform.rotation;
    }

    public virtual void serialize(SerializationContext context, Dictionary<string, object> values)
    {
    }

    public virtual void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        // Kept so Initialize can tell a blueprint load, which carries no spawn time, from a
        // savegame load.
        deserializedFromContext = context;
    }

    public bool canBeReferenced()
    {
        // Every saved object gets an "@id", so any member may refer to it.
        return true;
    }

    /// <summary>
    /// The name of the prefab this object was instantiated from, by which AssetManager finds it
    /// (an instance is named after its prefab, with "(Clone)" appended).
    /// </summary>
    public virtual string getReferenceName()
    {
        // Cached on first use, so renaming the GameObject later has no effect; e.g. "Bench(Clone)"
        // becomes "Bench".
        if (string.IsNullOrEmpty(__referenceName))
            __referenceName = name.Replace("(Clone)", string.Empty).Trim();

        return __referenceName;
    }

    /// <summary>
    /// The id other objects use to reference this one, the same for as long as the object lives.
    /// </summary>
    public string getId()
    {
        // Assigned on first request from a counter shared with raw objects, so an object never
        // saved or referenced takes none.
        if (id == null)
            id = Serializer.nextId(this);

        return id;
    }

    public void setIsDeserialized(bool value)
    {
        isDeserialized = value;
    }

    #endregion
}
