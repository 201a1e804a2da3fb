/*
 * Fills a tooltip with a blueprint's name, approximate cost, optional manufacturer line,
 * description and preview image, and lets callers append extra text such as a disable reason.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class BlueprintInfoTooltip : MonoBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI nameText;
		[SerializeField]
		private TextMeshProUGUI manufacturerNameText;
		[SerializeField]
		private TextMeshProUGUI descriptionText;
		[SerializeField]
		private TextMeshProUGUI priceText;
		[SerializeField]
		private RawImage image;

		private Color originalColor;

		private void Awake()
		{
			// The prefab's description color is kept so setBlueprintFile can restore it each time
			// a description is shown.
			this.originalColor = this.descriptionText.color;
		}

		public void setBlueprintFile(BlueprintFile blueprintFile)
		{
			this.nameText.text = blueprintFile.getName();
			this.priceText.text = "~" + TextUtility.formatMoney(blueprintFile.blueprintHeader.approximateCost);
			// An empty manufacturer or description hides that text object, and this class never
			// reactivates it.
			if (string.IsNullOrEmpty(blueprintFile.blueprintHeader.manufacturerName))
			{
				this.manufacturerNameText.gameObject.SetActive(false);
			}
			else
			{
				this.manufacturerNameText.text = I18N.GetString("by {0}", new object[]
				{
					blueprintFile.blueprintHeader.manufacturerName
				});
			}
			string description = blueprintFile.getDescription();
			if (string.IsNullOrEmpty(description))
			{
				this.descriptionText.gameObject.SetActive(false);
			}
			else
			{
				this.descriptionText.text = description;
				this.descriptionText.color = this.originalColor;
			}
			this.image.texture = blueprintFile.getPreviewImage();
		}

		public void addText(string additionalText)
		{
			// Appended text is separated from existing text by a blank line; if the text is empty,
			// it is added with no gap.
			if (!string.IsNullOrEmpty(this.descriptionText.text))
			{
				additionalText = "\n\n" + additionalText;
			}
			TextMeshProUGUI textMeshProUGUI = this.descriptionText;
			textMeshProUGUI.text += additionalText;
		}
	}
}
