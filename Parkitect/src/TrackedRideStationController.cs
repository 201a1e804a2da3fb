using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs a station of a tracked ride (a row of connected Station segments): trains that stop in it queue up, the
/// first of them is loaded with the guests from the entrance, sent off when ready, and unloaded when it comes back.
/// </summary>
public class TrackedRideStationController : StationController
{
    /// <summary>
    /// Set before base.initialize runs, so every override below that reads trackedRide finds it in
    /// place if the base calls back into them.
    /// </summary>
    private TrackedRide trackedRide;

    /// <summary>
    /// Trains stopped in this station, in arrival order. The first one that is still waiting is the
    /// one being loaded. Not kept in blueprints.
    /// </summary>
    [SerializedReference]
    [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private List<Train> trainsInStation = new List<Train>();

    public override void initialize(Attraction attraction)
    {
        trackedRide = (TrackedRide)attraction;
        base.initialize(attraction);
    }

    public void onTrainEnteredStation(Train train)
    {
        // A train can report its arrival more than once, so it is only queued the first time.
        if (!trainsInStation.Contains(train))
        {
            trainsInStation.Add(train);
        }
    }

    /// <summary>
    /// The train being loaded or unloaded here, or null if none is in the station.
    /// </summary>
    private Train getTrainInStation()
    {
        // Runs backwards so that RemoveAt does not shift entries still to be checked. Killed
        // trains and trains no longer waiting (for example, ones already sent off) are pruned, so
        // index 0 is always a live train waiting for passengers.
        for (int i = trainsInStation.Count - 1; i >= 0; i--)
        {
            Train train = trainsInStation[i];
            if (train == null || train.hasBeenKilled || train.state != Train.State.WAITING_FOR_PASSENGERS)
            {
                trainsInStation.RemoveAt(i);
            }
        }

        return trainsInStation.Count > 0 ? trainsInStation[0] : null;
    }

    /// <summary>
    /// Index of the last station segment (in driving direction) of this station, -1 if it has none.
    /// </summary>
    public int getStationEndIndex()
    {
        if (trackedRide == null || trackedRide.Track == null)
        {
            return -1;
        }

        List<TrackSegment4> trackSegments = trackedRide.Track.trackSegments;
        for (int i = 0; i < trackSegments.Count; i++)
        {
            if (!belongsToThis(trackSegments[i]))
            {
                continue;
            }

            // A segment ends the station if the track loops onto itself, if the next segment is
            // not one of this station's, or if it is not connected onward. The first such segment
            // in list order is returned.
            int next = trackedRide.Track.getNextSegmentIndex(i);
            if (next == i || !belongsToThis(trackSegments[next]) || !trackSegments[i].isConnectedToNextSegment)
            {
                return i;
            }
        }

        return -1;
    }

    public override Vector3 getPosition()
    {
        if (trackedRide == null || trackedRide.Track == null)
        {
            return base.getPosition();
        }

        // Average of the midpoints of this station's segments. For example, midpoints at x = 0, 4
        // and 8 give x = 4. Falls back to the base position when there are none.
        Vector3 sum = Vector3.zero;
        int count = 0;
        foreach (TrackSegment4 trackSegment in trackedRide.Track.trackSegments)
        {
            if (belongsToThis(trackSegment))
            {
                sum += trackSegment.getPoint(0.5f);
                count++;
            }
        }

        return count > 0 ? sum / count : base.getPosition();
    }

    protected override bool canLetMoreGuestsIn()
    {
        Train train = getTrainInStation();
        // Besides the ride's own check, guests are only admitted while a waiting train still has a
        // free seat.
        return trackedRide.canLetMoreGuestsIn() && train != null && train.getFreeSeat() != null;
    }

    protected override void onStartRide()
    {
        Train train = getTrainInStation();
        if (train == null)
        {
            return;
        }

        // Dequeued before leaving so the next call picks the train behind it.
        trainsInStation.Remove(train);
        train.leaveStation(this);

        // from now on the first train's runs rate the ride (until it breaks down)
        if (trackedRide.startedRunningAtTime <= 0f)
        {
            trackedRide.startedRunningAtTime = Mathf.Max(Time.time, 0.001f);
        }

        trackedRide.onStartRide();
    }

    protected override void onStopRide()
    {
        // the trains stop by themselves; guests are let out once one is back (shouldLetGuestsOut)
    }

    protected override bool shouldLetGuestsOut()
    {
        Train train = getTrainInStation();
        return train != null && train.isReadyForLettingGuestsInAndOut();
    }

    /// <summary>
    /// Takes the guest to a free seat of the train in the station; guests like the front and the back of a train
    /// better than its middle.
    /// </summary>
    protected override void letGuestIn(Guest guest)
    {
        Train train = getTrainInStation();
        if (train == null)
        {
            return;
        }

        List<Seat> freeSeats = new List<Seat>();
        List<int> weights = new List<int>();
        int weightSum = 0;
        for (int i = 0; i < train.cars.Count; i++)
        {
            Car car = train.cars[i];
            // Every free seat takes the weight of its car's position in the train.
            int weight = trackedRide.carSeatSelectionProbabilityValue(i, train.cars.Count);
            foreach (Seat seat in car.seats)
            {
                if (!seat.isOccupied)
                {
                    freeSeats.Add(seat);
                    weights.Add(weight);
                    weightSum += weight;
                }
            }
        }

        if (freeSeats.Count == 0)
        {
            return;
        }

        // Weighted pick from [0, weightSum). Weights 3, 1, 3 (sum 7): 0-2 picks the first seat, 3
        // the second, 4-6 the third. If every weight is 0, pick stays 0 and the last free seat is
        // used.
        int pick = Random.Range(0, weightSum);
        Seat chosenSeat = freeSeats[freeSeats.Count - 1];
        for (int i = 0; i < freeSeats.Count; i++)
        {
            pick -= weights[i];
            if (pick < 0)
            {
                chosenSeat = freeSeats[i];
                break;
            }
        }

        WalkToSeatBehaviour walkToSeatBehaviour = guest.getBehaviour<WalkToSeatBehaviour>();
        walkToSeatBehaviour.StationController = this;
        chosenSeat.reserve();
        walkToSeatBehaviour.Seat = chosenSeat;
        guest.changeBehaviour(walkToSeatBehaviour);
    }

    /// <summary>
    /// The train lets its guests out by itself when it stops here; this only lets out those still on it.
    /// </summary>
    protected override bool letGuestsOut()
    {
        Train train = getTrainInStation();
        // With no train or no exit there is nothing to unload, so the step reports done.
        if (train == null || getExit() == null)
        {
            return true;
        }

        foreach (Car car in train.cars)
        {
            foreach (Seat seat in car.seats)
            {
                // The train is only asked to let guests out if at least one seated guest should
                // leave, and its answer is returned. Otherwise the step is done.
                if (seat.occupiedByPerson != null && seat.occupiedByPerson.shouldLeaveTrackedRide(this))
                {
                    return train.letGuestsOut(this);
                }
            }
        }

        return true;
    }

    protected override bool rideIsReadyForNewGuests()
    {
        Train train = getTrainInStation();
        // Loading starts only once the train is stopped in the station and all restraints are
        // fully open.
        return train != null && train.isReadyForLettingGuestsInAndOut() && train.restraintsOpened();
    }

    protected override bool isReadyToStart()
    {
        return getTrainInStation() != null && base.isReadyToStart();
    }

    protected override bool restraintsOpened()
    {
        Train train = getTrainInStation();
        return train != null && train.restraintsOpened();
    }

    protected override bool restraintsClosed()
    {
        Train train = getTrainInStation();
        return train != null && train.restraintsClosed();
    }

    protected override bool needsToWaitForMoreGuests()
    {
        Train train = getTrainInStation();
        // No train means there is still something to wait for.
        return train == null || train.needsToWaitForMoreGuests();
    }

    public override bool guestsAreOut()
    {
        // Guests still walking to the exit keep new guests out (see shouldLetGuestsIn).
        return !trackedRide.guestsAreWalkingToExit(getExit());
    }

    protected override bool shouldLetGuestsIn()
    {
        return guestsAreOut();
    }

    public override string getDebugInfo()
    {
        string debugInfo = base.getDebugInfo();
        debugInfo += "\nTrains in station: " + trainsInStation.Count;
        debugInfo += "\nStation end segment: " + getStationEndIndex();
        return debugInfo;
    }

    private bool belongsToThis(TrackSegment4 trackSegment)
    {
        // Only Station segments of this controller count; other stations' segments do not.
        Station station = trackSegment as Station;
        return station != null && station.stationController == this;
    }
}
