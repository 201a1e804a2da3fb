using TMPro;

namespace Parkitect.UI
{
    // A world tooltip with a second line under the first (a coaster stat and its value).
    public class TwoLineWorldTooltip : WorldTooltip
    {
        /// <summary>
        /// the second line, shown under the first one of the tooltip
        /// </summary>
        public TextMeshProUGUI secondaryTooltipText;
    }
}
