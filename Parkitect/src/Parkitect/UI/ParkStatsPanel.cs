/*
 * A stats panel with a header, a separator line and body text; setting title to null hides both
 * header and line, leaving only the body.
 */
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
	public class ParkStatsPanel : MonoBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI header;

		[SerializeField]
		private TextMeshProUGUI content;

		[SerializeField]
		private RectTransform line;

		public string title
		{
			get
			{
				return this.header.text;
			}
			set
			{
				this.line.gameObject.SetActive(value != null);
				this.header.gameObject.SetActive(value != null);
				this.header.text = value;
			}
		}

		public string text
		{
			get
			{
				return this.content.text;
			}
			set
			{
				this.content.text = value;
			}
		}
	}
}
