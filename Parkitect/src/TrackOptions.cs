/// <summary>
/// What the track builder may build next. Everything is available until restricted; a value, so that an unset field
/// of this type allows everything.
/// </summary>
public struct TrackOptions
{
    /// <summary>
    /// Every field starts available, because a default TrackOptionAvailability is available.
    /// </summary>
    public TrackOptionAvailability canCurve45;

    public TrackOptionAvailability canCurve90;

    public TrackOptionAvailability canSlope;

    public TrackOptionAvailability canBank;

    public TrackOptionAvailability canBuildStraight;

    public TrackOptionAvailability canBuildSpecial;

    public TrackOptionAvailability canBuildStation;

    public TrackOptionAvailability canBuildBrakes;

    public TrackOptionAvailability canBuildHoldingBrakes;

    public TrackOptionAvailability canBuildLifts;

    public TrackOptionAvailability canBuildLSMLaunch;

    public TrackOptionAvailability canIncreaseSize;

    public TrackOptionAvailability canDecreaseSize;

    public TrackOptionAvailability canRemove;

    /// <summary>
    /// Restricts these options by the other ones: an option stays available only if it is in both.
    /// </summary>
    public void merge(TrackOptions other)
    {
        canCurve45 = canCurve45.merge(other.canCurve45);
        canCurve90 = canCurve90.merge(other.canCurve90);
        canSlope = canSlope.merge(other.canSlope);
        canBank = canBank.merge(other.canBank);
        canBuildStraight = canBuildStraight.merge(other.canBuildStraight);
        canBuildSpecial = canBuildSpecial.merge(other.canBuildSpecial);
        canBuildStation = canBuildStation.merge(other.canBuildStation);
        canBuildBrakes = canBuildBrakes.merge(other.canBuildBrakes);
        canBuildHoldingBrakes = canBuildHoldingBrakes.merge(other.canBuildHoldingBrakes);
        canBuildLifts = canBuildLifts.merge(other.canBuildLifts);
        canBuildLSMLaunch = canBuildLSMLaunch.merge(other.canBuildLSMLaunch);
        canIncreaseSize = canIncreaseSize.merge(other.canIncreaseSize);
        canDecreaseSize = canDecreaseSize.merge(other.canDecreaseSize);
        canRemove = canRemove.merge(other.canRemove);
    }
}
