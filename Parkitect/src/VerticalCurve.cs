/*
 * A vertical curve built as a straight segment. After the base geometry is set, deltaRotation
 * becomes +curveAngle when the previous segment ends pointing upward and -curveAngle otherwise.
 * directionAngle drops by curveAngle either way. The segment adds -deltaRotation to the total
 * rotation.
 */
using System;
using UnityEngine;

public class VerticalCurve : Straight4
{

    [NonSerialized]
    [Serialized]
    public float curveAngle;

    protected override void initiate(TrackSegment4 previousSegment)
    {
        base.initiate(previousSegment);

        // A positive dot with up means the previous segment ends climbing. An exactly level end
        // falls to the negative branch.
        if (Vector3.Dot(previousSegment.getTangentPoint(1f), Vector3.up) > 0f)
        {
            deltaRotation = curveAngle;
            
        }
        else
        {
            deltaRotation = -curveAngle;
        }
        directionAngle -= curveAngle;
    }

    public override float getAdditionalTotalRotation()
    {
        return -deltaRotation;
    }

    public override void initiateFromSettings(TrackSegmentSettings settings, bool isPreview)
    {
        base.initiateFromSettings(settings, isPreview);
        // curveAngle is copied from settings only after the base call returns.
        this.curveAngle = settings.curveAngle;
    }
}
