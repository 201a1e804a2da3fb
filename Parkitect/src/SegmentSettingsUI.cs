/*
 * Base for segment settings panels, holding the segment and builder they call back into.
 */
using UnityEngine;
using UnityEngine.UI;

public class SegmentSettingsUI : MonoBehaviour
{
    public TrackSegment4 trackSegment { get; set; }
    public TrackBuilder trackBuilder { get; set; }
}
