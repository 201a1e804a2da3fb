using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An attraction whose guests ride in vehicles (trains of cars, boats): the available car types, the chosen one, its
/// colours, how many vehicles run and how many cars make up a train. Subclasses spawn and despawn the vehicles.
/// </summary>
public abstract class VehicleRide : Attraction
{
    public delegate void OnAllCarColorsChangedHandler();

    /// <summary>
    /// Raised when all car colours were replaced at once (e.g. by choosing another car type).
    /// </summary>
    public event OnAllCarColorsChangedHandler OnAllCarColorsChanged;

    /// <summary>
    /// The car types to choose from. The first one is the fallback whenever carType matches none of
    /// them.
    /// </summary>
    public CoasterCarInstantiator[] carTypes = new CoasterCarInstantiator[0];

    [Serialized]
    public string carType { get; private set; }

    [Serialized]
    public Color[] carColors;

    [Serialized]
    public int trainCount = 1;

    [Serialized]
    public int trainLength = 1;

    public abstract void spawnVehicles();

    public abstract void despawnVehicles();

    public abstract int calculateMaxTrainCount();

    public override void Initialize()
    {
        base.Initialize();

        CoasterCarInstantiator instantiator = getVehicleInstantiator();
        if (!isDeserialized)
        {
            if (instantiator != null)
            {
                // The type is kept by reference name, so a save can find it again and fall back to
                // the first type if it no longer exists.
                carType = instantiator.getReferenceName();
            }

            carColors = getDefaultCarColors();
        }
        else if (carColors == null || carColors.Length != getDefaultCarColors().Length)
        {
            carColors = getDefaultCarColors();
        }
    }

    /// <summary>
    /// The chosen car type (the first one if none is chosen or the chosen one doesn't exist any more).
    /// </summary>
    public CoasterCarInstantiator getVehicleInstantiator()
    {
        if (carTypes == null || carTypes.Length == 0)
        {
            return null;
        }

        if (!string.IsNullOrEmpty(carType))
        {
            foreach (CoasterCarInstantiator instantiator in carTypes)
            {
                if (instantiator != null && instantiator.getReferenceName() == carType)
                {
                    return instantiator;
                }
            }
        }

        return carTypes[0];
    }

    /// <summary>
    /// Switches to another car type; the cars get that type's colours.
    /// </summary>
    public virtual void setCarType(string carType)
    {
        this.carType = carType;
        // carType must be set first, because getDefaultCarColors reads the chosen type.
        carColors = getDefaultCarColors();
        onUpdateCarColors();
        if (OnAllCarColorsChanged != null)
        {
            OnAllCarColorsChanged();
        }
    }

    /// <summary>
    /// Called when carColors changed; subclasses paint their vehicles with them.
    /// </summary>
    public virtual void onUpdateCarColors()
    {
    }

    public override int getSeatCount()
    {
        CoasterCarInstantiator instantiator = getVehicleInstantiator();
        if (instantiator == null)
        {
            return 0;
        }

        int seatCount = 0;
        for (int i = 0; i < trainLength; i++)
        {
            // Asks for each car by its position in a train of trainLength, so different positions
            // may give different vehicle prefabs.
            Vehicle vehicle = instantiator.getVehicleGO(i, trainLength);
            if (vehicle == null)
            {
                continue;
            }

            // Seats are counted from rabbit holes plus child transforms whose names start with
            // "Seat". Example: 3 cars of 4 seats with trainCount 2 give 24.
            foreach (RabbitHole rabbitHole in vehicle.GetComponentsInChildren<RabbitHole>(true))
            {
                seatCount += rabbitHole.seatCount;
            }

            List<Transform> seatTransforms = new List<Transform>();
            Utility.recursiveFindTransformsStartingWith("Seat", vehicle.transform, seatTransforms);
            seatCount += seatTransforms.Count;
        }

        return seatCount * trainCount;
    }

    /// <summary>
    /// From the entrance onto the station and along the vehicle to the seat (destination first, as paths are walked
    /// from their end).
    /// </summary>
    public override List<Vector3> getPathFromEntranceToSeat(Entrance entrance, Seat seat)
    {
        List<Vector3> path = new List<Vector3>();
        Vector3 entrancePosition = entrance.centerPosition;
        Vector3 intoStation = -entrance.getPathDirection();

        path.Add(seat.transform.position);
        // Next to the seat, on the side facing a point 0.5 into the station, so the guest gets on
        // from the station floor.
        path.Add(getPointBesideSeat(seat, entrancePosition + intoStation * 0.5f));
        path.Add(entrancePosition + intoStation * 0.35f);
        path.Add(entrancePosition);
        return path;
    }

    /// <summary>
    /// From the seat off the vehicle, along the station and out of the exit (destination first).
    /// </summary>
    public override List<Vector3> getPathFromSeatToExit(Seat seat, Exit exit)
    {
        List<Vector3> path = new List<Vector3>();
        Vector3 exitPosition = exit.centerPosition;
        Vector3 outOfStation = exit.getPathDirection();
        // Horizontal and at right angles to the exit direction, used to spread guests sideways.
        Vector3 sideways = Vector3.Cross(outOfStation, Vector3.up).normalized;

        // Random sideways jitter (±0.15 further out, ±0.1 closer in), so leaving guests don't all
        // walk along one line.
        path.Add(exitPosition + outOfStation * 0.55f + sideways * RandomGenerator.Range(-0.15f, 0.15f));
        path.Add(exitPosition + outOfStation * 0.25f + sideways * RandomGenerator.Range(-0.1f, 0.1f));
        path.Add(exitPosition - outOfStation * 0.35f);
        // If the seat or its transform is gone, the path starts at the station point inside the
        // exit instead.
        if (seat != null && seat.transform != null)
        {
            path.Add(getPointBesideSeat(seat, exitPosition - outOfStation * 0.5f));
        }

        return path;
    }

    // the point on the station floor next to the seat, on the side of the given station point
    private static Vector3 getPointBesideSeat(Seat seat, Vector3 stationPoint)
    {
        Vector3 seatPosition = seat.transform.position;
        // Only the horizontal offset counts. It is clamped to 0.35, so a station point 1 away
        // gives a point 0.35 from the seat toward it.
        Vector3 toStation = stationPoint - seatPosition;
        toStation.y = 0f;
        Vector3 beside = seatPosition + Vector3.ClampMagnitude(toStation, 0.35f);
        // The height is taken from the station point, which keeps the point on the station floor
        // and not at seat height.
        beside.y = stationPoint.y;
        return beside;
    }

    private Color[] getDefaultCarColors()
    {
        CoasterCarInstantiator instantiator = getVehicleInstantiator();
        if (instantiator != null)
        {
            Vehicle vehicle = instantiator.getVehicleGO(0, 1);
            CustomColors vehicleColors = vehicle != null ? vehicle.GetComponent<CustomColors>() : null;
            if (vehicleColors != null && vehicleColors.getColors() != null)
            {
                // A copy, so changing a ride's colours never changes the prefab's colours.
                return (Color[])vehicleColors.getColors().Clone();
            }
        }

        // An empty array when there is no car type or it has no colours. Saved colour arrays are
        // compared against this length.
        return new Color[0];
    }
}
