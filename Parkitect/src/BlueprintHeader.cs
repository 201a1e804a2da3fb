/*
 * Reads and writes the summary at the start of a blueprint. When saving, addSerializedObject is
 * called for each object. It collects the distinct prefab reference names per kind, plus the
 * ratings of the most exciting attraction. When loading, tryDeserialize opens a file or byte
 * array, and readHeader reads only the first object and checks its savegame version. The caller
 * gets back a deserializer whose header is available without loading the remaining objects.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

/// <summary>
/// The first line of a blueprint: who made it, what it costs and which kinds of objects it holds,
/// so that blueprint lists can show and filter it without loading all of its objects.
/// </summary>
public class BlueprintHeader : FileHeader
{
    /// <summary>
    /// readHeader rejects any header whose savegameVersion is below 0 or above this.
    /// </summary>
    private const int maxSupportedSavegameVersion = 41;

    [Serialized] public string manufacturerName;

    [Serialized] public float approximateCost;

    [Serialized] public float approximateCostWithoutDeco;

    // reference names of the prefabs the blueprint's objects were made from
    [Serialized] private List<string> types = new List<string>();
    [Serialized] private List<string> decoTypes = new List<string>();
    [Serialized] private List<string> trackedRideTypes = new List<string>();
    [Serialized] private List<string> flatRideTypes = new List<string>();

    // the ratings of the most exciting ride in the blueprint
    [Serialized] private float excitement;
    [Serialized] private float intensity;
    [Serialized] private float nausea;

    /// <summary>
    /// Not serialized. It only tells addSerializedObject whether any attraction has been seen yet,
    /// so the first attraction's ratings are taken even when its excitement is 0 or lower.
    /// </summary>
    private bool hasRideRatings;

    /// <summary>
    /// Returns an open deserializer that the caller must dispose. It returns null when the file
    /// can't be opened, or when its header is unreadable or has an unsupported version.
    /// </summary>
    public static SavegameDeserializer tryDeserialize(string filePath)
    {
        SavegameDeserializer deserializer = null;

        try
        {
            deserializer = new SavegameDeserializer(filePath, new SerializationContext(SerializationContext.Context.Blueprint));
        }
        catch (Exception e)
        {
            Debug.LogWarning("Failed instantiating blueprint deserializer for " + filePath + ": " + e);
            return null;
        }

        return readHeader(deserializer);
    }

    public static SavegameDeserializer tryDeserialize(byte[] bytes)
    {
        SavegameDeserializer deserializer = null;

        try
        {
            deserializer = new SavegameDeserializer(bytes, new SerializationContext(SerializationContext.Context.Blueprint));
        }
        catch (Exception e)
        {
            Debug.LogWarning("Failed instantiating blueprint deserializer for given bytes " + e);
            return null;
        }

        return readHeader(deserializer);
    }

    private static SavegameDeserializer readHeader(SavegameDeserializer deserializer)
    {
        BlueprintHeader header = null;

        try
        {
            // The header is the first object in the stream. An empty result, an object of another
            // type, or an exception (which is only logged) all leave header null here.
            header = deserializer.loadNextObject().FirstOrDefault() as BlueprintHeader;
        }
        catch (Exception e)
        {
            Debug.LogWarning("Failed reading blueprint header: " + e);
        }

        if (header == null || header.savegameVersion < 0 || header.savegameVersion > maxSupportedSavegameVersion)
        {
            // The deserializer is closed here because the caller receives null and has nothing to
            // dispose.
            deserializer.Dispose();
            return null;
        }

        return deserializer;
    }

    public override void addSerializedObject(SerializedMonoBehaviour smb)
    {
        base.addSerializedObject(smb);

        string type = smb.getReferenceName();
        addType(types, type);

        // The checks run in this order, so an object that is both a Deco and a ride is listed only
        // under deco types.
        if (smb is Deco)
        {
            addType(decoTypes, type);
        }
        else if (smb is TrackedRide)
        {
            addType(trackedRideTypes, type);
        }
        else if (smb is FlatRide)
        {
            addType(flatRideTypes, type);
        }

        Attraction attraction = smb as Attraction;
        if (attraction != null)
        {
            float attractionExcitement = attraction.getExcitementRating();
            // The comparison is strict. With excitements 5.2, 5.2 and then 6.0, the first ride's
            // three ratings are kept until the 6.0 ride replaces all three together.
            if (!hasRideRatings || attractionExcitement > excitement)
            {
                hasRideRatings = true;
                excitement = attractionExcitement;
                intensity = attraction.getIntensityRating();
                nausea = attraction.getNauseaRating();
            }
        }
    }

    /// <summary>
    /// Keeps each list free of duplicates, in first-seen order; Contains is a linear scan.
    /// </summary>
    private static void addType(List<string> list, string type)
    {
        if (!list.Contains(type))
        {
            list.Add(type);
        }
    }

    public ReadOnlyCollection<string> getAllTypes()
    {
        // AsReadOnly wraps the live list rather than copying it, so the returned view also shows
        // names added later.
        return types.AsReadOnly();
    }

    public ReadOnlyCollection<string> getDecoTypes()
    {
        return decoTypes.AsReadOnly();
    }

    public ReadOnlyCollection<string> getTrackedRideTypes()
    {
        return trackedRideTypes.AsReadOnly();
    }

    public ReadOnlyCollection<string> getFlatRideTypes()
    {
        return flatRideTypes.AsReadOnly();
    }

    public bool containsDeco()
    {
        return decoTypes.Count > 0;
    }

    public bool containsTrackedRides()
    {
        return trackedRideTypes.Count > 0;
    }

    public bool containsFlatRides()
    {
        return flatRideTypes.Count > 0;
    }

    public bool containsRides()
    {
        return containsTrackedRides() || containsFlatRides();
    }

    /// <summary>
    /// Excitement, intensity and nausea of the most exciting ride in the blueprint (all 0 if it holds none).
    /// </summary>
    public EIN getEINWithHighestExcitement()
    {
        return new EIN(excitement, intensity, nausea);
    }
}
