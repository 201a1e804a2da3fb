/*
 * A serialized collection of special segment assets that behaves like a set. Adding ignores
 * duplicates, and removing deletes one match. Both first drop null entries, which include
 * destroyed assets that Unity compares as null.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class SpecialSegmentsList
{
    [SerializeField]
    private List<SpecialSegmentSettings> specialSegments;

    public void addSpecialSegment(SpecialSegmentSettings specialSegment)
    {
        cleanUpNullEntries();
        if (!hasSpecialSegment(specialSegment))
        {
            specialSegments.Add(specialSegment);
        }   
    }

    public void removeSpecialSegment(SpecialSegmentSettings specialSegment)
    {
        cleanUpNullEntries();
        specialSegments.Remove(specialSegment);
    }

    private void cleanUpNullEntries()
    {
        // Looping backward keeps RemoveAt from skipping the entry that shifts into the removed
        // slot.
        for (int i = specialSegments.Count - 1; i >= 0; i--)
        {
            if (specialSegments[i] == null)
            {
                specialSegments.RemoveAt(i);
            }
        }
    }

    public bool hasSpecialSegment(SpecialSegmentSettings specialSegment)
    {
        // This does not clean nulls first, so stale entries stay counted until the next add or
        // remove.
        return specialSegments.Contains(specialSegment);
    }
}
