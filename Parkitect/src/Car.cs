using UnityEngine;

/// <summary>
/// A car of a train on a track. Its front axis sits at currentTrackPosition and its back axis lengthAxis behind it
/// (track positions: segment index plus the segment's t); the train repositions its cars one after the other every
/// tick, each one coupled behind the one before. A car pulls its train with the gravity along the track where it
/// is, and tells the track segments when it enters and leaves them.
/// </summary>
public class Car : Vehicle
{
    [Tooltip("Distance between the front and the back axis")]
    public float lengthAxis;

    [Tooltip("Marks the back axis on the model")]
    public Transform backAxisMarker;

    [System.NonSerialized]
    public Track4 track;

    [System.NonSerialized]
    public float currentTrackPosition;

    [System.NonSerialized]
    public float currentBackTrackPosition;

    [System.NonSerialized]
    public bool derailed;

    public Train train { get; private set; }

    public int carNumber { get; private set; }

    public Renderer meshRenderer { get; private set; }

    protected Vector3 currentFrontNormal = Vector3.down;

    private int currentLane;

    private bool hasBeenPositioned;

    protected override void Awake()
    {
        base.Awake();

        meshRenderer = GetComponentInChildren<Renderer>();
        if (meshRenderer == null)
        {
            meshRenderer = gameObject.AddComponent<MeshRenderer>();
        }

        // When no length is set, it is derived from the marker's local z. For example, a marker at
        // z = -2.5 gives 2.5.
        if (lengthAxis <= 0f && backAxisMarker != null)
        {
            lengthAxis = Mathf.Abs(transform.InverseTransformPoint(backAxisMarker.position).z);
        }
    }

    public void onAddToTrain(Train train, int carNumber)
    {
        this.train = train;
        this.carNumber = carNumber;
    }

    /// <summary>
    /// Puts the car on the track: its front axis at the given position if it's the first car, otherwise coupled
    /// behind the previous car (position is then that car's back axis).
    /// </summary>
    public virtual void reposition(float deltaTime, float position, int lane = 0, Car previousCar = null)
    {
        // The integer part of a track position is the segment index; it is kept to detect
        // crossings after moving.
        int previousFrontSegment = (int)currentTrackPosition;
        int previousBackSegment = (int)currentBackTrackPosition;

        if (previousCar != null)
        {
            // The gap between the coupled axes is previousCar.offsetBack + offsetFront, measured
            // back along the lane.
            position = track.getTForDistance(position, -(previousCar.offsetBack + offsetFront), lane);
        }

        currentLane = lane;
        currentTrackPosition = position;
        currentBackTrackPosition = track.getTForDistance(position, -lengthAxis, lane);
        currentFrontNormal = track.getNormalPoint(currentTrackPosition);

        if (repositionAxisDuringCarRepositioningStep())
        {
            onRepositionAxis(deltaTime, currentTrackPosition, currentBackTrackPosition);
        }

        // The first placement reports nothing, since the earlier positions were never on the
        // track.
        if (hasBeenPositioned && train != null)
        {
            notifyTrackSegments(previousFrontSegment, previousBackSegment);
        }

        hasBeenPositioned = true;
    }

    /// <summary>
    /// Places the car at its front axis, facing from its back axis to its front axis, upright against the track normal.
    /// </summary>
    protected void onRepositionAxis(float deltaTime, float frontPosition, float backPosition)
    {
        Vector3 front = track.getPoint(frontPosition, currentLane);
        Vector3 back = track.getPoint(backPosition, currentLane);
        Vector3 forward = front - back;
        // Front and back can coincide (for example, lengthAxis 0), and LookRotation needs a
        // non-zero direction.
        if (forward.sqrMagnitude < 0.000001f)
        {
            forward = track.getTangentPoint(frontPosition);
        }

        transform.position = front;
        // Up is the opposite of the track normal.
        transform.rotation = Quaternion.LookRotation(forward, -currentFrontNormal);
    }

    /// <summary>
    /// Whether reposition() places the car itself; cars that swing around first place it later themselves.
    /// </summary>
    protected virtual bool repositionAxisDuringCarRepositioningStep()
    {
        return true;
    }

    /// <summary>
    /// The acceleration (m/s²) gravity gives the car along the track.
    /// </summary>
    public float calculateForce(Train train)
    {
        // Averages the tangents at both axes. For example, gravity 9.81 on a 30° descent
        // (tangent.y -0.5) gives +4.9.
        Vector3 tangent = (track.getTangentPoint(currentTrackPosition) + track.getTangentPoint(currentBackTrackPosition)).normalized;
        return -track.TrackedRide.gravity * tangent.y;
    }

    /// <summary>
    /// The acceleration that the track segment under the car forces onto the train (lifts, launches, station and
    /// block brake tyres), 0 if none.
    /// </summary>
    public float getTrackAcceleration()
    {
        int segmentIndex = (int)currentTrackPosition;
        if (train == null || segmentIndex < 0 || segmentIndex >= track.trackSegments.Count)
        {
            return 0f;
        }

        return track.trackSegments[segmentIndex].getAcceleration(train);
    }

    public virtual void onDerail()
    {
        if (derailed)
        {
            return;
        }

        derailed = true;
        // A wreck is left out of saves.
        dontSerialize = true;
        foreach (Seat seat in seats)
        {
            seat.removeHappyBot();
        }

        // the wreck is cleared away after a while
        DelayedExecution.add(gameObject, Kill, 20f);
    }

    protected override int getCarIndex()
    {
        return carNumber;
    }

    protected override int getTrainIndex()
    {
        return train != null ? train.trainNumber : 0;
    }

    protected override VehicleRide getAttraction()
    {
        return track != null ? track.TrackedRide : null;
    }

    // the front axis entering a segment and the back axis leaving one are what brakes, launches etc. react to
    private void notifyTrackSegments(int previousFrontSegment, int previousBackSegment)
    {
        int frontSegment = (int)currentTrackPosition;
        if (frontSegment != previousFrontSegment && frontSegment >= 0 && frontSegment < track.trackSegments.Count)
        {
            track.trackSegments[frontSegment].onCarEnters(train, carNumber);
        }

        int backSegment = (int)currentBackTrackPosition;
        // Reports leaving the segment the back axis left behind. If more than one segment is
        // crossed in one call, only the newest front segment and the previous back segment are
        // reported.
        if (backSegment != previousBackSegment && previousBackSegment >= 0 && previousBackSegment < track.trackSegments.Count)
        {
            track.trackSegments[previousBackSegment].onCarLeaves(train, carNumber);
        }
    }
}
