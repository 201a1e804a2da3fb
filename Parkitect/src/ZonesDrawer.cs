using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows all zones of the park while the zoning tool is open: one ZoneVisualization per zone, redrawn whenever zones
/// are added, removed, renamed or recolored (and by the zoning tool after it changed a zone's land).
/// </summary>
public class ZonesDrawer : MonoBehaviour
{
    private readonly List<ZoneVisualization> zoneVisualizations = new List<ZoneVisualization>();

    private void Start()
    {
        // Subscribe before the first draw so that no change in between is missed.
        GameController.Instance.park.OnZonesChanged += drawZones;
        drawZones();
    }

    private void OnDestroy()
    {
        // On shutdown the game controller or its park may already be destroyed.
        if (GameController.Instance != null && GameController.Instance.park != null)
        {
            GameController.Instance.park.OnZonesChanged -= drawZones;
        }

        clear();
    }

    public void drawZones()
    {
        clear();

        foreach (Zone zone in GameController.Instance.park.getZones())
        {
            // Parented to the drawer, so they are destroyed along with it.
            ZoneVisualization zoneVisualization = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.zoneVisualizationGO, transform);
            zoneVisualization.setZone(zone);
            zoneVisualizations.Add(zoneVisualization);
        }
    }

    private void clear()
    {
        foreach (ZoneVisualization zoneVisualization in zoneVisualizations)
        {
            // A visualization destroyed elsewhere compares equal to null and is skipped.
            if (zoneVisualization != null)
            {
                Destroy(zoneVisualization.gameObject);
            }
        }

        zoneVisualizations.Clear();
    }
}
