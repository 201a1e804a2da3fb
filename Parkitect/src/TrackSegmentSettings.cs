/*
 * A settings bag handed to a segment when it is built: size, special flags, curve, height and
 * rotation changes, prefab, special asset and settings panels. special is a bit field read and
 * written by the helpers below.
 */
using System.Collections.Generic;

public class TrackSegmentSettings
{
    public int size = 1;
    public TrackSegment4.SpecialFlags special = 0;
    public float curveAngle = 0;
    public float deltaHeight = 0;
    public float deltaRotation = 0;
    public TrackSegment4 segmentPrefab;
    public SpecialSegmentSettings specialSegmentSettings;
    public List<SegmentSettingsUI> specialSegmentSettingsUIs = new List<SegmentSettingsUI>();


    public bool hasSpecialFlag(TrackSegment4.SpecialFlags checkedFlag)
    {
        // This is true if any bit of checkedFlag is set, not only when all of them are.
        return (special & checkedFlag) > 0;
    }

    public void setSpecialFlag(TrackSegment4.SpecialFlags checkedFlag, bool value)
    {
        if (value)
        {
            special |= checkedFlag;
    }
        else
        {
            // Clearing removes only the given bits and leaves other flags intact.
            special &= ~checkedFlag;
        }
    }
}
