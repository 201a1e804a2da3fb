/*
 * Shows one ingredient row of a product shop: the resource name, how much is in stock and in
 * transit, and the cost of the chosen amount. setResourceSettings must be called first; it stores
 * the settings and shop, subscribes to the content events of both containers and fills every text.
 * After that, the slider writes the percentage back and raises OnCostsChanged so listeners can
 * recompute totals, and OnDestroy removes the two subscriptions.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class ProductIngredientEntry : MonoBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI nameText = null;
		[SerializeField]
		private TextMeshProUGUI stockText = null;
		[SerializeField]
		private TextMeshProUGUI orderedText = null;
		[SerializeField]
		private TextMeshProUGUI costsText = null;
		[SerializeField]
		private Slider amountSlider = null;

		/// <summary>
		/// Raised after every cost refresh, including the first one inside setResourceSettings; it
		/// carries no arguments, so listeners re-read the settings themselves.
		/// </summary>
		public event OnCostsChangedHandler OnCostsChanged;
		public delegate void OnCostsChangedHandler();

		private ResourceSettings resourceSettings;

		private ProductShop shop;
		
		public void setResourceSettings(ResourceSettings resourceSettings, Ingredient ingredient, ProductShop shop)
		{
			this.resourceSettings = resourceSettings;
			this.shop = shop;

			shop.stock.OnContentChanged.mainThreadEvent += updateStockContents;
			shop.resourcesInTransit.OnContentChanged.mainThreadEvent += updateStockContents;

			nameText.text = resourceSettings.resource.getName();
			updateStockContents();
			updateCosts();

			if (ingredient.tweakable)
			{
				amountSlider.value = resourceSettings.percentage;
			}
			else
			{
				amountSlider.gameObject.SetActive(false);
			}
		}

		private void OnDestroy()
		{
			shop.stock.OnContentChanged.mainThreadEvent -= updateStockContents;
			shop.resourcesInTransit.OnContentChanged.mainThreadEvent -= updateStockContents;
		}

		public void onPercentageChanged(float value)
		{
			resourceSettings.percentage = value;
			
			updateCosts();
		}

		private void updateStockContents()
		{
			stockText.text = shop.stock.getAmount(resourceSettings.resource).ToString("F2");
			orderedText.text = shop.resourcesInTransit.getAmount(resourceSettings.resource).ToString("F2");
		}

		private void updateCosts()
		{
			// Cost is the unit cost times the chosen percentage, e.g. a unit cost of 2.00 at 0.5
			// shows 1.00.
			costsText.text = TextUtility.formatMoney(resourceSettings.resource.getCosts() * resourceSettings.percentage);

			if (OnCostsChanged != null) OnCostsChanged();
		}
	}
}
