/*
 * Sets the layout element's preferred height to the tallest height the rect has ever had, capped
 * at 40% of the screen height, so the box grows but never shrinks.
 */
using UnityEngine;
using UnityEngine.UI;

public class DescriptionMinSize : MonoBehaviour
{
	private RectTransform rectTransform;

	private LayoutElement layoutElement;

	private float requiredSize;

	private void Awake()
	{
		this.rectTransform = base.GetComponent<RectTransform>();
		this.layoutElement = base.GetComponent<LayoutElement>();
	}

	private void LateUpdate()
	{
		// A zero height, such as before layout has run, is skipped so it never counts.
		if (this.rectTransform.rect.height <= 0f)
		{
			return;
		}
		this.requiredSize = Mathf.Max(this.requiredSize, this.rectTransform.rect.height);
		if (this.requiredSize > Screen.height * 0.4f)
		{
			this.layoutElement.preferredHeight = Screen.height * 0.4f;
		}
		else
		{
			this.layoutElement.preferredHeight = this.requiredSize;
		}
	}
}
