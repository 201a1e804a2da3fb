/*
 * Chooses whether a helix climbs or descends by the ride's halfHelixDeltaHeightChange. Start
 * reflects the sign of the current deltaHeight, with 0 shown as up. Only changes to the down
 * toggle are then applied to the segment and the ghost.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class HelixSettingsUI : SegmentSettingsUI
{
    
    public Toggle upToggle;
    public Toggle downToggle;

    [NonSerialized]
    public float deltaHeight = 0;


    public virtual void Start()
    {
        if (deltaHeight < 0)
        {
            downToggle.isOn = true;
        }
        else
        {
            upToggle.isOn = true;
        }

        // Only the down toggle is listened to, and up is taken as down being off. The listener is
        // added after setting isOn, so the initial state is not applied again.
        downToggle.onValueChanged.AddListener(delegate (bool value) {
            if (value)
            {
                deltaHeight = -trackSegment.track.TrackedRide.halfHelixDeltaHeightChange;
            }
            else
            {
                deltaHeight = trackSegment.track.TrackedRide.halfHelixDeltaHeightChange;
            }
            trackSegment.applySettingsFromUI(this);
            trackBuilder.generateNewGhost(false);
        });
    }

}
