using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
    /// <summary>
    /// Controls a UI popup for showing Utility Building Stats
    /// </summary>
    public class UtilityBuildingStatsPanel : ObjectInfoTab<UtilityBuilding>
    {
        /// <summary>
        /// Text to display to the user
        /// </summary>
        [SerializeField]
        private TextMeshProUGUI statsText;

        /// <summary>
        /// Sets what utilityBuilding the UI displays
        /// </summary>
        /// <param name="utilityBuilding">UtilityBuilding</param>
        public override void setObject(UtilityBuilding utilityBuilding)
        {
            base.setObject(utilityBuilding);
            updateStats();
        }

        /// <summary>
        /// Event that occurs when the game object is enabled.  We update the stats properly now.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            // No building may be set on the first enable. In that case setObject fills in the
            // stats later.
            if (getObject() != null)
            {
                updateStats();
            }
        }

        /// <summary>
        /// Updates the UI to show current stats
        /// </summary>
        private void updateStats()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            
            // The construction date always comes first. The extra stats line is added only when
            // the building returns non-empty text.
            sb.AppendLine(I18N.GetString("<b>Constructed:</b> {0}", TextUtility.formatDate(getObject().spawnedAtTime)));
            string additionalStatsString = getObject().getAdditionalStatsString();
            if (!string.IsNullOrEmpty(additionalStatsString))
            {
                sb.AppendLine(additionalStatsString);
            }
            this.statsText.text = sb.ToString();
        }
    }
}
