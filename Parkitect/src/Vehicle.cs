using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A vehicle of a ride that guests sit in (a car of a train, a boat): its seats, its restraints and the space it takes
/// up in front of and behind its origin. Selecting it selects its ride.
/// </summary>
public abstract class Vehicle : SerializedMonoBehaviour
{
    [Tooltip("Length of the vehicle in front of its origin")]
    public float offsetFront;

    [Tooltip("Length of the vehicle behind its origin (behind its back axis, for cars)")]
    public float offsetBack;

    [Serialized]
    [DontSerializeIn(SerializationContext.Context.Blueprint)]
    [DontInstantiateNewWhenDeserializing]
    public Seats seats = new Seats();

    public CustomColors customColors { get; private set; }

    protected RestraintController[] restraintControllers = new RestraintController[0];

    protected abstract int getCarIndex();

    protected abstract int getTrainIndex();

    protected abstract VehicleRide getAttraction();

    protected override void Awake()
    {
        base.Awake();
        // Seats are set up in Awake so that Initialize can apply the car type's seat
        // configurations to them.
        seats.initialize(transform, true);
        customColors = GetComponent<CustomColors>();
        // Includes inactive children, so restraints that are hidden at the moment are still opened
        // and closed.
        restraintControllers = GetComponentsInChildren<RestraintController>(true);
    }

    public override void Initialize()
    {
        base.Initialize();

        VehicleRide vehicleRide = getAttraction();
        if (vehicleRide != null)
        {
            CoasterCarInstantiator instantiator = vehicleRide.getVehicleInstantiator();
            if (instantiator != null)
            {
                seats.applySeatConfigurations(instantiator.seatConfigurations);
            }

            // Only new vehicles take the ride's colours; deserialized ones keep their saved
            // colours. The array is cloned so that painting this vehicle never changes the ride's
            // carColors.
            if (!isDeserialized && customColors != null && vehicleRide.carColors != null && vehicleRide.carColors.Length > 0)
            {
                customColors.setColors((Color[])vehicleRide.carColors.Clone());
            }
        }
    }

    public virtual bool isReadyForLettingGuestsInAndOut()
    {
        return true;
    }

    public Seat getFreeSeat()
    {
        return seats.getFreeSeat();
    }

    /// <summary>
    /// How full the vehicle is (0..1); an empty one without seats counts as full.
    /// </summary>
    public float getFillAmountPercentage()
    {
        if (seats.Count == 0)
        {
            return 1f;
        }

        // Example: 3 of 4 seats taken gives 0.75.
        return (float)seats.getOccupiedCount() / seats.Count;
    }

    /// <summary>
    /// Sends the guests that want to get off at this station to its exit and frees their seats.
    /// </summary>
    public void removePassengers(StationController stationController)
    {
        foreach (Seat seat in seats)
        {
            Person person = seat.occupiedByPerson;
            if (person == null)
            {
                // reserved by someone still on the way to it
                seat.beFreed();
                continue;
            }

            // Guests who stay on keep their seats.
            if (!person.shouldLeaveTrackedRide(stationController))
            {
                continue;
            }

            seat.beFreed();
            // The seat is freed first in any case. Only guests still in OnAttractionBehaviour are
            // sent to the exit; others just lose their seat.
            if (!(person.currentBehaviour is OnAttractionBehaviour))
            {
                continue;
            }

            WalkToAttractionExitBehaviour walkToAttractionExitBehaviour = person.getBehaviour<WalkToAttractionExitBehaviour>();
            walkToAttractionExitBehaviour.stationController = stationController;
            walkToAttractionExitBehaviour.fromSeat = seat;
            // stationController and fromSeat are set before the change, so the exit behaviour has
            // them when it starts.
            person.changeBehaviour(walkToAttractionExitBehaviour);
        }
    }

    public void setRestraintsClosed()
    {
        foreach (RestraintController restraintController in restraintControllers)
        {
            restraintController.setClosed();
        }
    }

    /// <summary>
    /// Whether all restraints are closed; starts closing those that aren't.
    /// </summary>
    public bool restraintsClosed()
    {
        // Checks every controller rather than stopping at the first open one. No restraints counts
        // as closed.
        bool closed = true;
        foreach (RestraintController restraintController in restraintControllers)
        {
            if (!restraintController.isClosed())
            {
                closed = false;
            }
        }

        return closed;
    }

    /// <summary>
    /// Whether all restraints are open; starts opening those that aren't.
    /// </summary>
    public bool restraintsOpened()
    {
        // No restraints counts as open.
        bool opened = true;
        foreach (RestraintController restraintController in restraintControllers)
        {
            if (!restraintController.isOpen())
            {
                opened = false;
            }
        }

        return opened;
    }

    public bool restraintsOpeningOrClosing()
    {
        foreach (RestraintController restraintController in restraintControllers)
        {
            if (restraintController.isOpeningOrClosing())
            {
                // Returns true if any restraint is moving; no restraints gives false.
                return true;
            }
        }

        return false;
    }

    public override SerializedMonoBehaviour getRootObject()
    {
        VehicleRide vehicleRide = getAttraction();
        if (vehicleRide != null)
        {
            return vehicleRide;
        }

        return base.getRootObject();
    }

    public override bool canBeSelected()
    {
        VehicleRide vehicleRide = getAttraction();
        return vehicleRide != null && vehicleRide.canBeSelected();
    }

    public override void onOpenInfoWindow()
    {
        VehicleRide vehicleRide = getAttraction();
        if (vehicleRide != null)
        {
            vehicleRide.onOpenInfoWindow();
        }
    }

    public override string getDescription()
    {
        VehicleRide vehicleRide = getAttraction();
        if (vehicleRide == null)
        {
            return base.getDescription();
        }

        // Train and car indices are 0-based and shown 1-based.
        return I18N.GetString("{0}, vehicle {1}, car {2}", vehicleRide.getCustomizedName(), getTrainIndex() + 1, getCarIndex() + 1);
    }

    protected override void onKill()
    {
        base.onKill();

        // The happy bot is removed before the seat itself is killed.
        foreach (Seat seat in seats)
        {
            seat.removeHappyBot();
            seat.kill();
        }
    }
}
