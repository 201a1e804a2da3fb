/*
 * Shows cleaning details for a shop: when it was last cleaned, and its dirtiness as a percentage
 * and a colored slider. setObject subscribes the redraw to state, dirtiness and cleaning events,
 * and for product shops to resource orders as well. It then hides the dirtiness controls for shops
 * that cannot be cleaned and draws once, and onWindowClose removes those handlers.
 */
using System.Text;
using Parkitect.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShopInfoPanel : ObjectInfoTab<Shop>
{
    [SerializeField]
    private TextMeshProUGUI infoText = null;
	[SerializeField]
	private PaletteGradient sliderColorPaletteGradient = null;
	[SerializeField]
	private RectTransform dirtinessLabel = null;
	[SerializeField]
	private Slider dirtinessSlider = null;
	[SerializeField]
	private TextMeshProUGUI dirtinessPercentText = null;

	public override void setObject(Shop shop)
	{
		base.setObject(shop);

		shop.OnStateChanged.mainThreadEvent += updateInfoTextUI;
		shop.OnDirtinessChanged.mainThreadEvent += updateInfoTextUI;
		shop.OnShopCleaned.mainThreadEvent += updateInfoTextUI;
	    if (shop is ProductShop)
	        ((ProductShop)shop).OnResourcesOrdered += updateInfoTextUI;

		if (!getObject().canBeCleaned)
		{
			dirtinessLabel.gameObject.SetActive(false);
			dirtinessSlider.gameObject.SetActive(false);
			dirtinessPercentText.gameObject.SetActive(false);
		}
	    
        updateInfoTextUI();
	}

	protected override void onWindowClose(UIWindowFrame window)
	{
        base.onWindowClose(window);

		getObject().OnStateChanged.mainThreadEvent -= updateInfoTextUI;
		getObject().OnDirtinessChanged.mainThreadEvent -= updateInfoTextUI;
		getObject().OnShopCleaned.mainThreadEvent -= updateInfoTextUI;
		if (getObject() is ProductShop)
			((ProductShop)getObject()).OnResourcesOrdered -= updateInfoTextUI;
	}

	private void updateInfoTextUI()
	{
		StringBuilder infoBuilder = new StringBuilder();

		if (getObject().canBeCleaned)
			infoBuilder.AppendLine(I18N.GetString("<b>Last cleaned:</b> {0}", TextUtility.formatDate(getObject().lastCleanedTime)));

		// For shops that cannot be cleaned the text ends up empty.
		infoText.text = infoBuilder.ToString();

		// Dirtiness is read as a 0 to 1 fraction, and the fill color samples the gradient at 1
		// minus dirtiness, so a dirtiness of 0.25 reads the gradient at 0.75.
		if (getObject().canBeCleaned)
		{
			float dirtiness = getObject().dirtiness;

			dirtinessPercentText.text = TextUtility.formatPercentage(dirtiness, 0);

			dirtinessSlider.normalizedValue = dirtiness;

			dirtinessSlider.fillRect.GetComponent<Image>().color = sliderColorPaletteGradient.gradient.Evaluate(1 - dirtiness);
		}
	}
}
