/*
 * Reparents each settings panel the attraction supplies under content, then passes the attraction
 * to every ObjectInfoTab inside that panel, inactive ones included.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Parkitect.UI {
	public class AttractionSettingsTab : ObjectInfoTab<Attraction> {
		[SerializeField] private RectTransform content = null;

		public override void setObject(Attraction attraction) {
			base.setObject(attraction);

			List<RectTransform> panels = attraction.getSettingsUIPanels();
			foreach (RectTransform panel in panels) {
				panel.transform.SetParent(content, false);
				foreach (ObjectInfoTab<Attraction> tab in panel.GetComponentsInChildren<ObjectInfoTab<Attraction>>(true)) {
					tab.setObject(attraction);
				}
			}
		}
	}
}
