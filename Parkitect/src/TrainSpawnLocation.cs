/// <summary>
/// A place on a track where a train can be put when the ride opens: at the end of a station or of a block section,
/// its front car stopped as it would stop there.
/// </summary>
public class TrainSpawnLocation
{
    // index of the segment the location belongs to
    public int trackSegmentIndex;

    // track position (segment index + t) of the train's front
    public float trackPosition;

    /// <summary>
    /// Both values are stored as given; nothing here checks that trackPosition lies within
    /// trackSegmentIndex.
    /// </summary>
    public TrainSpawnLocation(int trackSegmentIndex, float trackPosition)
    {
        this.trackSegmentIndex = trackSegmentIndex;
        this.trackPosition = trackPosition;
    }
}
