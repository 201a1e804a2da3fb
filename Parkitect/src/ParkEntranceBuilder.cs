using UnityEngine;

/// <summary>
/// Builds the park entrance (in the scenario editor). The entrance turns by itself to stand across the park border:
/// its front (forward) outside the park, its back inside.
/// </summary>
public class ParkEntranceBuilder : UtilityBuildingBuilder
{
    private static readonly Vector3[] directions = { Vector3.forward, Vector3.right, Vector3.back, Vector3.left };

    protected override Vector3 getAutoRotation()
    {
        ParkEntranceBuilding entrance = builtObjectGO as ParkEntranceBuilding;
        // Each probe lands half a tile beyond the entrance's depth on either side. 1.5 is used
        // when the built object is not a ParkEntranceBuilding.
        float distance = entrance != null ? entrance.zSize / 2f + 0.5f : 1.5f;

        foreach (Vector3 direction in directions)
        {
            LandPatch front = gameController.park.getTerrain(ghostPos + direction * distance);
            LandPatch back = gameController.park.getTerrain(ghostPos - direction * distance);
            if (front != null && back != null && !front.BelongsToPark && back.BelongsToPark)
            {
                return direction;
            }
        }

        // Zero means no orientation puts the front outside the park and the back inside.
        return Vector3.zero;
    }
}
