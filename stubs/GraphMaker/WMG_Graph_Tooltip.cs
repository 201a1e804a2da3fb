// Stand-in for Graph Maker's WMG_Graph_Tooltip: plain, it keeps the function that labels a hovered node.
using System;

[Serializable]
public class WMG_Graph_Tooltip
{
    public delegate string TooltipLabeler(WMG_Series series, WMG_Node node);

    public TooltipLabeler tooltipLabeler;
}
