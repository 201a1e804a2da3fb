using System.Collections.Generic;
using LlockhamIndustries.Decals;
using UnityEngine;

/// <summary>
/// Marks the land of one zone in the world: a colored decal on every land patch of the zone and a border decal on
/// every side where the neighbouring land doesn't belong to the zone.
/// </summary>
public class ZoneVisualization : MonoBehaviour
{
    /// <summary>
    /// Markers are spawned at half this height and stretched to it along their z scale, so each box
    /// is centred at 15 with a depth of 30 and reaches from height 0 up to 30.
    /// </summary>
    private const float markerProjectionDepth = 30f;

    /// <summary>
    /// Border strip width in tiles. The strip's centre sits 0.5 - 0.05 = 0.45 from the patch
    /// centre, so the strip lies inside the patch, along its edge.
    /// </summary>
    private const float borderWidth = 0.1f;

    private const float markerAlpha = 0.35f;

    /// <summary>
    /// Side offsets by index: 0 is -z, 1 is +x, 2 is +z, 3 is -x. Both arrays must keep four
    /// entries in the same order, because draw walks sides 0 to 3 and reads both with the same
    /// index.
    /// </summary>
    private static readonly int[] sideOffsetX = { 0, 1, 0, -1 };

    private static readonly int[] sideOffsetZ = { -1, 0, 1, 0 };

    private readonly List<ProjectionRenderer> markers = new List<ProjectionRenderer>();

    private readonly List<ProjectionRenderer> borderMarkers = new List<ProjectionRenderer>();

    private Zone zone;

    public void setZone(Zone zone)
    {
        // Drop the handler on the previous zone first, so that zone no longer recolours these
        // markers. The new zone must not be null.
        unbind();

        this.zone = zone;
        zone.OnColorChanged += updateColors;

        draw();
    }

    private void OnDestroy()
    {
        // Unsubscribe so the zone never calls updateColors on a destroyed object.
        unbind();
        recycleMarkers();
    }

    private void unbind()
    {
        if (zone != null)
        {
            zone.OnColorChanged -= updateColors;
            zone = null;
        }
    }

    private void draw()
    {
        // Recycle the markers of an earlier draw, so a repeated setZone replaces them instead of
        // stacking more.
        recycleMarkers();

        Park park = GameController.Instance.park;
        AssetManager assetManager = ScriptableSingleton<AssetManager>.Instance;

        foreach (LandPatch landPatch in zone.getLandPatches())
        {
            Vector3 center = landPatch.CenterPosition;

            ProjectionRenderer marker = assetManager.zoneMarkerGO.Spawn(new Vector3(center.x, markerProjectionDepth / 2f, center.z));
            // A failed spawn leaves the patch without a fill. The marker is also kept out of the
            // list that updateColors walks.
            if (marker != null)
            {
                marker.transform.localScale = new Vector3(1f, 1f, markerProjectionDepth);
                markers.Add(marker);
            }

            for (int side = 0; side < 4; side++)
            {
                // Null counts as not in the zone, so land with no patch next to it gets a border
                // too.
                LandPatch neighbour = park.getTerrain(landPatch.x + sideOffsetX[side], landPatch.z + sideOffsetZ[side]);
                if (neighbour != null && neighbour.Zone == zone)
                {
                    continue;
                }

                Vector3 borderCenter = center + new Vector3(sideOffsetX[side], 0f, sideOffsetZ[side]) * (0.5f - borderWidth / 2f);
                ProjectionRenderer borderMarker = assetManager.zoneMarkerBorderGO.Spawn(new Vector3(borderCenter.x, markerProjectionDepth / 2f, borderCenter.z));
                if (borderMarker != null)
                {
                    // Strips on the x sides are thin along x, and strips on the z sides are thin
                    // along local y. Local z stays the projection depth.
                    borderMarker.transform.localScale = sideOffsetX[side] != 0
                        ? new Vector3(borderWidth, 1f, markerProjectionDepth)
                        : new Vector3(1f, borderWidth, markerProjectionDepth);
                    borderMarkers.Add(borderMarker);
                }
            }
        }

        updateColors();
    }

    private void updateColors()
    {
        // Also reached after unbind has cleared the zone.
        if (zone == null)
        {
            return;
        }

        Color markerColor = zone.Color;
        markerColor.a = markerAlpha;
        foreach (ProjectionRenderer marker in markers)
        {
            marker.SetColor(0, markerColor);
            marker.UpdateProperties();
        }

        foreach (ProjectionRenderer borderMarker in borderMarkers)
        {
            // Borders use the zone colour with its own alpha, while the fill uses markerAlpha.
            borderMarker.SetColor(0, zone.Color);
            borderMarker.UpdateProperties();
        }
    }

    private void recycleMarkers()
    {
        foreach (ProjectionRenderer marker in markers)
        {
            // Markers destroyed elsewhere compare equal to null in Unity and are skipped.
            if (marker != null)
            {
                marker.Recycle();
            }
        }

        foreach (ProjectionRenderer borderMarker in borderMarkers)
        {
            if (borderMarker != null)
            {
                borderMarker.Recycle();
            }
        }

        markers.Clear();
        borderMarkers.Clear();
    }
}
