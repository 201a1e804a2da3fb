// Stand-in for Graph Maker's WMG_Axis: an axis of a WMG_Axis_Graph; plain, it keeps its settings and labels.
using System;

[Serializable]
public class WMG_Axis
{
    public string AxisTitleString;
    public float AxisMinValue;
    public float AxisMaxValue;
    public int AxisNumTicks;
    public int AxisTick;
    public bool MaxAutoGrow;
    public bool MinAutoGrow;
    public bool MaxAutoShrink;
    public bool MinAutoShrink;
    public WMG_List<string> axisLabels = new WMG_List<string>();
}
