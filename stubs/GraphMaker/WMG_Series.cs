// Stand-in for Graph Maker's WMG_Series: one series of a WMG_Axis_Graph; plain (draws nothing),
// it keeps the points it is given and its look.
using UnityEngine;

public class WMG_Series : MonoBehaviour
{
    public enum comboTypes
    {
        line,
        bar
    }

    public comboTypes comboType = comboTypes.line;
    public string seriesName = "Series";
    public Color pointColor = Color.white;
    public Color lineColor = Color.white;
    public WMG_List<Vector2> pointValues = new WMG_List<Vector2>();

    // The point the given node shows.
    public Vector2 getNodeValue(WMG_Node node)
    {
        if (node == null || node.pointIndex < 0 || node.pointIndex >= pointValues.Count)
        {
            return Vector2.zero;
        }
        return pointValues[node.pointIndex];
    }
}
