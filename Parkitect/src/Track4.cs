using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The track of a tracked ride: its segments in driving order and the trains running on it. Positions on the track
/// are segment index plus the segment's curve parameter t (2.5 is halfway along the third segment's curve); distances
/// are in track units (3 m). The track wraps around from its last segment to its first.
/// </summary>
public class Track4 : SerializedMonoBehaviour
{
    public delegate void OnAddTrackSegmentHandler(TrackSegment4 trackSegment);

    public delegate void OnRemoveTrackSegmentHandler(TrackSegment4 trackSegment);

    public event OnAddTrackSegmentHandler OnAddTrackSegment;

    public event OnRemoveTrackSegmentHandler OnRemoveTrackSegment;

    /// <summary>
    /// Driving order. Change it through addSegment and removeSegment, which renumber each segment's
    /// index and recompute connections, closedness, operation mode and spawn locations.
    /// </summary>
    [SerializedReference]
    public List<TrackSegment4> trackSegments = new List<TrackSegment4>();

    /// <summary>
    /// A train's list position is its trainNumber; addTrain and removeTrain renumber after every
    /// change.
    /// </summary>
    [System.NonSerialized]
    public List<Train> trains = new List<Train>();

    public TrackedRide TrackedRide { get; set; }

    public bool isClosedTrack { get; private set; }

    private List<TrainSpawnLocation> trainSpawnLocations;

    // distance between a train's front and the end of the station it stops in
    private const float stationStopDistance = 0.05f;

    /// <summary>
    /// Where trains are put when the ride opens, in track order: at the end of every station (and, in block sectioned
    /// mode, of every block section), plus behind the stations as the ride's settings allow.
    /// </summary>
    public List<TrainSpawnLocation> TrainSpawnLocations
    {
        get
        {
            // Built lazily and cached. Every change it depends on (segments, closedness, station
            // controllers, car type) sets the field back to null.
            if (trainSpawnLocations == null)
            {
                trainSpawnLocations = calculateTrainSpawnLocations();
            }

            return trainSpawnLocations;
        }
    }

    public override void Initialize()
    {
        base.Initialize();

        // the track and its segments move with their ride (the builder moves a ride's ghost with the mouse)
        if (TrackedRide != null)
        {
            transform.parent = TrackedRide.transform;
        }
    }

    /// <summary>
    /// Adds a segment at the given index (at the end if none is given): it continues from the segment before it
    /// (unless it already has its shape), snaps onto the one after it, and becomes a child of the track.
    /// </summary>
    public void addSegment(TrackSegment4 trackSegment, int index = -1)
    {
        // A negative index (the default) or one past the end appends.
        if (index < 0 || index > trackSegments.Count)
        {
            index = trackSegments.Count;
        }

        TrackSegment4 previousSegment = index > 0 ? trackSegments[index - 1] : null;
        // Appending (index == Count) picks segment 0 here, so a new last segment snaps onto the
        // first and can close the circuit. Inserting picks the segment now at index, which moves
        // one place up.
        TrackSegment4 nextSegment = trackSegments.Count > 0 ? trackSegments[index % trackSegments.Count] : null;

        // Must come first: getPoint reads the mesh generator and the length calculation reads the
        // lane count, both taken from the track's ride.
        trackSegment.setTrack(this);
        if (!trackSegment.isInitiated)
        {
            // A segment that already has curves starts its own frame instead of continuing the
            // previous segment's.
            trackSegment.initiateFromPreviousSegment(trackSegment.curves.Count == 0 ? previousSegment : null);
        }

        if (nextSegment != null)
        {
            trackSegment.autoSnap(nextSegment);
        }

        // After snapping, since snapping moves the end point and drops the cached lengths.
        trackSegment.calculateLengthAndNormals(previousSegment);

        trackSegments.Insert(index, trackSegment);
        trackSegment.transform.parent = transform;
        // Renumbers and reconnects before the segment is told it was added, so its index and
        // connection flags are current by then.
        onSegmentsChanged();
        trackSegment.onAddedToTrack();

        if (OnAddTrackSegment != null)
        {
            OnAddTrackSegment(trackSegment);
        }
    }

    public void removeSegment(int index)
    {
        if (index < 0 || index >= trackSegments.Count)
        {
            return;
        }

        TrackSegment4 trackSegment = trackSegments[index];
        // Only taken out of the list; the segment's object is not killed here.
        trackSegments.RemoveAt(index);
        onSegmentsChanged();
        trackSegment.onRemovedFromTrack();

        if (OnRemoveTrackSegment != null)
        {
            OnRemoveTrackSegment(trackSegment);
        }
    }

    /// <summary>
    /// Works out again which segments connect to each other and whether the track is a closed circuit.
    /// </summary>
    public void recalculateIsClosedTrack()
    {
        updateConnections();
        // A single segment never counts as closed, even if its end meets its own start.
        bool closed = trackSegments.Count > 1;
        foreach (TrackSegment4 trackSegment in trackSegments)
        {
            if (!trackSegment.isConnectedToNextSegment)
            {
                closed = false;
                break;
            }
        }

        isClosedTrack = closed;
        updateOperationMode();
        trainSpawnLocations = null;
    }

    public int getNextSegmentIndex(int index)
    {
        // Empty track: 0, which is not a valid index.
        if (trackSegments.Count == 0)
        {
            return 0;
        }

        return (index + 1) % trackSegments.Count;
    }

    /// <summary>
    /// The length from the start of one segment to the end of another, going forward along the track.
    /// </summary>
    public float getDistanceBetween(int startIndex, int endIndex)
    {
        int count = trackSegments.Count;
        if (count == 0)
        {
            return 0f;
        }

        startIndex = wrapIndex(startIndex);
        endIndex = wrapIndex(endIndex);
        float distance = 0f;
        int index = startIndex;
        for (int i = 0; i < count; i++)
        {
            distance += trackSegments[index].getLength();
            if (index == endIndex)
            {
                break;
            }

            index = (index + 1) % count;
        }

        return distance;
    }

    /// <summary>
    /// The track position the given distance ahead of (or, negative, behind) the given position, in the given lane.
    /// </summary>
    public float getTForDistance(float position, float distance, int lane = 0)
    {
        int count = trackSegments.Count;
        if (count == 0)
        {
            return position;
        }

        int index = Mathf.FloorToInt(position);
        float t = Mathf.Clamp01(position - index);
        index = wrapIndex(index);

        float segmentDistance = trackSegments[index].getDistanceForT(t, lane) + distance;
        // Each pass moves one segment. The bound stops distances of more than about four laps from
        // looping forever; the remainder is then clamped into the current segment. Going forward
        // stops at a zero-length segment.
        for (int i = 0; i < count * 4 + 4; i++)
        {
            float length = trackSegments[index].getLength(lane);
            if (segmentDistance < 0f)
            {
                index = wrapIndex(index - 1);
                segmentDistance += trackSegments[index].getLength(lane);
            }
            else if (segmentDistance >= length && length > 0f)
            {
                segmentDistance -= length;
                index = (index + 1) % count;
            }
            else
            {
                break;
            }
        }

        float length2 = trackSegments[index].getLength(lane);
        segmentDistance = Mathf.Clamp(segmentDistance, 0f, length2);
        float newT = length2 > 0f ? trackSegments[index].getTForDistance(segmentDistance, lane) : 0f;
        // Kept below index + 1 so that flooring the result gives this segment and not the start of
        // the next.
        return index + Mathf.Min(newT, 0.99999f);
    }

    public Vector3 getPoint(float position, int lane = 0)
    {
        float t;
        TrackSegment4 trackSegment = getSegmentAt(position, out t);
        return trackSegment != null ? trackSegment.getPoint(t, lane) : transform.position;
    }

    public Vector3 getTangentPoint(float position)
    {
        float t;
        TrackSegment4 trackSegment = getSegmentAt(position, out t);
        return trackSegment != null ? trackSegment.getTangentPoint(t) : Vector3.forward;
    }

    /// <summary>
    /// The track normal (pointing away from the riders, i.e. down on an upright track) including its banking.
    /// </summary>
    public Vector3 getNormalPoint(float position)
    {
        float t;
        TrackSegment4 trackSegment = getSegmentAt(position, out t);
        return trackSegment != null ? trackSegment.getNormal(t) : Vector3.down;
    }

    public void addTrain(Train train)
    {
        if (!trains.Contains(train))
        {
            trains.Add(train);
        }

        numberTrains();
    }

    public void removeTrain(Train train)
    {
        trains.Remove(train);
        numberTrains();
    }

    /// <summary>
    /// The train in front of the given one (trains keep their order: train 0 runs in front, the others behind it).
    /// </summary>
    public Train getTrainAhead(int trainNumber)
    {
        int count = trains.Count;
        if (count == 0)
        {
            return null;
        }

        // Wraps, so the train ahead of train 0 is the last train. Example with 3 trains: number 0
        // gives trains[2], and number 2 gives trains[1].
        return trains[((trainNumber - 1) % count + count) % count];
    }

    /// <summary>
    /// Puts the train at the spawn location for its number: train 0 in the first station, the others behind it.
    /// </summary>
    public void setTrainToStartingPosition(Train train)
    {
        List<TrainSpawnLocation> spawnLocations = TrainSpawnLocations;
        float position;
        if (spawnLocations.Count == 0)
        {
            // With no spawn locations, the train's front goes one train length past the track
            // start.
            position = getTForDistance(0f, getTrainLength(train.cars.Count > 0 ? train.cars.Count : getTrainLength()));
        }
        else
        {
            int firstStation = 0;
            for (int i = 0; i < spawnLocations.Count; i++)
            {
                int segmentIndex = spawnLocations[i].trackSegmentIndex;
                TrackSegment4 segment = trackSegments[segmentIndex];
                // The first location that ends a station row. It sits on a station segment that is
                // not followed by a connected station, and it is the last location on that
                // segment, because locations behind a station can share its index.
                bool stationEnd = segment is Station
                    && !(segment.isConnectedToNextSegment && trackSegments[getNextSegmentIndex(segmentIndex)] is Station)
                    && (i == spawnLocations.Count - 1 || spawnLocations[i + 1].trackSegmentIndex != segmentIndex);
                if (stationEnd)
                {
                    firstStation = i;
                    break;
                }
            }

            int count = spawnLocations.Count;
            // Train n takes the location n places before that one, wrapping. Example with 5
            // locations and the station at 2: train 1 gets 1, and train 3 gets 4.
            position = spawnLocations[((firstStation - train.trainNumber) % count + count) % count].trackPosition;
        }

        train.currentTrackPosition = position;
        train.setToPosition(position);
    }

    public int calculateMaxTrainCount()
    {
        int spawnLocations = TrainSpawnLocations.Count;
        if (TrackedRide != null && TrackedRide.operationMode == TrackedRide.OperationMode.BLOCK_SECTIONED_MODE)
        {
            // one block section has to stay free for the trains to move on
            return Mathf.Max(1, spawnLocations - 1);
        }

        // At least 1, even with no spawn locations.
        return Mathf.Max(1, spawnLocations);
    }

    /// <summary>
    /// The most cars of the ride's car type that fit into its shortest station.
    /// </summary>
    public int calculateMaxTrainLength()
    {
        CoasterCarInstantiator instantiator = TrackedRide != null ? TrackedRide.getVehicleInstantiator() : null;
        if (instantiator == null)
        {
            return 1;
        }

        float shortestStation = float.MaxValue;
        foreach (List<Station> stationGroup in getStationGroups())
        {
            float length = 0f;
            foreach (Station station in stationGroup)
            {
                length += station.getLength();
            }

            shortestStation = Mathf.Min(shortestStation, length);
        }

        // No stations, so nothing limits the train length.
        if (shortestStation == float.MaxValue)
        {
            return instantiator.maxTrainLength;
        }

        // A train stops stationStopDistance plus the ride's offset before the station end, so that
        // length is not available.
        float available = shortestStation - stationStopDistance - TrackedRide.stationStopPositionOffset;
        // The largest count that fits. 1 is returned even if a single car doesn't fit.
        for (int carCount = instantiator.maxTrainLength; carCount > 1; carCount--)
        {
            if (getTrainLength(carCount) <= available)
            {
                return carCount;
            }
        }

        return 1;
    }

    /// <summary>
    /// Gives every row of connected stations one station controller of the ride (keeping the ones they have),
    /// and removes the controllers of stations that are gone.
    /// </summary>
    public void assignStationControllers()
    {
        if (TrackedRide == null)
        {
            return;
        }

        List<StationController> used = new List<StationController>();
        foreach (List<Station> stationGroup in getStationGroups())
        {
            TrackedRideStationController stationController = null;
            foreach (Station station in stationGroup)
            {
                // A controller is kept only if no earlier row took it and the ride still owns it.
                // Rows that were split therefore each end up with their own controller.
                if (station.stationController != null && !used.Contains(station.stationController) && TrackedRide.getStationControllers().Contains(station.stationController))
                {
                    stationController = station.stationController;
                    break;
                }
            }

            if (stationController == null)
            {
                stationController = (TrackedRideStationController)TrackedRide.getNewStationControllerInstance();
                TrackedRide.addStationController(stationController);
            }

            used.Add(stationController);
            foreach (Station station in stationGroup)
            {
                station.stationController = stationController;
            }
        }

        // Walks a copy, since the loop removes controllers from the ride.
        List<StationController> stationControllers = new List<StationController>(TrackedRide.getStationControllers());
        foreach (StationController stationController in stationControllers)
        {
            if (!used.Contains(stationController))
            {
                stationController.cleanup();
                TrackedRide.removeStationController(stationController);
            }
        }

        trainSpawnLocations = null;
        TrackedRide.assignEntrancesAndExistsToStationControllers();
    }

    /// <summary>
    /// The ride's car type changed: spawn locations and train sizes follow the new cars.
    /// </summary>
    public void onCarTypeChanged()
    {
        trainSpawnLocations = null;
        if (TrackedRide == null)
        {
            return;
        }

        CoasterCarInstantiator instantiator = TrackedRide.getVehicleInstantiator();
        if (instantiator != null)
        {
            // The upper bound never drops below minTrainLength, even if the shortest station is
            // too short for it.
            TrackedRide.trainLength = Mathf.Clamp(TrackedRide.trainLength, instantiator.minTrainLength, Mathf.Max(instantiator.minTrainLength, calculateMaxTrainLength()));
        }

        TrackedRide.trainCount = Mathf.Min(TrackedRide.trainCount, calculateMaxTrainCount());
        TrackedRide.triggerOnTrainSettingsMightHaveChanged();
    }

    public void triggerFindHeadChoppers()
    {
        foreach (TrackSegment4 trackSegment in trackSegments)
        {
            trackSegment.findHeadChoppers();
        }
    }

    public override SerializedMonoBehaviour getRootObject()
    {
        if (TrackedRide != null)
        {
            return TrackedRide;
        }

        return base.getRootObject();
    }

    public override void retrieveObjectsBelongingToThis(List<SerializedMonoBehaviour> objectsBelongingToThis)
    {
        base.retrieveObjectsBelongingToThis(objectsBelongingToThis);
        foreach (TrackSegment4 trackSegment in trackSegments)
        {
            if (trackSegment != null)
            {
                trackSegment.retrieveObjectsBelongingToThis(objectsBelongingToThis);
            }
        }
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);

        // Read now, while the header is at hand; the handler runs once all references are
        // resolved.
        bool recalculateBinormals = context.header != null && context.header.savegameVersion < 17;
        Deserializer.Instance.addAfterDeserializationHandler(delegate
        {
            onDeserialized(recalculateBinormals);
        });
    }

    protected override void onKill()
    {
        base.onKill();

        // Walks copies, so the lists may change while their objects are killed.
        foreach (Train train in new List<Train>(trains))
        {
            train.Kill();
        }

        trains.Clear();

        foreach (TrackSegment4 trackSegment in new List<TrackSegment4>(trackSegments))
        {
            if (trackSegment != null)
            {
                trackSegment.Kill();
            }
        }
    }

    // the loaded segments get their track, lengths and connections (references are resolved by now)
    private void onDeserialized(bool recalculateBinormals)
    {
        // Entries that came back null are dropped before indices are assigned.
        trackSegments.RemoveAll(trackSegment => trackSegment == null);
        if (TrackedRide == null)
        {
            return;
        }

        TrackSegment4 previousSegment = null;
        foreach (TrackSegment4 trackSegment in trackSegments)
        {
            trackSegment.setTrack(this);
            trackSegment.transform.parent = transform;
            if (recalculateBinormals)
            {
                // Recalculates the start binormal, then the lengths and normals.
                trackSegment.upgradeSavegameRecalculateBinormal(previousSegment);
            }
            else
            {
                trackSegment.calculateLengthAndNormals(previousSegment);
            }

            previousSegment = trackSegment;
        }

        onSegmentsChanged();
    }

    private void onSegmentsChanged()
    {
        for (int i = 0; i < trackSegments.Count; i++)
        {
            trackSegments[i].index = i;
        }

        recalculateIsClosedTrack();
        if (TrackedRide != null)
        {
            TrackedRide.maintenanceCostDirty = true;
        }
    }

    private void updateConnections()
    {
        int count = trackSegments.Count;
        for (int i = 0; i < count; i++)
        {
            TrackSegment4 trackSegment = trackSegments[i];
            TrackSegment4 nextSegment = trackSegments[(i + 1) % count];
            // A single segment never counts as connected to itself. The last segment is checked
            // against the first, so both flags also describe the wrap.
            bool connected = count > 1 && trackSegment.isConnectedTo(nextSegment);
            trackSegment.isConnectedToNextSegment = connected;
            nextSegment.isConnectedToPreviousSegment = connected;
        }
    }

    // block sections (and so the block sectioned mode) are there as soon as a segment requires them
    private void updateOperationMode()
    {
        if (TrackedRide == null)
        {
            return;
        }

        bool blockSectioned = false;
        foreach (TrackSegment4 trackSegment in trackSegments)
        {
            if (trackSegment.enforcesBlockSectionedMode())
            {
                blockSectioned = true;
                break;
            }
        }

        TrackedRide.operationMode = blockSectioned ? TrackedRide.OperationMode.BLOCK_SECTIONED_MODE : TrackedRide.OperationMode.CONTINUOUS_CIRCUIT_MODE;
    }

    // rows of stations connected to each other, in track order (a row may run over the end of a closed track)
    private List<List<Station>> getStationGroups()
    {
        List<List<Station>> groups = new List<List<Station>>();
        List<Station> currentGroup = null;
        for (int i = 0; i < trackSegments.Count; i++)
        {
            Station station = trackSegments[i] as Station;
            if (station == null)
            {
                currentGroup = null;
                continue;
            }

            // i - 1 is only read while a row is open, so never at i = 0.
            if (currentGroup == null || !trackSegments[i - 1].isConnectedToNextSegment)
            {
                currentGroup = new List<Station>();
                groups.Add(currentGroup);
            }

            currentGroup.Add(station);
        }

        // A row running over the end of a closed track is found as two rows. It is joined into one
        // at the front, with the last row's stations first. A single group is never joined with
        // itself.
        if (groups.Count > 1 && trackSegments[0] is Station && trackSegments[trackSegments.Count - 1] is Station && trackSegments[trackSegments.Count - 1].isConnectedToNextSegment)
        {
            List<Station> lastGroup = groups[groups.Count - 1];
            groups.RemoveAt(groups.Count - 1);
            lastGroup.AddRange(groups[0]);
            groups[0] = lastGroup;
        }

        return groups;
    }

    private List<TrainSpawnLocation> calculateTrainSpawnLocations()
    {
        List<TrainSpawnLocation> locations = new List<TrainSpawnLocation>();
        int count = trackSegments.Count;
        if (count == 0 || TrackedRide == null)
        {
            return locations;
        }

        // Distance from the segment end back to where the train's front stands when it stops; each
        // spawn position lies this far before its segment's end.
        float frontOffset = stationStopDistance + TrackedRide.stationStopPositionOffset + getFrontCarOffset();
        for (int i = 0; i < count; i++)
        {
            TrackSegment4 trackSegment = trackSegments[i];
            if (!trackSegment.isSpawnSegment())
            {
                continue;
            }

            // only the last one of a row of spawn segments of the same kind
            TrackSegment4 nextSegment = trackSegments[(i + 1) % count];
            // Station and non-station rows stay apart even when connected. Example: three
            // connected stations give one location, at the end of the third.
            bool rowContinues = count > 1 && trackSegment.isConnectedToNextSegment && nextSegment.isSpawnSegment() && (nextSegment is Station) == (trackSegment is Station);
            if (!rowContinues)
            {
                locations.Add(new TrainSpawnLocation(i, getTForDistance(i + 1, -frontOffset)));
            }
        }

        // Only closed circuits in continuous mode get locations behind the station.
        if (TrackedRide.operationMode == TrackedRide.OperationMode.CONTINUOUS_CIRCUIT_MODE && locations.Count > 0 && isClosedTrack)
        {
            addSpawnLocationsBehindStation(locations);
        }

        return locations;
    }

    // more trains may wait one behind the other on the track before the first station, on the part of the track the
    // ride allows for it
    private void addSpawnLocationsBehindStation(List<TrainSpawnLocation> locations)
    {
        // Leaves 0.1 of space between waiting trains.
        float trainLength = getTrainLength(getTrainLength()) + 0.1f;
        float totalLength = getDistanceBetween(0, trackSegments.Count - 1);
        // Example: track length 60, share 0.25, train length 7.1 gives floor(15 / 7.1) = 2 extra
        // trains.
        int extraTrains = Mathf.FloorToInt(totalLength * TrackedRide.trackLengthPercentageUsedForTrainSpawns / trainLength);
        if (extraTrains <= 0)
        {
            return;
        }

        // Starts from the first location in track order and steps back one train length per train.
        TrainSpawnLocation firstStation = locations[0];
        float position = firstStation.trackPosition;
        List<TrainSpawnLocation> behind = new List<TrainSpawnLocation>();
        for (int i = 0; i < extraTrains; i++)
        {
            position = getTForDistance(position, -trainLength);
            // a train that doesn't drive itself moves up from its place only where the station's tyres push it
            if (!TrackedRide.isPowered && !(trackSegments[(int)position] is Station))
            {
                break;
            }

            // Inserted at the front, so this list runs in track order.
            behind.Insert(0, new TrainSpawnLocation((int)position, position));
        }

        foreach (TrainSpawnLocation location in behind)
        {
            int insertAt = 0;
            // Inserted by track position so the list stays in track order. Places that wrapped
            // behind the track start go at the end.
            while (insertAt < locations.Count && locations[insertAt].trackPosition < location.trackPosition)
            {
                insertAt++;
            }

            locations.Insert(insertAt, location);
        }
    }

    private int getTrainLength()
    {
        return TrackedRide != null ? Mathf.Max(1, TrackedRide.trainLength) : 1;
    }

    // length along the track of a train of the given number of cars of the ride's car type
    private float getTrainLength(int carCount)
    {
        CoasterCarInstantiator instantiator = TrackedRide != null ? TrackedRide.getVehicleInstantiator() : null;
        if (instantiator == null)
        {
            return 0f;
        }

        float length = 0f;
        for (int i = 0; i < carCount; i++)
        {
            // Each car is requested with its place and the train length, since the front car and
            // the others can differ.
            Car car = instantiator.getVehicleGO(i, carCount) as Car;
            if (car != null)
            {
                length += car.lengthAxis + car.offsetFront + car.offsetBack;
            }
        }

        return length;
    }

    private float getFrontCarOffset()
    {
        CoasterCarInstantiator instantiator = TrackedRide.getVehicleInstantiator();
        Car car = instantiator != null ? instantiator.getVehicleGO(0, getTrainLength()) as Car : null;
        // Offset of the car at the front of the train.
        return car != null ? car.offsetFront : 0f;
    }

    private void numberTrains()
    {
        for (int i = 0; i < trains.Count; i++)
        {
            trains[i].trainNumber = i;
        }
    }

    private int wrapIndex(int index)
    {
        int count = trackSegments.Count;
        // The double modulo keeps negative indices in range: -1 with 5 segments gives 4. It
        // divides by zero on an empty track, so callers check for that first.
        return ((index % count) + count) % count;
    }

    private TrackSegment4 getSegmentAt(float position, out float t)
    {
        t = 0f;
        if (trackSegments.Count == 0)
        {
            return null;
        }

        // Negative positions wrap too: -0.25 on 4 segments is segment 3 at t 0.75.
        int index = Mathf.FloorToInt(position);
        t = Mathf.Clamp01(position - index);
        return trackSegments[wrapIndex(index)];
    }
}
