/*
 * Builds a shop's tooltip from its bold name, how many shops with the same reference name the park
 * has, and its maintenance cost. Below that, it adds effect entries for up to three products the
 * shop can sell and a line counting the rest. Shops without products hide the spacer instead.
 */
using System.Text;
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
	public class ShopInfoTooltip : MonoBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI nameText = null;
		[SerializeField]
		private RectTransform spacer = null;

		public void setShop(Shop shop)
		{
			string text = "<b>" + shop.getName() + "</b>";

			int existing = 0;
			// Counts the park's shops that share this shop's reference name; the count line is
			// left out when the count is zero.
			foreach (Shop b in GameController.Instance.park.getShops())
			{
				if (b.getReferenceName() == shop.getReferenceName())
				{
					existing++;
				}
			}

			if (existing != 0)
			{
				text = text + "\n\n" + GlobalStrings.getExistingCountInParkString(existing);
			}

			text = text + "\n\n" + I18N.GetString("<b>Maintenance cost per month:</b> {0}", TextUtility.formatMoney(shop.getMaintenanceCost()));

			nameText.text = text;
		    
            ProductShop productShop = shop as ProductShop;

		    if (productShop != null && productShop.getPossibleProducts().Length > 0)
			{
				Product[] possibleProducts = productShop.getPossibleProducts();
				for (int i = 0; i < Mathf.Min(3, possibleProducts.Length); i++)
				{
					ShopProductEffectsInfoEntry entry = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.shopProductEffectsInfoEntryGO, this.transform, false);
					entry.setProduct(possibleProducts[i]);
				}

				if (possibleProducts.Length > 3)
				{
					TextMeshProUGUI moreText = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.productEffectEntryMoreGO, this.transform, false);
					// E.g. five possible products give three entries and "...and 2 more".
					moreText.text = I18N.GetPluralString("...and {0} more", "...and {0} more", possibleProducts.Length - 3, possibleProducts.Length - 3);
				}
			}
			else
			{
				spacer.gameObject.SetActive(false);
			}
		}
	}
}
