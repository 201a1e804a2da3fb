/*
 * Displays the profit of one product per sale: the product's price in the shop's settings minus
 * the summed cost of its ingredients, each weighted by its chosen percentage. setProduct stores
 * the product and shop and draws once, and updateProfitPerSale can be called again whenever
 * ingredient amounts change.
 */
using System.Text;
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
	public class ProductProfitPerSaleEntry : MonoBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI totalCostsText = null;

		private Product product;
		private ProductShop shop;
		
		public void setProduct(Product product, ProductShop shop)
		{
			this.product = product;
			this.shop = shop;

			updateProfitPerSale();
		}

		public void updateProfitPerSale()
		{
			ProductShopSettings productShopSettings = (ProductShopSettings) shop.getSettings();
			ProductSettings productSettings = productShopSettings.getProductSettings(product);
			float productionCosts = 0.0f;

			foreach (Ingredient ingredient in product.ingredients)
			{
				ResourceSettings resourceSettings = productSettings.getResourceSetting(ingredient.resource);
				productionCosts += resourceSettings.resource.getCosts() * resourceSettings.percentage;
			} 
			
			// E.g. a price of 3.00 with ingredients costing 1.00 at 1.0 and 2.00 at 0.5 gives 3.00
			// - 2.00 = 1.00.
			float profitPerSale = productSettings.price - productionCosts;
			totalCostsText.text = I18N.GetString("Profit per sale: {0}", TextUtility.formatMoney(profitPerSale));
		}
	}
}
