/*
 * An asset describing one special track segment option: its name, prefab, curve angle, preview
 * sprite and inversion. extractString yields only displayName.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpecialSegmentSettings : ScriptableObject, IExtractString
{
    public string displayName;

    public TrackSegment4 segmentPrefab;

    public float curveAngle;

    public Sprite preview;

    public bool isInverted;

    public IEnumerable<object> extractString()
    {
        yield return displayName;
    }
}
