// Stand-in for Graph Maker's WMG_Axis_Graph: plain UI (draws nothing) that keeps its title, axes, legend,
// tooltip labeler and its series (each a child GameObject with a WMG_Series, listed in lineSeries).
using System.Collections.Generic;
using UnityEngine;

public class WMG_Axis_Graph : MonoBehaviour
{
    public string graphTitleString;
    public WMG_Axis xAxis = new WMG_Axis();
    public WMG_Axis yAxis = new WMG_Axis();
    public WMG_Legend legend = new WMG_Legend();
    public WMG_Graph_Tooltip theTooltip = new WMG_Graph_Tooltip();
    public List<GameObject> lineSeries = new List<GameObject>();

    // Sets the graph up before first use; the plain graph has nothing to build.
    public void Init()
    {
    }

    public WMG_Series addSeries()
    {
        GameObject seriesObject = new GameObject("Series" + lineSeries.Count);
        seriesObject.transform.SetParent(transform, false);
        WMG_Series series = seriesObject.AddComponent<WMG_Series>();
        lineSeries.Add(seriesObject);
        return series;
    }

    // Deletes the last series.
    public void deleteSeries()
    {
        if (lineSeries.Count > 0)
        {
            deleteSeriesAt(lineSeries.Count - 1);
        }
    }

    public void deleteSeriesAt(int index)
    {
        GameObject seriesObject = lineSeries[index];
        lineSeries.RemoveAt(index);
        if (seriesObject != null)
        {
            Destroy(seriesObject);
        }
    }

    // Fits the y axis to the points of all active series, always taking in zero (money graphs start from it).
    public void updateYAxisMinMaxFinancial()
    {
        float min = 0f;
        float max = 0f;
        foreach (GameObject seriesObject in lineSeries)
        {
            if (seriesObject == null || !seriesObject.activeInHierarchy)
            {
                continue;
            }
            WMG_Series series = seriesObject.GetComponent<WMG_Series>();
            for (int i = 0; i < series.pointValues.Count; i++)
            {
                min = Mathf.Min(min, series.pointValues[i].y);
                max = Mathf.Max(max, series.pointValues[i].y);
            }
        }
        if (max <= min)
        {
            max = min + 1f;
        }
        yAxis.AxisMinValue = min;
        yAxis.AxisMaxValue = max;
    }
}
