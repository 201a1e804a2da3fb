/*
 * Builder list entry for shops that shows no plain-text tooltip and instead builds a shop info
 * tooltip from UIAssetManager's prefab, filled with the entry's item cast to Shop.
 */
using UnityEngine;

namespace Parkitect.UI
{
	public class ShopBuilderEntry : UIItemEntry
	{
	
		protected override string getTooltip(SerializedMonoBehaviour item)
		{
			return null;
		}

		protected override bool hasComplexTooltip()
		{
			return true;
		}

		protected override Transform instantiateTooltipComplex()
		{
			var tooltip = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.shopInfoTooltipGO);
			tooltip.setShop(this.item as Shop);
			return tooltip.transform;
		}

	}
}
