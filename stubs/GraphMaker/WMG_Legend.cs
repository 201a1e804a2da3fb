// Stand-in for Graph Maker's WMG_Legend: plain, it keeps the legend's layout settings.
using System;

[Serializable]
public class WMG_Legend
{
    public bool hideLegend;
    public bool oppositeSideLegend;
    public float offset;
    public float legendEntryHeight;
    public int legendEntryFontSize;
    public float legendEntryLinkSpacing;
    public float backgroundPadding;
}
