/*
 * A product shop that runs a stock-based update after base initialization when it is serializable,
 * and again after each resource delivery. When an unsaved instance is destroyed, it kills every
 * product in its attachedProducts list.
 */
using System.Collections.Generic;
using UnityEngine;

public class ProductShopWithProductsAttached : ProductShop
{
    private List<Product> attachedProducts = new List<Product>();

    public override void Initialize()
    {
        base.Initialize();
        
        if (!dontSerialize)
        {
            this.updateBalloonCountBasedOnStockContent();
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (dontSerialize)
        {
            foreach (Product p in attachedProducts)
            {
                p.Kill();
            }
        }
    }

    public override void onReceiveResourceDelivery(ResourceDelivery resourceDelivery)
    {
        base.onReceiveResourceDelivery(resourceDelivery);
        // Runs after the base has added the delivered stock and re-checked ingredients.
        this.updateBalloonCountBasedOnStockContent();
    }

    private void updateBalloonCountBasedOnStockContent()
    {
    }
}
