/*
 * Product shop whose product list is borrowed from another shop prefab, found by a saved reference
 * name.
 */
using UnityEngine;

class CustomizableProductShop : ProductShop {

	[Serialized]
	public string mirroredShopReferenceName { get; private set; }

	public override Product[] getPossibleProducts() {
        // A name with no matching prefab yields an empty product list.
        ProductShop originalProductShop = ScriptableSingleton<AssetManager>.Instance.getPrefab<ProductShop>(mirroredShopReferenceName);
        if (originalProductShop != null) {
            return originalProductShop.products;
        } else {
            return new Product[0];
        }
	}

	/// <summary>
	/// Returns whether the mirror changed. Null clears the name and cached settings, and the same
	/// shop again does nothing. A new shop resets cached settings, reloads the initial products and
	/// rechecks ingredient orders.
	/// </summary>
	public bool setMirroredShop(ProductShop productShopGO) {
		if (productShopGO == null && mirroredShopReferenceName != null) {
			mirroredShopReferenceName = null;
			__productShopSettings = null;
			return true;
		}

		if (productShopGO == null) {
			return false;
		}

		string productNameReference = productShopGO.getReferenceName();
		if (productNameReference.Equals(this.mirroredShopReferenceName)) {
			return false;
		} else {
			this.mirroredShopReferenceName = productNameReference;
			this.__productShopSettings = null;
			updateInitialProducts();
			checkOrderIngredients();
			return true;
		}
	}

	/// <summary>
	/// Platform spawning is forced on for this shop.
	/// </summary>
	protected override bool alwaysSpawnPlatform() {
		return true;
	}
}
