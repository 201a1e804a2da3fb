using UnityEngine;

public class VisibilityGridCellTrackingInfo
{
    /// <summary>
    ///     score resulting of all valid objects intersecting the cell
    /// </summary>
    public float score;

    /// <summary>
    ///     number of objects watching this cell
    /// </summary>
    public int listeners;

    public event VisibilityGrid.ScoreChangedHandler scoreChanged;

    /// <summary>
    /// Passes the cell to scoreChanged handlers. Does nothing when no handler is subscribed.
    /// </summary>
    public void OnScoreChanged( VisibilityGridCell cell )
    {
        if ( scoreChanged == null )
        {
            return;
        }

        scoreChanged( cell );
    }
}
