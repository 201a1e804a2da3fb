using System.Collections.Generic;

/// <summary>
/// Whether an option of the track builder can be used, and if not, why. A value (new TrackOptionAvailability() is
/// available); merging two gives an option that is only available if both are.
/// </summary>
public struct TrackOptionAvailability
{
    private bool notAvailable;

    private List<string> notAvailableReasons;

    public bool isAvailable
    {
        // Unavailable if marked so, or if any reason was added.
        get { return !notAvailable && (notAvailableReasons == null || notAvailableReasons.Count == 0); }
        set
        {
            notAvailable = !value;
            // Setting true clears the reasons; setting false keeps them.
            if (value)
            {
                notAvailableReasons = null;
            }
        }
    }

    public void addNotAvailableReason(string reason)
    {
        // a new list each time, so that copies of this value don't share it
        List<string> reasons = notAvailableReasons == null ? new List<string>() : new List<string>(notAvailableReasons);
        // Each reason is listed only once.
        if (!reasons.Contains(reason))
        {
            reasons.Add(reason);
        }

        notAvailableReasons = reasons;
    }

    public List<string> getNotAvailableReasons()
    {
        // A copy, so changing it leaves this value as it is.
        return notAvailableReasons == null ? new List<string>() : new List<string>(notAvailableReasons);
    }

    public TrackOptionAvailability merge(TrackOptionAvailability other)
    {
        // Starts from a copy of this value. Added reasons replace the copy's list, so this value's
        // list stays unchanged.
        TrackOptionAvailability result = this;
        result.notAvailable = notAvailable || other.notAvailable;
        if (other.notAvailableReasons != null)
        {
            foreach (string reason in other.notAvailableReasons)
            {
                result.addNotAvailableReason(reason);
            }
        }

        return result;
    }
}
