/*
 * Shows a tracked ride's test statistics as text. It also marks the point of maximum velocity and,
 * when the ride has any drop, the start of the biggest drop with tooltips placed in the world.
 * While enabled, the panel subscribes updateStats to the ride's stats-changed event, and each
 * update rebuilds the whole text and replaces every world tooltip it created. Disabling or
 * destroying the panel removes those tooltips, except while the game is quitting.
 */
using System.Text;
using TMPro;
using System.Collections.Generic;
using UnityEngine;

namespace Parkitect.UI
{
	public class TrackedRideStatsPanel : ObjectInfoTab<Attraction>
	{
		[SerializeField]
		TextMeshProUGUI statsText;

		private TrackedRide trackedRide;

		/// <summary>
		/// World tooltips created by this panel, destroyed only through cleanUpWorldTooltips.
		/// </summary>
		List<WorldTooltip> tooltips = new List<WorldTooltip>();

		public override void setObject(Attraction attraction)
		{
			base.setObject(attraction);

			this.trackedRide = attraction as TrackedRide;
		}

		protected override void OnEnable()
		{
			base.OnEnable ();
			// A non-tracked attraction leaves trackedRide null, so nothing is subscribed and the
			// text is not filled.
			if(this.trackedRide != null) {
				this.trackedRide.OnStatsChanged.mainThreadEvent += this.updateStats;
				updateStats();
			}
		}

		protected override void OnDestroy ()
		{
			base.OnDestroy ();
			if(GameController.Instance.isQuittingGame) {
				return;
			}
			cleanUpWorldTooltips();
		}

		protected override void OnDisable()
		{
			base.OnDisable ();
			// While the game is quitting, both the tooltip cleanup and the unsubscribe are
			// skipped.
			if(GameController.Instance.isQuittingGame) {
				return;
			}
				
			cleanUpWorldTooltips();
			if(this.trackedRide != null) {
				this.trackedRide.OnStatsChanged.mainThreadEvent -= this.updateStats;
			}
		}

		private void updateStats()
		{
			StringBuilder sb = new StringBuilder();

			// The warning comes first when the flag is set, which the laps panel does on a lap
			// change.
			if(this.trackedRide.statsAreOutdated) {
				sb.AppendLine("<color=#ff0000ff><b>" + I18N.GetString("Outdated values. Awaiting new test results...") + "</b></color>");
			}

			sb.AppendLine(I18N.GetString("<b>Velocity (max):</b> {0}",TextUtility.formatVelocity(this.trackedRide.stats.maxVelocity, 2)));
			sb.AppendLine(I18N.GetString("<b>Velocity (avg):</b> {0}",TextUtility.formatVelocity(this.trackedRide.stats.averageVelocity, 2)));
			sb.AppendLine(I18N.GetString("<b>Vertical G (min):</b> {0}",TextUtility.formatGs(this.trackedRide.stats.minVertG)));
			sb.AppendLine(I18N.GetString("<b>Vertical G (max):</b> {0}",TextUtility.formatGs(this.trackedRide.stats.maxVertG)));
			// Lateral lines appear under the same flag that decides whether the graph panel offers
			// a lateral graph.
			if(this.trackedRide.statsTrackLatG) {
				sb.AppendLine(I18N.GetString("<b>Lateral G (min):</b> {0}",TextUtility.formatGs(this.trackedRide.stats.minLatG)));
				sb.AppendLine(I18N.GetString("<b>Lateral G (max):</b> {0}",TextUtility.formatGs(this.trackedRide.stats.maxLatG)));
			}
			sb.AppendLine(I18N.GetString("<b>Longitudinal G (min):</b> {0}",TextUtility.formatGs(this.trackedRide.stats.minLongG)));
			sb.AppendLine(I18N.GetString("<b>Longitudinal G (max):</b> {0}",TextUtility.formatGs(this.trackedRide.stats.maxLongG)));
			sb.AppendLine(I18N.GetString("<b>Drops:</b> {0}",this.trackedRide.stats.drops));
			sb.AppendLine(I18N.GetString("<b>Biggest Drop:</b> {0}",TextUtility.formatDistance(this.trackedRide.stats.biggestDrop)));
			sb.AppendLine(I18N.GetString("<b>Inversions:</b> {0}",this.trackedRide.stats.inversions));
			sb.AppendLine(I18N.GetString("<b>Air Time:</b> {0}",TextUtility.formatTimeSeconds(this.trackedRide.stats.airTime)));
			sb.AppendLine(I18N.GetString("<b>Length:</b> {0}",TextUtility.formatDistance(this.trackedRide.stats.rideLengthDistance)));
			sb.AppendLine(I18N.GetString("<b>Length (underground):</b> {0}",TextUtility.formatDistance(this.trackedRide.stats.rideLengthDistanceUnderground)));

			this.statsText.text = sb.ToString();
		
			// Old tooltips are removed before new ones are added, so each update leaves one
			// current set.
			cleanUpWorldTooltips();

			// The track point at the stored parameter of maximum velocity, together with the track
			// normal there, gives the tooltip's world position.
			this.addWorldTooltip(this.trackedRide.meshGenerator.getTrackPivot(this.trackedRide.Track.getPoint(this.trackedRide.stats.maxVelocityT, 0),this.trackedRide.Track.getNormalPoint(this.trackedRide.stats.maxVelocityT)), I18N.GetString("Maximum Velocity"), TextUtility.formatVelocity(this.trackedRide.stats.maxVelocity, 2));

			// The biggest-drop marker is added only when at least one drop was counted.
			if(this.trackedRide.stats.drops > 0)
			{
				this.addWorldTooltip(this.trackedRide.meshGenerator.getTrackPivot(this.trackedRide.Track.getPoint(this.trackedRide.stats.biggestDropStartT, 0),this.trackedRide.Track.getNormalPoint(this.trackedRide.stats.biggestDropStartT)), I18N.GetString("Biggest Drop"), TextUtility.formatDistance(this.trackedRide.stats.biggestDrop));
			}
		}
		
		private void cleanUpWorldTooltips()
		{
			foreach(WorldTooltip tooltip in this.tooltips)
			{
				GameObject.Destroy(tooltip.gameObject);
			}
			this.tooltips.Clear();
		}

		private void addWorldTooltip(Vector3 position, string primaryText, string secondaryText = "")
		{
			// An empty secondary text hides the second line. Each tooltip is shown immediately and
			// recorded so that cleanUpWorldTooltips can destroy it.
			var twoLineTooltip = GameObject.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.twoLineWorldTooltipGO);
			twoLineTooltip.setData(position, primaryText);

			if(secondaryText.Length > 0) {
				twoLineTooltip.secondaryTooltipText.text = secondaryText;
			} else {
				twoLineTooltip.secondaryTooltipText.gameObject.SetActive(false);
			}

			twoLineTooltip.showInstantly();

			tooltips.Add(twoLineTooltip);
		}
	}
}
