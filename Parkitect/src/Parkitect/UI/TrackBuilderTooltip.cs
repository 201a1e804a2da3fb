/*
 * Shows a rich-text tooltip when the pointer enters a track builder control and hides it when the
 * pointer leaves. The tooltip has a bold localized title, an optional localized description, and
 * then a red bullet list of reasons the option can't be built. extractString yields the raw title
 * and description strings.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Parkitect.UI
{
	/// <summary>
	/// use this for defining tooltips for the new track builder ui
	/// </summary>
	public class TrackBuilderTooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IExtractString
	{
		public string title;

		[TextAreaAttribute]
		public string description;

		[System.NonSerialized]
		public List<string> cantBuildReasons;

		private System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();

		public void OnPointerEnter(PointerEventData eventData)
		{
			// The one builder is reused for every hover by resetting its length.
			this.stringBuilder.Length = 0;
			this.stringBuilder.Append("<b>").Append(I18N.GetString(this.title)).Append("</b>");

			if (!string.IsNullOrEmpty(this.description))
			{
				this.stringBuilder.Append("\n\n").Append(I18N.GetString(this.description));
			}

			if (this.cantBuildReasons != null && this.cantBuildReasons.Count > 0)
			{
				this.stringBuilder.Append("\n");
				foreach (string s in this.cantBuildReasons)
				{
					// Reasons are appended as given, without passing through I18N.
					this.stringBuilder.Append("\n").Append("<color=red>• ").Append(s).Append("</color>");
				}
			}

			UITooltipController.Instance.showTooltip(this.stringBuilder.ToString(), false, 4f);
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			UITooltipController.Instance.hideTooltip();
		}

		public IEnumerable<object> extractString()
		{
			// Either value may be null or empty, for example a tooltip without a description.
			yield return this.title;
			yield return this.description;
		}
	}
}
