/*
 * Shows an attraction's last test results as one text block. updateStats rebuilds it on setObject,
 * on OnStatsChanged until the window closes, and on each enable once an attraction is set.
 */
using TMPro;
using UnityEngine;

namespace Parkitect.UI {
	class AttractionTestResultsPanel : ObjectInfoTab<Attraction> {
		[SerializeField] private TextMeshProUGUI statsText = null;
		
		public override void setObject(Attraction attraction) {
			base.setObject(attraction);
			updateStats();

			attraction.OnStatsChanged.mainThreadEvent += updateStats;
		}

		protected override void OnEnable() {
			base.OnEnable();
			if (getObject() != null) {
				updateStats();
			}
		}

		protected override void onWindowClose(UIWindowFrame window) {
			base.onWindowClose(window);
			getObject().OnStatsChanged.mainThreadEvent -= updateStats;
		}

		private void updateStats() {
			string infoText = string.Empty;

			// Outdated stats are still printed, below a red warning line.
			if (getObject().statsAreOutdated) {
				infoText += "<color=#ff0000ff><b>" + I18N.GetString("Outdated values. Awaiting new test results...") +
				            "</b></color>\n";
			}

			// Duration is rounded to whole units before formatting. Each rating line is wrapped in
			// a TextMeshPro link whose id names its tooltip description.
			infoText += I18N.GetString("<b>Duration:</b> {0}", TextUtility.formatTime(Mathf.RoundToInt(getObject().duration)));
			infoText += '\n' + string.Format("<link=\"tooltip:DESCRIPTION_EXCITEMENT\">{0}</link>",
				            I18N.GetString("<b>Excitement:</b> {0}", TextUtility.formatExcitementRating(getObject().getExcitementRating())));
			infoText += '\n' + string.Format("<link=\"tooltip:DESCRIPTION_INTENSITY\">{0}</link>",
				            I18N.GetString("<b>Intensity:</b> {0}", TextUtility.formatIntensityRating(getObject().getIntensityRating(), true)));
			infoText += '\n' + string.Format("<link=\"tooltip:DESCRIPTION_NAUSEA\">{0}</link>",
				            I18N.GetString("<b>Nausea:</b> {0}", TextUtility.formatNauseaRating(getObject().getNauseaRating(), true)));
			// Decoration shows the scenery tier for the score, not the raw score.
			infoText += '\n' + string.Format("<link=\"tooltip:DESCRIPTION_DECORATION\">{0}</link>",
				            I18N.GetString("<b>Decoration:</b> {0}",
					            TextUtility.getSceneryRatingTier(getObject().getDecoResultScore())));

			statsText.text = infoText;
		}
	}
}
