/*
 * Lists products as toggle entries and keeps a working list of the selected ones. setProducts
 * copies the given selection into a list, spawns one entry per product and subscribes to each.
 * Every toggle change then updates the list without adding duplicates and publishes the full
 * selection as a new array.
 */
using System.Linq;
using UnityEngine;

namespace Parkitect.UI
{
	public class ProductSelectWindow : UIWindow
	{
		public delegate void OnProductSelectionChangeHandler(Product[] selectedProducts);
		public OnProductSelectionChangeHandler OnProductSelectionChange;

		[SerializeField]
		private RectTransform content = null;

		private System.Collections.Generic.List<Product> selectedProducts;
		
		public void setProducts(Product[] products, Product[] selectedProducts)
		{
			// ToList copies the array, so changes to the selection never alter the caller's array.
			this.selectedProducts = selectedProducts.ToList();
			
			foreach (Product product in products)
			{
				ProductSelectEntry selectEntry = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.shopProductSelectEntry);
				selectEntry.setProduct(product, selectedProducts.Contains(product));
				selectEntry.transform.SetParent(content.transform, false);
				selectEntry.OnProductSelect += OnProductSelect;
			}
		}

		private void OnProductSelect(Product product, bool selected)
		{
			if (selected && !selectedProducts.Contains(product))
			{
				selectedProducts.Add(product);
			}
			else if(!selected && selectedProducts.Contains(product))
			{
				selectedProducts.Remove(product);
			}

			if (OnProductSelectionChange != null) OnProductSelectionChange(selectedProducts.ToArray());
		}
	}
}
