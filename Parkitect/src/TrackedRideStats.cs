using UnityEngine;

/// <summary>
/// The measurements of one test run of a tracked ride, taken by its first train from leaving the first station until
/// it is back (Train.tick fills them in), and the excitement, intensity and nausea ratings worked out from them and the
/// ride's rating settings. Velocities in m/s, distances and heights in metres, times in seconds, forces in G.
/// </summary>
public class TrackedRideStats : SerializedRawObject
{
    // results, saved with the ride

    [Serialized] public float ratingExcitement;
    [Serialized] public float ratingIntensity;
    [Serialized] public float ratingNausea;

    [Serialized] public float time;
    [Serialized] public float maxVelocity;
    [Serialized] public float maxVelocityT;
    [Serialized] public float averageVelocity;
    [Serialized] public float minVertG;
    [Serialized] public float maxVertG;
    [Serialized] public float minLatG;
    [Serialized] public float maxLatG;
    [Serialized] public float minLongG;
    [Serialized] public float maxLongG;
    [Serialized] public int drops;
    [Serialized] public float biggestDrop;
    [Serialized] public float biggestDropStartT;
    [Serialized] public float totalDropHeight;
    [Serialized] public int inversions;
    [Serialized] public int headChoppers;
    [Serialized] public float airTime;
    [Serialized] public float maxSegmentAirtime;
    [Serialized] public int directionChanges;
    [Serialized] public int nauseatingDirectionChanges;
    [Serialized] public float latGTime;
    [Serialized] public int undergroundOvergroundChanges;
    [Serialized] public float rideLengthDistance;
    [Serialized] public float rideLengthDistanceUnderground;
    [Serialized] public float rideCoveredPercentage;

    // state of the measuring run

    public float velocitySum;
    public int measurementsCount;
    public float latGMeasurementsSum;
    public int latGMeasurementsCount;
    public bool isInverted;
    public bool isDropping;
    public float currentDropStartT;
    public float currentDropStartHeight;
    public bool isInHeadChopper;
    public bool isZeroG;
    public float currentSegmentAirtime;
    public float currentSegmentMaxG;
    public float currentSegmentMaxVelocity;
    public int currentTrackSegmentIndex = -1;
    public float previousDirectionLatG;
    public float previousDirectionChangeTime;
    public bool isInNauseatingDirectionChange;
    public bool isUnderground;
    /// <summary>
    /// Starts at -1 in startTracking, so the first data point of a run is always recorded (time -
    /// (-1) &gt; 1/3).
    /// </summary>
    public float lastRecordedStatsDataPointTime;

    /// <summary>
    /// Starts a new run: forces start out at rest (1 G down, nothing sideways or lengthways).
    /// </summary>
    public void startTracking(TrackedRide trackedRide)
    {
        // Vertical force starts at 1 G, so a run always has min <= 1 <= max.
        minVertG = maxVertG = 1f;
        minLatG = maxLatG = 0f;
        minLongG = maxLongG = 0f;
        currentTrackSegmentIndex = -1;
        lastRecordedStatsDataPointTime = -1f;

        if (trackedRide.Track != null && trackedRide.Track.trackSegments.Count > 0)
        {
            TrackSegment4 firstSegment = trackedRide.Track.trackSegments[0];
            // Seeded from the first segment so that a run starting underground does not count a
            // change on its first measured frame.
            isUnderground = firstSegment.undergroundLength != 0f;
        }
    }

    /// <summary>
    /// Finishes the run: measures the track, rates the ride and hands the results to it.
    /// </summary>
    public void calculateRatings(TrackedRide trackedRide)
    {
        // With no samples the averages become 0 instead of dividing by zero. The same applies
        // below.
        averageVelocity = measurementsCount > 0 ? velocitySum / measurementsCount : 0f;
        nauseatingDirectionChanges = directionChanges;
        measureTrack(trackedRide);

        float minutes = time / 60f;
        float averageLatG = latGMeasurementsCount > 0 ? latGMeasurementsSum / latGMeasurementsCount : 0f;
        float averageDrop = drops > 0 ? totalDropHeight / drops : 0f;
        float maxAcceleration = Mathf.Max(Mathf.Abs(minLongG), Mathf.Abs(maxLongG));

        // intensity: how hard the forces, drops, inversions and speeds hit
        float intensity = trackedRide.baseIntensity;
        // For example, a peak of 3.5 G with multiplier 1 adds 2.5 * 0.12 = 0.3.
        intensity += Mathf.Max(0f, maxVertG - 1f) * 0.12f * trackedRide.positiveVertGMultiplierIntensity;
        intensity += Mathf.Max(0f, -minVertG) * 0.2f * trackedRide.negativeVertGMultiplierIntensity;
        if (trackedRide.statsTrackLatG)
        {
            intensity += Mathf.Max(Mathf.Abs(minLatG), Mathf.Abs(maxLatG)) * 0.2f * trackedRide.peakLatGMultiplierIntensity;
        }

        intensity += Mathf.Max(0f, -minLongG) * 0.1f * trackedRide.decelerationMultiplierIntensity;
        // For example, a 30 m drop adds 30 / 60 * 0.25 = 0.125, and 30 m/s adds 0.2.
        intensity += biggestDrop / 60f * 0.25f * trackedRide.highestDropMultiplierIntensity;
        intensity += inversions * 0.06f * trackedRide.inversionsMultiplierIntensity;
        intensity += maxVelocity / 30f * 0.2f * trackedRide.velocityMultiplierIntensity;
        ratingIntensity = Mathf.Max(0f, intensity);

        // excitement: what the ride offers, each contribution shaped by the ride's curves and weighted by its importance
        float excitement = trackedRide.baseExcitement;
        excitement += trackedRide.excitementImportanceRideLengthTime * evaluate(trackedRide.rideLengthTimeContributionExcitement, minutes);
        // Direction changes per minute; a zero-length run adds the curve's value at 0.
        excitement += evaluate(trackedRide.directionChangesPerMinuteContributionExcitement, minutes > 0f ? directionChanges / minutes : 0f);
        // The drop count is scaled by average drop height: Lerp(1, avg/20 clamped, importance). A
        // 10 m average with importance 1 keeps half; importance 0 ignores height.
        excitement += trackedRide.dropsImportanceExcitement * evaluate(trackedRide.dropsContributionExcitement, drops) * Mathf.Lerp(1f, Mathf.Clamp01(averageDrop / 20f), trackedRide.dropImportanceAverageHeight);
        excitement += trackedRide.inversionsImportanceExcitement * evaluate(trackedRide.inversionsContributionExcitement, inversions);
        excitement += trackedRide.airtimeImportanceExcitement * evaluate(trackedRide.airtimeContributionExcitement, airTime);
        excitement += trackedRide.velocityImportanceExcitement * evaluate(trackedRide.velocityContributionExcitement, maxVelocity);
        excitement += evaluate(trackedRide.maxPositiveVertGContributionExcitement, maxVertG);
        excitement += trackedRide.accelerationImportanceExcitement * evaluate(trackedRide.accelerationContributionExcitement, maxAcceleration);
        excitement += trackedRide.averageLatGImportanceExcitement * evaluate(trackedRide.averageLatGContributionExcitement, averageLatG);

        // too intense rides are less fun
        if (ratingIntensity > 1f)
        {
            // For example, intensity 1.4 with importance 0.5 takes off 0.2. Excitement is then
            // clamped to 0..1, while intensity is only kept from going below 0.
            excitement -= (ratingIntensity - 1f) * trackedRide.excitementImportanceIntensity;
        }

        ratingExcitement = Mathf.Clamp01(excitement);

        // nausea: strong forces, long sideways forces, turning upside down and dropping
        float nausea = trackedRide.baseNausea;
        nausea += (Mathf.Max(0f, maxVertG - 1f) + Mathf.Max(0f, -minVertG) + Mathf.Max(Mathf.Abs(minLatG), Mathf.Abs(maxLatG))) * 0.05f * trackedRide.gForcesMultiplierNausea;
        // Share of run time spent under sideways force. For example, 30 s of 120 s adds 0.25 * 0.3
        // = 0.075.
        nausea += (time > 0f ? latGTime / time : 0f) * 0.3f * trackedRide.latGTimeMultiplierNausea;
        nausea += inversions * 0.05f * trackedRide.inversionsMultiplierNausea;
        nausea += drops * 0.02f * trackedRide.dropsMultiplierNausea;
        ratingNausea = Mathf.Clamp01(nausea);

        // Handed to the ride only after all three ratings are set.
        trackedRide.duration = time;
        trackedRide.updateStats(this);
    }

    // length (also underground) and how much of it is covered, from the track itself
    private void measureTrack(TrackedRide trackedRide)
    {
        rideLengthDistance = 0f;
        rideLengthDistanceUnderground = 0f;
        rideCoveredPercentage = 0f;
        if (trackedRide.Track == null)
        {
            return;
        }

        float coveredLength = 0f;
        foreach (TrackSegment4 trackSegment in trackedRide.Track.trackSegments)
        {
            float length = trackSegment.getLength();
            // Scaled by 3, the same factor Train applies to drop heights.
            rideLengthDistance += length * 3f;
            // The underground part is capped at the segment's own length.
            rideLengthDistanceUnderground += Mathf.Min(length, trackSegment.undergroundLength) * 3f;
            // Each segment's length is weighted by its rain protection. The result is kept as a
            // fraction from 0 to 1.
            coveredLength += trackSegment.getRainProtection() * length * 3f;
        }

        if (rideLengthDistance > 0f)
        {
            rideCoveredPercentage = Mathf.Clamp01(coveredLength / rideLengthDistance);
        }
    }

    private static float evaluate(AnimationCurve curve, float value)
    {
        // A missing curve, or one with no keys, contributes 0.
        if (curve == null || curve.length == 0)
        {
            return 0f;
        }

        return curve.Evaluate(value);
    }
}
