/*
 * A station platform tile that takes its root object, station controller and context clicks from
 * its Station track segment. It adds handrails along sides that do not continue the platform. On
 * each decorator spawn, the old handrails are destroyed and one is placed to the right and one to
 * the left wherever the neighbouring block is missing or not connected. The handrail prefab and
 * offset come from the ride's mesh generator. Afterwards the station's custom colours are
 * reapplied and colliders are registered again.
 */
using System.Collections.Generic;
using UnityEngine;

[DontSerialize]
public class StationPlatform : AttractionPlatform {
    protected List<GameObject> handrails = new List<GameObject>();
    public Station trackSegment { get; set; }

    public bool allowInlineEntranceExitPlacement = false;
    
    /// <summary>
    /// Returns null until a track segment has been assigned.
    /// </summary>
    public override SerializedMonoBehaviour getRootObject() {
        if (trackSegment == null) {
            return null;
        }
        
        return trackSegment.getRootObject();
    }

    protected override void spawnDecorators() {
        base.spawnDecorators();
        spawnHandrails();
    }

    /// <summary>
    /// Destroys the previous handrails first, so repeated spawning does not stack them.
    /// </summary>
    private void spawnHandrails() {
        foreach (GameObject obj in handrails) {
            DestroyPart(obj);
        }
        handrails.Clear();

        spawnHandrail(transform.right);
        spawnHandrail(-transform.right);

        CustomColors stationCustomColors = trackSegment.GetComponent<CustomColors>();
        if (stationCustomColors != null) {
            stationCustomColors.apply();            
        }
        
        MouseCollisions.Instance.addColliders(this);
    }

    private void spawnHandrail(Vector3 direction) {
        // A mesh generator without a handrail prefab gives a platform with no handrails.
        if (trackSegment.track.TrackedRide.meshGenerator.stationHandRailGO == null) {
            return;
        }

        // The neighbour one unit to the side. A connected neighbour continues the platform and
        // gets no rail.
        Block otherBlock = blockData.getBlock(transform.position + direction);

        if (otherBlock == null || !isConnectedTo(otherBlock)) {
            GameObject handRailSegment = Instantiate(trackSegment.track.TrackedRide.meshGenerator.stationHandRailGO);

            handRailSegment.transform.parent = transform;
            // Placed at the centre, pushed out to the side by the generator's offset and lifted to
            // the platform's top surface.
            handRailSegment.transform.position = centerPosition + direction * trackSegment.track.TrackedRide.meshGenerator.stationHandrailOffset + Vector3.up * getLocalTopSideY(Vector3.zero);
            // Turned to face back toward the platform centre.
            handRailSegment.transform.forward = -direction;
            handrails.Add(handRailSegment);
			
			MouseCollisions.Instance.addColliders(this);
        }
    }

    public override StationController getStationController() {
        return trackSegment.stationController;
    }

    public override void onContextClick(bool isInBuildingTool) {
        trackSegment.onContextClick(isInBuildingTool);
    }
}
