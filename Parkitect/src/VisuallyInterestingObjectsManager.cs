/*
 * Keeps a registry of visually interesting objects and answers range queries over it. The manager
 * is created on a new GameObject on first access to Instance. Objects join through addObject,
 * which ignores duplicates, and leave through removeObject, which ignores objects that are not
 * registered.
 */
using System.Collections.Generic;
using UnityEngine;

public class VisuallyInterestingObjectsManager : MonoBehaviour
{
    private static VisuallyInterestingObjectsManager                   __instance;
    private        List<VisuallyInterestingObject> visuallyInterestingObjects = new List<VisuallyInterestingObject>();

    public static VisuallyInterestingObjectsManager Instance
    {
        get
        {
            // Unity's null check is also true for a destroyed manager, so a new one is built in
            // that case too.
            if (__instance == null)
            {
                GameObject go = new GameObject("VisuallyInterestingObjectsManager");
                __instance    = go.AddComponent<VisuallyInterestingObjectsManager>();
            }
            return __instance;
        }
    }

    public void addObject( VisuallyInterestingObject visuallyInterestingObject )
    {
        if ( visuallyInterestingObjects.Contains( visuallyInterestingObject ) )
        {
            return;
        }

        visuallyInterestingObjects.Add( visuallyInterestingObject );
    }

    public void removeObject( VisuallyInterestingObject visuallyInterestingObject )
    {
        visuallyInterestingObjects.Remove( visuallyInterestingObject );
    }

    public void getNearbyObjects( List<VisuallyInterestingObject> nearbyObjects, Vector3 position, float range,
                                  int                             limit = int.MaxValue )
    {
        nearbyObjects.Clear();

        float rangeSquared = range * range;

        for ( int i = 0; i < visuallyInterestingObjects.Count; i++ )
        {
            // Compares squared distances, which avoids a square root. With range 2, an object
            // exactly 2 units away gives 4 < 4, which is false, so it is left out.
            if ( ( ( position - visuallyInterestingObjects[i].transform.position ).sqrMagnitude < rangeSquared) )
            {
                nearbyObjects.Add( visuallyInterestingObjects[i] );

                // Results come in registration order, not nearest first, and the search stops once
                // limit objects are found.
                if ( nearbyObjects.Count >= limit )
                {
                    return;
                }
            }
        }
    }
}
