/*
 * Shop that shows its balloon stock as balloons tied to an attachment point and sells them by
 * handing over the first one. With resources off, or as a preview, it starts with ten and refills
 * below ten. With resources on, the count follows the balloon resource stock, and each balloon
 * that detaches unsold costs one unit of stock. Detach notifications return through
 * onBalloonDetached. Color changes in the product settings repaint the attached balloons.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BalloonShop : ProductShop {

    public Transform balloonAttachmentPoint;

    /// <summary>
    /// Balloons currently tied to the shop; index 0 is the next one sold.
    /// </summary>
    private List<Balloon> attachedBalloons = new List<Balloon>(); 

    public override void Initialize(){
        base.Initialize();

        // Ten balloons are added up front when resources are off or this is a preview
        // (dontSerialize).
        if( !GameController.Instance.park.settings.resourcesEnabled || dontSerialize){
			for( int i = 0; i < 10; i++ ){
				attachNewBalloonToShop();
            }
        }

        if( dontSerialize ){
            // A preview shop drags its balloons along as it moves.
            StartCoroutine(additionalBuildPreviewBalloonForce());
        }else{
			updateBalloonCountBasedOnStockContent();
		}

        // Any product's color change repaints all attached balloons, not only those of that
        // product.
        foreach(KeyValuePair<string, ProductSettings> item in ((ProductShopSettings)getSettings()).productNameSettingsAssoc ) {
            ProductSettings settings = item.Value;
            item.Value.OnColorsChanged += () =>{
                changeColorsOfAttachedBalloons(settings.colors);
            };
        }
    }

    protected override void onKill() {
        // Unhooks and unanchors each balloon without calling detach; a balloon still simulating
        // then detaches itself in its next fixed update because it has no anchor and no
        // ConstantForce.
        foreach( Balloon b in attachedBalloons ){
            b.OnDetached -= onBalloonDetached;
            b.attachedTo = null;
        }
        attachedBalloons.Clear();

        base.onKill();
    }

	protected override void OnDestroy() {
		base.OnDestroy();

        // For a preview shop, remaining attached balloons are killed with it.
        if( dontSerialize ){
            foreach( Balloon b in attachedBalloons ){
                b.Kill();
            }
        }
	}

    public override void setSelectedProducts(Product[] products) {
        base.setSelectedProducts(products);

        ProductShopSettings settings = getSettings() as ProductShopSettings;

        // Iterates backwards because detach calls onBalloonDetached, which removes the balloon
        // from this list.
        for( int i = attachedBalloons.Count - 1; i >= 0; i--){
            Balloon b = attachedBalloons[i];

            if( !settings.getProductSettings(b).selected ){
                b.detach();
            }
        }
    }

    private IEnumerator additionalBuildPreviewBalloonForce(){
        Vector3 lastShopPosition = transform.position;

        while( true ){
            foreach( Balloon b in attachedBalloons ){
                // Balloons move by 80% of the shop's per-frame movement; a 1-unit shop move shifts
                // them 0.8.
                b.transform.position += (transform.position - lastShopPosition)*0.8f;
            }

            lastShopPosition = transform.position;

            yield return null;
        }
    }

	public override void onReceiveResourceDelivery(ResourceDelivery resourceDelivery) {
		base.onReceiveResourceDelivery(resourceDelivery);
		updateBalloonCountBasedOnStockContent();
	}

	private void updateBalloonCountBasedOnStockContent() {
		// Only adds balloons up to the stock amount and never removes any; for example, stock 7
		// with 4 attached adds 3.
		float neededBalloons = stock.getAmount(ScriptableObjectPrefab.BalloonResource);
		for( int i = attachedBalloons.Count; i < neededBalloons; i++ ){
			attachNewBalloonToShop();
		}
	}

    private void attachNewBalloonToShop(){
        // With no selected products there is nothing to instantiate.
        if( selectedProducts.Length <= 0 ){
            return;
        }

        Balloon balloon = Instantiate(
            selectedProducts[Random.Range(0, selectedProducts.Length)], Vector3.zero, Quaternion.identity
        ) as Balloon;
        balloon.boughtFrom = this;
        // Shop balloons get a random length of 0.1–0.5 and, outside previews, a weak spring of
        // 0.5–2 instead of the default 30.
        balloon.stringLength = Random.Range(0.1f, 0.5f);
        if( !isPreview ) {
            balloon.stringForce = Random.Range(0.5f, 2f);
        }
        balloon.attachedTo = balloonAttachmentPoint;
        balloon.dontSerialize = true;
        balloon.isPreview = isPreview;
        balloon.OnDetached += onBalloonDetached;

        balloon.Initialize();

        ProductSettings settings = ((ProductShopSettings)getSettings()).getProductSettings(balloon);
        if( settings.colors != null ){
            CustomColors colors = balloon.GetComponent<CustomColors>();
            colors.slot0Initialization = CustomColors.InitializationOption.IGNORE;
            // Each balloon receives its own copy of the configured colors rather than a shared
            // array.
            colors.setColors((Color[]) settings.colors.Clone());
        }

        attachedBalloons.Add(balloon);
    }

    private void changeColorsOfAttachedBalloons(Color[] colors){
        for (int i = 0; i < attachedBalloons.Count; i++){
            // With no product colors, each balloon gets its own random saturated color; colors is
            // reset to null so every iteration takes this branch.
            if( colors == null ){
                colors = new [] {Utility.RandomSaturatedColor()};
                attachedBalloons[i].GetComponent<CustomColors>().setColors(colors);
                colors = null;
            }else{
                Color[] cloned = (Color[])colors.Clone();

                attachedBalloons[i].GetComponent<CustomColors>().setColors(cloned);
            }
		}
    }

    /// <summary>
    /// Resources off keeps the shop at ten by attaching a replacement. Resources on takes the lost
    /// balloon out of stock and reruns the ingredient order check.
    /// </summary>
    private void onBalloonDetached(Balloon balloon){
        attachedBalloons.Remove(balloon);
        if( !GameController.Instance.park.settings.resourcesEnabled ){
            if( attachedBalloons.Count < 10 ){
                attachNewBalloonToShop();
            }
        }else{
		    stock.modify(ScriptableObjectPrefab.BalloonResource, -1);
		    checkOrderIngredients();
        }
    }

    protected override Product instantiateProduct(ProductSettings productSettings, GameObject productGO) {
        // Requires at least one attached balloon; the first is sold and unhooked first so the sale
        // is not treated as a detach.
        Balloon ballon = attachedBalloons[0];
        attachedBalloons.RemoveAt(0);
        ballon.OnDetached -= onBalloonDetached;

        if( !GameController.Instance.park.settings.resourcesEnabled ){
            attachNewBalloonToShop();
        }

        // Resets the balloon to guest-held settings: saved with the game, force 30, a fresh random
        // length, no motion and stretching on.
        ballon.dontSerialize = false;
        ballon.stringForce = 30;
        ballon.resetStringLength();
        ballon.rigidbody.velocity = Vector3.zero;
        ballon.rigidbody.angularVelocity = Vector3.zero;
        ballon.stretch = true;
        return ballon;
    }
    
    protected override float calculateInterest( Person person ) {
        // Interest falls from 1 at zero happiness to 0.1 at full, divided by one plus balloons
        // already owned; happiness 0.5 with one balloon gives 0.55/2 = 0.275.
        return Mathf.Lerp(1, 0.1f, person.Happiness) / (1 + person.getFromInventoryCount<Balloon>());
    }
}
