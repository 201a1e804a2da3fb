/*
 * ShopStatsPanel shows a shop's construction date, customer counts and any extra stats text the
 * shop supplies, and redraws whenever the counts change. ShopStatsTab takes the stats panels a
 * shop supplies, places them in its content area and passes the shop to every ObjectInfoTab<Shop>
 * inside them.
 */
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
    public class ShopStatsPanel: ObjectInfoTab<Shop>
    {
        [SerializeField]
        private TextMeshProUGUI statsText;

        /// <summary>
        /// Draws once, then redraws on each change to either count. onWindowClose removes both
        /// subscriptions.
        /// </summary>
        public override void setObject(Shop shop)
        {
            base.setObject(shop);
            updateStats();

            shop.OnCustomersCountChanged.mainThreadEvent += updateStats;
            shop.OnMissedCustomersLastMonthCountChanged.mainThreadEvent += updateStats;
        }

        /// <summary>
        /// Redraws on re-enable to pick up changes made while the panel was hidden. Before
        /// setObject runs there is no shop yet, so nothing is drawn.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            if (getObject() != null)
            {
                updateStats();
            }
        }

        protected override void onWindowClose(UIWindowFrame window)
        {
            base.onWindowClose(window);

            getObject().OnCustomersCountChanged.mainThreadEvent -= updateStats;
            getObject().OnMissedCustomersLastMonthCountChanged.mainThreadEvent -= updateStats;
        }

        private void updateStats()
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine(I18N.GetString("<b>Constructed:</b> {0}", TextUtility.formatDate(getObject().spawnedAtTime)));
            sb.AppendLine(I18N.GetString("<b>Customers:</b> {0}", TextUtility.formatNumber(getObject().customersCount)));
            sb.AppendLine(I18N.GetString("<b>Missed customers last month:</b> {0}", TextUtility.formatNumber(getObject().missedCustomersLastMonthCount)));
            
            // Extra stats appear as a final line only when the shop returns a non-empty string.
            string additionalStats = getObject().getAdditionalStatsString();
            if (!string.IsNullOrEmpty(additionalStats))
            {
                sb.AppendLine(additionalStats);
            }
            statsText.text = sb.ToString();
        }
    }

    public class ShopStatsTab: ObjectInfoTab<Shop>
    {
        [SerializeField]
        private RectTransform content;

        public override void setObject(Shop shop)
        {
            base.setObject(shop);

            // Panels are reparented with their local layout kept. Inactive children are included,
            // so tabs that are currently hidden also receive the shop.
            foreach (var statsUI in shop.getStatsUIPanels())
            {
                statsUI.transform.SetParent(content, false);
                foreach (var tab in statsUI.GetComponentsInChildren<ObjectInfoTab<Shop>>(true))
                {
                    tab.setObject(shop);
                }
            }
        }
    }
}
