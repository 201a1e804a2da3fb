/*
 * Lets the player pick a half loop's sideways offset of -1, 0 or 1 with three toggles. Start turns
 * on the toggle matching the sign of offset. Each handler stores its value, applies the settings
 * to the segment and regenerates the track builder ghost.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class HalfLoopSettingsUI : SegmentSettingsUI
{
    public Toggle leftToggle;
    public Toggle centerToggle;
    public Toggle rightToggle;

    [NonSerialized]
    public int offset = 0;

    public virtual void Start()
    {
        if(offset < 0)
        {
            leftToggle.isOn = true;
        }
        else if (offset > 0)
        {
            rightToggle.isOn = true;
        }else
        {
            centerToggle.isOn = true;
        }
    }

    public void onLeft(bool enabled)
    {
        // Turn-off events and re-selecting the current offset do nothing, so each real change
        // applies and rebuilds the ghost once.
        if(enabled && offset != -1)
        {
            offset = -1;
            onOffsetChanged();
        }
    }

    public void onCenter(bool enabled)
    {
        if (enabled && offset != 0)
        {
            offset = 0;
            onOffsetChanged();
        }
    }

    public void onRight(bool enabled)
    {
        if (enabled && offset != 1)
        {
            offset = 1;
            onOffsetChanged();
        }
    }

    private void onOffsetChanged()
    {
        trackSegment.applySettingsFromUI(this);
        trackBuilder.generateNewGhost(false);
    }
}
