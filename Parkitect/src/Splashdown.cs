/*
 * A splashdown segment: a height-change segment forced to zero height change and never banked. It
 * can only follow a steeply descending, unbanked segment that is not itself a splashdown. Its own
 * reasons are merged with the base build checks.
 */
using UnityEngine;

public class Splashdown : ChangeHeight4
{
    public override void initiateFromSettings(TrackSegmentSettings settings, bool isPreview)
    {
        // This mutates the caller's settings object, so the zero height persists after this call.
        settings.deltaHeight = 0;
        base.initiateFromSettings(settings, isPreview);
    }


    public override TrackOptionAvailability checkValidBuildOption(TrackSegment4 previousSegment)
    {
        TrackOptionAvailability conditions = new TrackOptionAvailability();

        if (previousSegment.isSplashdown)
        {
            conditions.isAvailable = false;
        }

        // The previous segment must drop by more than 0.3. For example, -0.25 is rejected.
        if (previousSegment.getDeltaHeight() > -0.3f)
        {
            conditions.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CAN_ONLY_BUILD_ON_STEEP_DOWNWARD_SLOPES);
        }

        // Rotation within 1° of a multiple of 360 counts as unbanked, so 360 and -360 pass.
        if(Mathf.Abs(previousSegment.totalRotation) % 360f > 1f)
        {
            conditions.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_BANKED);
        }

        return base.checkValidBuildOption(previousSegment).merge(conditions);
    }

    public override bool canBeBanked()
    {
        return false;
    }
}
