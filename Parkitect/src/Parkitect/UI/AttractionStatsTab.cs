/*
 * Follows the same flow as the settings tab but with the attraction's stats panels. Each panel is
 * reparented under content, and every ObjectInfoTab inside it, inactive ones included, receives
 * the attraction.
 */
using UnityEngine;

namespace Parkitect.UI {
	public class AttractionStatsTab : ObjectInfoTab<Attraction> {
		[SerializeField] private RectTransform content = null; // List of UI panels

		public override void setObject(Attraction attraction) {
			base.setObject(attraction);

			foreach (RectTransform panel in attraction.getStatsUIPanels()) {
				panel.transform.SetParent(content, false);
				foreach (ObjectInfoTab<Attraction> tab in panel.GetComponentsInChildren<ObjectInfoTab<Attraction>>(
					true)) {
					tab.setObject(attraction);
				}
			}
		}
	}
}
