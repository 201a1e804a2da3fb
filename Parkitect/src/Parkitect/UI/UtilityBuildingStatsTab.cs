using UnityEngine;

namespace Parkitect.UI
{
    /// <summary>
    /// Controls UI with information about a Utility Building and its stats/costs
    /// </summary>
    public class UtilityBuildingStatsTab : ObjectInfoTab<UtilityBuilding>
    {
        /// <summary>
        /// GameObject that we'll put stats information into
        /// </summary>
        [SerializeField] private RectTransform content;

        /// <summary>
        /// Sets what utilityBuilding the UI displays
        /// </summary>
        /// <param name="utilityBuilding">UtilityBuilding</param>
        public override void setObject(UtilityBuilding utilityBuilding)
        {
            base.setObject(utilityBuilding);

            // Each building supplies its own panels. Each panel is moved under content with its
            // local layout kept. Every info tab inside, inactive ones included, is given the same
            // building.
            RectTransform[] statsUIPanels = utilityBuilding.getStatsUIPanels();

            foreach (RectTransform statsUIPanel in statsUIPanels)
            {
                statsUIPanel.transform.SetParent(content, false);

                ObjectInfoTab<UtilityBuilding>[] infoTabs = statsUIPanel.GetComponentsInChildren<ObjectInfoTab<UtilityBuilding>>(true);
                foreach (ObjectInfoTab<UtilityBuilding> infoTab in infoTabs)
                {
                    infoTab.setObject(utilityBuilding);
                }
            }
        }
    }
}
