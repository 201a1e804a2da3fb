using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The seats of an object (a ride, vehicle or bench): one per transform whose name starts with "Seat". Saved with its
/// object (who sits where); the seats themselves come from the object's transforms again when it is loaded.
/// </summary>
public class Seats : SerializedRawObject, IEnumerable<Seat>
{
    private readonly List<Seat> seats = new List<Seat>();

    public int Count
    {
        get { return seats.Count; }
    }

    public Seat this[int index]
    {
        get { return seats[index]; }
    }

    /// <summary>
    /// Creates the seats of the given object.
    /// </summary>
    /// <param name="synchronize">Keep the seats' cached transforms in sync with the moving object.</param>
    public virtual void initialize(Transform root, bool synchronize)
    {
        // Clearing makes a second initialize replace the seats instead of adding to them.
        seats.Clear();
        List<Transform> seatTransforms = new List<Transform>();
        // Seats keep the order the transforms are found in; deserialize matches saved entries to
        // seats by that index.
        Utility.recursiveFindTransformsStartingWith("Seat", root, seatTransforms);
        foreach (Transform seatTransform in seatTransforms)
        {
            addSeat(seatTransform, synchronize);
        }
    }

    protected void addSeat(Transform seatTransform, bool synchronize)
    {
        Seat seat = new Seat();
        seat.setTransform(seatTransform, synchronize);
        seats.Add(seat);
    }

    /// <summary>
    /// Gives every seat whose transform name starts with a configuration's transform name that configuration's sitting type.
    /// </summary>
    public void applySeatConfigurations(AttractionSeatConfiguration[] seatConfigurations)
    {
        if (seatConfigurations == null)
        {
            return;
        }

        foreach (AttractionSeatConfiguration configuration in seatConfigurations)
        {
            // Configurations apply in order, so a later one wins for a seat matched by both.
            foreach (Seat seat in getSeats(configuration.transformName))
            {
                seat.sittingType = configuration.sittingType;
            }
        }
    }

    /// <summary>
    /// The seats whose transform name starts with the given name (ignoring case).
    /// </summary>
    public IEnumerable<Seat> getSeats(string transformName)
    {
        foreach (Seat seat in seats)
        {
            // Case-insensitive prefix match in the invariant culture; an empty name matches every
            // seat.
            if (seat.transform != null && seat.transform.name.StartsWith(transformName, true, System.Globalization.CultureInfo.InvariantCulture))
            {
                yield return seat;
            }
        }
    }

    public Seat getFreeSeat()
    {
        foreach (Seat seat in seats)
        {
            // First free seat in transform order; reserved seats count as taken.
            if (!seat.isOccupied)
            {
                return seat;
            }
        }

        return null;
    }

    public int getOccupiedCount()
    {
        int count = 0;
        foreach (Seat seat in seats)
        {
            if (seat.isOccupied)
            {
                count++;
            }
        }

        return count;
    }

    public IEnumerator<Seat> GetEnumerator()
    {
        return seats.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public override void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.serialize(context, values);

        List<object> serializedSeats = new List<object>();
        foreach (Seat seat in seats)
        {
            serializedSeats.Add(Serializer.serialize(context, seat));
        }

        // Written as a list in seat order, not keyed by transform name.
        values.Add("seats", serializedSeats);
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);

        object serializedSeats;
        // Missing or malformed data leaves the seats as initialize made them.
        if (!values.TryGetValue("seats", out serializedSeats) || !(serializedSeats is List<object>))
        {
            return;
        }

        List<object> list = (List<object>)serializedSeats;
        // Matched by index: extra saved entries or extra seats are skipped, so a changed prefab
        // loads what still lines up.
        for (int i = 0; i < list.Count && i < seats.Count; i++)
        {
            Dictionary<string, object> seatValues = list[i] as Dictionary<string, object>;
            if (seatValues != null)
            {
                Serializer.deserialize(context, seats[i], seatValues);
            }
        }
    }
}
