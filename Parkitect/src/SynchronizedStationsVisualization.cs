using UnityEngine;

/// <summary>
/// Shows which stations of an attraction are synchronized with which (of this and other attractions): a line between
/// every pair, drawn by the ConnectionsVisualization on the same object.
/// </summary>
[RequireComponent(typeof(ConnectionsVisualization))]
public class SynchronizedStationsVisualization : MonoBehaviour
{
    private const float lineHeight = 0.5f;

    private Attraction attraction;

    private ConnectionsVisualization connectionsVisualization;

    private void Awake()
    {
        connectionsVisualization = GetComponent<ConnectionsVisualization>();
    }

    public void setAttraction(Attraction attraction)
    {
        this.attraction = attraction;
        updateVisualization();
    }

    public void updateVisualization()
    {
        // Cleared before the null check, so dropping the attraction also removes the old lines.
        // Every call redraws all lines from scratch.
        connectionsVisualization.clear();
        if (attraction == null)
        {
            return;
        }

        foreach (StationController stationController in attraction.getStationControllers())
        {
            foreach (StationController synchronizedStation in stationController.getSynchronizedStations())
            {
                // Skips synchronized stations that are gone or no longer belong to an attraction.
                if (synchronizedStation == null || synchronizedStation.getAttraction() == null)
                {
                    continue;
                }

                // Both ends are raised by lineHeight, so the line runs above the stations rather
                // than at their position.
                connectionsVisualization.addConnection(stationController.getPosition() + Vector3.up * lineHeight, synchronizedStation.getPosition() + Vector3.up * lineHeight);
            }
        }
    }
}
