/*
 * Button for one special track segment. Assigning segmentSettings sets the preview sprite and adds
 * a tooltip with the localized name. Switching the toggle on hands those settings to the track
 * builder, and switching it off hands it null.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class TrackBuilderSpecialSegmentEntry : MonoBehaviour
	{
		private SpecialSegmentSettings __segmentSettings;
		public TrackBuilder trackBuilder { get; set; }

		public TrackBuilderToggle toggle { get; private set; }

		public TrackBuilderTooltip tooltip { get; private set; }

		public SpecialSegmentSettings segmentSettings
		{
			get { return this.__segmentSettings; }
			set
			{
				__segmentSettings = value;

				GetComponent<Image>().sprite = value.preview;
				// Each assignment adds another TrackBuilderTooltip component to the object.
				tooltip = this.gameObject.AddComponent<TrackBuilderTooltip>();
				tooltip.title = I18N.GetString(value.displayName);
			}
		}

		private void Awake()
		{
			// toggle is null until Awake has run.
			this.toggle = this.GetComponent<TrackBuilderToggle>();
		}

		public void onChangeValue(bool value)
		{
			if (value)
			{
				this.trackBuilder.changeUseSpecialSegment(this.segmentSettings);
			}
			else
			{
				this.trackBuilder.changeUseSpecialSegment(null);
			}
		}
	}
}
