/*
 * Shows one text block of an attraction's history and capacity figures. updateStats rebuilds the
 * whole text from the attraction on setObject, on each OnEnable once an attraction is set, and on
 * the three customer-count events. Those events are unsubscribed in onWindowClose.
 */
using System.Text;
using TMPro;
using UnityEngine;

namespace Parkitect.UI {
	public class AttractionStatsPanel : ObjectInfoTab<Attraction> {
		[SerializeField] private TextMeshProUGUI statsText = null;

		public override void setObject(Attraction attraction) {
			base.setObject(attraction);
			updateStats();

			attraction.OnCustomersCountChanged.mainThreadEvent += updateStats;
			attraction.OnMissedCustomersLastMonthCountChanged.mainThreadEvent += updateStats;
			attraction.OnCustomersLastMonthCountChanged.mainThreadEvent += updateStats;
		}

		/// <summary>
		/// Rebuilds on each enable once setObject has given the panel an attraction; before that,
		/// getObject is null and nothing is drawn.
		/// </summary>
		protected override void OnEnable() {
			base.OnEnable();

			if (getObject() != null) {
				updateStats();
			}
		}

		protected override void onWindowClose(UIWindowFrame window) {
			base.onWindowClose(window);
			getObject().OnCustomersCountChanged.mainThreadEvent -= updateStats;
			getObject().OnMissedCustomersLastMonthCountChanged.mainThreadEvent -= updateStats;
			getObject().OnCustomersLastMonthCountChanged.mainThreadEvent -= updateStats;
		}

		private void updateStats() {
			// Lines are appended in a fixed order, each through I18N so its label is translated.
			StringBuilder stringBuilder = new StringBuilder();

			stringBuilder.AppendLine(I18N.GetString("<b>Constructed:</b> {0}",
				TextUtility.formatDate(getObject().spawnedAtTime)));
			stringBuilder.AppendLine(
				I18N.GetString("<b>Capacity:</b> {0}", TextUtility.formatNumber(getObject().getSeatCount())));
			stringBuilder.AppendLine(I18N.GetString("<b>Customers:</b> {0}",
				TextUtility.formatNumber(getObject().customersCount)));
			stringBuilder.AppendLine(I18N.GetString("<b>Theoretical amount of customers per month:</b> {0}",
				TextUtility.formatNumber(getObject().getMaxCustomersPerMonth())));
			stringBuilder.AppendLine(I18N.GetString("<b>Customers last month:</b> {0}",
				TextUtility.formatNumber(getObject().customersLastMonthCount)));
			stringBuilder.AppendLine(I18N.GetString("<b>Missed customers last month:</b> {0}",
				TextUtility.formatNumber(getObject().missedCustomersLastMonthCount)));
			stringBuilder.AppendLine(I18N.GetString("<b>Favorite of:</b> {0}",
				TextUtility.formatNumber(getObject().getFavoritesCount())));
			// The average wait is rounded to the nearest multiple of 15 before formatting: 37
			// gives round(2.47) = 2, shown as 30.
			stringBuilder.AppendLine(I18N.GetString("<b>Average queue time:</b> {0}",
				TextUtility.formatTime(Mathf.RoundToInt(getObject().getAverageWaitingTime() / 15f) * 15)));

			// Rain and temperature lines are added only for rain protection above 0.5, or for a
			// HOT or COLD preference; other preferences add nothing.
			if (getObject().getRainProtection() > 0.5f) {
				stringBuilder.AppendLine(GlobalStrings.POPULARITY_ICON_RAIN + " " +
				                         GlobalStrings.POPULARITY_INCREASE_RAIN);
			}

			if (getObject().temperaturePreference == TemperaturePreference.HOT) {
				stringBuilder.AppendLine(GlobalStrings.POPULARITY_ICON_HIGH_TEMPERATURE + " " +
				                         GlobalStrings.POPULARITY_INCREASE_HIGH_TEMPERATURES);
			} else if (getObject().temperaturePreference == TemperaturePreference.COLD) {
				stringBuilder.AppendLine(GlobalStrings.POPULARITY_ICON_LOW_TEMPERATURE + " " +
				                         GlobalStrings.POPULARITY_INCREASE_LOW_TEMPERATURES);
			}

			statsText.text = stringBuilder.ToString();
		}
	}
}
