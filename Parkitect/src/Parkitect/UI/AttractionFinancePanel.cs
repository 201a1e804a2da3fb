/*
 * Shows seven money figures for an attraction as one rich-text block. The text is rebuilt when the
 * attraction is set, when the panel is re-enabled with an attraction present, and on each month
 * change. The month-change subscription is made in setObject and removed when the window closes.
 */
using Parkitect.UI;
using System.Text;
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
    internal class AttractionFinancePanel : ObjectInfoTab<Attraction>
    {
        [SerializeField] private TextMeshProUGUI statsText;

        public override void setObject(Attraction attraction)
        {
            base.setObject(attraction);

            updateStats();

            // Subscribed here and removed only in onWindowClose.
            EventManager.Instance.OnMonthChanged += updateStats;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // OnEnable can run before setObject, so stats are only built once there is an
            // attraction.
            if (getObject() != null)
            {
                updateStats();
            }
        }

        protected override void onWindowClose(UIWindowFrame window)
        {
            base.onWindowClose(window);

            EventManager.Instance.OnMonthChanged -= updateStats;
        }

        private void updateStats()
        {
            // A fresh builder on each call, holding one localized line per figure.
            StringBuilder statsBuilder = new StringBuilder();

            statsBuilder.AppendLine(I18N.GetString("<b>Max revenue per month:</b> {0}", TextUtility.formatMoney(getObject().getMaxRevenuePerMonth())));
            statsBuilder.AppendLine(I18N.GetString("<b>Maintenance cost per month:</b> {0}", TextUtility.formatMoney(getObject().getMaintenanceCost())));
            statsBuilder.AppendLine(I18N.GetString("<b>Max profit per month:</b> {0}", TextUtility.formatMoney(getObject().getMaxProfitPerMonth())));
            statsBuilder.AppendLine(I18N.GetString("<b>Revenue last month:</b> {0}", TextUtility.formatMoney(getObject().getRevenueLastMonth())));
            statsBuilder.AppendLine(I18N.GetString("<b>Profit last month:</b> {0}", TextUtility.formatMoney(getObject().getProfitLastMonth())));
            statsBuilder.AppendLine(I18N.GetString("<b>Total revenue:</b> {0}", TextUtility.formatMoney(getObject().getTotalRevenue())));
            statsBuilder.AppendLine(I18N.GetString("<b>Total profit:</b> {0}", TextUtility.formatMoney(getObject().getTotalProfit())));

            statsText.text = statsBuilder.ToString();
        }
    }
}
