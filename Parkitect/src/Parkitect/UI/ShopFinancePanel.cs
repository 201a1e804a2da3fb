/*
 * Shows a shop's finance figures in one text block: monthly maintenance cost, last month's revenue
 * and profit, and lifetime revenue and profit. setObject draws once and then redraws on every
 * month change. OnEnable redraws when the tab is shown again, and closing the window drops the
 * month subscription.
 */
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
    class ShopFinancePanel : ObjectInfoTab<Shop>
    {
        [SerializeField]
        private TextMeshProUGUI statsText = null;
        
        public override void setObject(Shop shop)
        {
            base.setObject(shop);

            updateStats();
            EventManager.Instance.OnMonthChanged += updateStats;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Skipped until setObject has assigned a shop, since updateStats reads every figure
            // from getObject.
            if (getObject() != null)
                updateStats();
        }

        protected override void onWindowClose(UIWindowFrame window)
        {
            base.onWindowClose(window);

            EventManager.Instance.OnMonthChanged -= updateStats;
        }

        /// <summary>
        /// Rebuilds the whole text on each call; each figure is formatted as money and placed into
        /// a localized template, one per line.
        /// </summary>
        private void updateStats()
        {
            StringBuilder statsBuilder = new StringBuilder();
            statsBuilder.AppendLine(
                I18N.GetString("<b>Maintenance cost per month:</b> {0}", TextUtility.formatMoney(getObject().getMaintenanceCost()))
            );
            statsBuilder.AppendLine(
                I18N.GetString("<b>Revenue last month:</b> {0}", TextUtility.formatMoney(getObject().getRevenueLastMonth())));
            statsBuilder.AppendLine(
                I18N.GetString("<b>Profit last month:</b> {0}", TextUtility.formatMoney(getObject().getProfitLastMonth())));
            statsBuilder.AppendLine(
                I18N.GetString("<b>Total revenue:</b> {0}", TextUtility.formatMoney(getObject().getTotalRevenue())));
            statsBuilder.AppendLine(
                I18N.GetString("<b>Total profit:</b> {0}", TextUtility.formatMoney(getObject().getTotalProfit())));

            statsText.text = statsBuilder.ToString();
        }
    }
}
