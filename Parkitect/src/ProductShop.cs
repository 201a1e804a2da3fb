/*
 * A shop component that sells a chosen subset of its possible products to guests, takes ingredient
 * resources from its stock for each sale, and orders more from the park when stock runs low.
 * Per-product prices, selection and resource percentages live in a lazily built
 * ProductShopSettings keyed by product reference name. selectedProducts is rebuilt from those
 * selection flags in Initialize, or set directly by setSelectedProducts. checkOrderIngredients is
 * the central recalculation: it runs after start, on opening, after each sale and after each
 * delivery, and updates hasSellableProducts, the out-of-resources state, its info pip and the
 * shutters. checkShopKeeper runs on start and on every state change to hire or remove a keeper,
 * and canBeUsed refuses guests while a required keeper is missing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Parkitect.UI;
using UnityEngine;

public class ProductShop : Shop
{
    /// <summary>
    /// All products this shop type can offer. getPossibleProducts returns it unless overridden, and
    /// the stat checks below read this field directly.
    /// </summary>
    public Product[] products;
    public virtual Product[] getPossibleProducts()
    {
        return this.products;
    }

    public delegate void OnOutOfResourcesChangedHandler();
    public delegate void OnResourcesOrderedHandler();

    public event OnOutOfResourcesChangedHandler OnOutOfResourcesChanged;
    public event OnResourcesOrderedHandler OnResourcesOrdered;

    /// <summary>
    /// Raised by setShopkeeper; Initialize subscribes updateShutterState to it.
    /// </summary>
    public MainThreadEvent OnShopkeeperChanged = new MainThreadEvent();

    /// <summary>
    /// When it is already set before Initialize, for example by loading, Initialize registers this
    /// shop with it. Afterwards, change it only through setDepot so that the depot's connections
    /// stay in step.
    /// </summary>
    [Serialized]
    public Depot depot { get; private set; }
    
    public Shopkeeper shopkeeper { get; private set; }
    public bool requiresShopkeeper = true;

    /// <summary>
    /// Starts empty so the loops over it work before Initialize. Whenever it is replaced, the three
    /// sellsFood caches must be marked dirty.
    /// </summary>
    public Product[] selectedProducts { get; protected set; } = new Product[0];
    /// <summary>
    /// Set only by checkOrderIngredients, when the stock of some ingredient of a selected product
    /// is below one serving's amount.
    /// </summary>
    public bool isOutOfResources { get; private set; }
    
    /// <summary>
    /// Setting it also switches the dirty-fog particle emission; clean resets it once the shop is
    /// fully clean.
    /// </summary>
    [Serialized]
    [DontSerializeIfValue(false)]
    [DontSerializeIn(SerializationContext.Context.Blueprint)]
    public bool servesPoisonedFood
    {
        get { return __servesPoisonedFood;
        }
        set
        {
            __servesPoisonedFood = value;
            checkDirtyParticles(value);
        }
    }
    
    private bool __servesPoisonedFood;

    /// <summary>
    /// The fog prefab is instantiated as a child only the first time the flag is turned on. Turning
    /// the flag off before that finds no particles and does nothing. Later toggles only switch the
    /// emission of the cached systems.
    /// </summary>
    private void checkDirtyParticles(bool enabled)
    {
        if(enabled && dirtyFogParticles == null)
        {
            GameObject gameObject = Instantiate<GameObject>(dirtyFogGO, transform);
            gameObject.transform.localPosition = Vector3.zero;
            gameObject.transform.localRotation = Quaternion.identity;
            dirtyFogParticles = gameObject.GetComponentsInChildren<ParticleSystem>();
        }
        
        if(dirtyFogParticles == null) return;
        
        foreach (ParticleSystem p in dirtyFogParticles)
        {
            ParticleSystem.EmissionModule em = p.emission;
            em.enabled = enabled;
        }
    }

    /// <summary>
    /// Only shops flagged needsCleaning accept cleaning.
    /// </summary>
    public override bool canBeCleaned
    {
        get { return needsCleaning; }
    }
    
	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	public Stock stock = new Stock();
	
	/// <summary>
	/// Amounts that are ordered but not yet delivered, kept in step by addOrderedResourceDelivery
	/// and removeOrderedResourceDelivery. Unlike stock, it is not saved.
	/// </summary>
	[NonSerialized]
	public Stock resourcesInTransit = new Stock();

    /// <summary>
    /// True when any selected product touches hunger or thirst. Like the two properties below, it
    /// caches its result until updateInitialProducts or setSelectedProducts sets its dirty flag
    /// again.
    /// </summary>
    public bool sellsFood
    {
        get
        {
            if (__sellsFoodDirty)
            {
                __sellsFoodDirty = false;
                __sellsFood = sellsFoodAffectingHunger || sellsFoodAffectingThirst;
            }
            
            return __sellsFood;
        }
    }
    
    /// <summary>
    /// Both stat properties call checkSellsProductsAffectingStat with its default direction of -1,
    /// so only effects with a negative amount count.
    /// </summary>
    public bool sellsFoodAffectingThirst
    {
        get
        {
            if (__sellsFoodAffectingThirstDirty)
            {
                __sellsFoodAffectingThirstDirty = false;
                __sellsFoodAffectingThirst = checkSellsProductsAffectingStat(ConsumableEffect.AffectedStat.THIRST);
            }

            return __sellsFoodAffectingThirst;
        }
    }

    public bool sellsFoodAffectingHunger
    {
        get
        {
            if (__sellsFoodAffectingHungerDirty)
            {
                __sellsFoodAffectingHungerDirty = false;
                __sellsFoodAffectingHunger = checkSellsProductsAffectingStat(ConsumableEffect.AffectedStat.HUNGER);
            }

            return __sellsFoodAffectingHunger;
        }
    }

    private bool __sellsFood;
    private bool __sellsFoodAffectingHunger;
    private bool __sellsFoodAffectingThirst;

    private bool __sellsFoodDirty = true;
    private bool __sellsFoodAffectingHungerDirty = true;
    private bool __sellsFoodAffectingThirstDirty = true;

    /// <summary>
    /// The park time at which the shop last ran out of resources, or -1 while it is stocked. It is
    /// saved, so the out-of-stock duration survives loading.
    /// </summary>
    [Serialized]
    [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private int outOfResourcesSince = -1;
    private InfoPip outOfResourcesInfoPip;
    /// <summary>
    /// Written by checkOrderIngredients. It is true when at least one selected product can be made
    /// from current stock, or whenever resources are disabled.
    /// </summary>
    private bool hasSellableProducts;

    private ParticleSystem[] dirtyFogParticles;

    public GameObject dirtyFogGO;
    public bool needsCleaning = false;

    protected ProductShopSettings __productShopSettings;
    /// <summary>
    /// Casts the lazily built settings, so getSettings must keep returning a ProductShopSettings.
    /// </summary>
    private ProductShopSettings ProductShopSettings
    {
        get { return (ProductShopSettings)getSettings(); }
    }

    /// <summary>
    /// Order matters here. Settings are built on first use, so updateInitialProducts reads either
    /// the default or the already loaded selection flags. The free-products price reset runs after
    /// selectedProducts is filled, so only selected products get a price of 0.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();
        OnShopkeeperChanged.mainThreadEvent += this.updateShutterState;


        // With resources off there is nothing to wait for, so the shutters open immediately.
        if (!GameController.Instance.park.settings.resourcesEnabled)
        {
            openShutters();
        }

        if(this.depot != null)
        {
            this.depot.onShopConnectionAdded(this);
        }


        if (!this.isPreview)
        {
            this.updateInitialProducts();


            if (this.gameController.park.settings.freeShopProducts)
            {
                foreach (Product product in this.selectedProducts)
                {
                    ProductSettings productSettings = this.ProductShopSettings.getProductSettings(product);
                    productSettings.setPrice(0);
                }
            }
        }
    }
    
    public override void eventStart()
    {
        base.eventStart();
        
        // Previews never check staff and never order stock.
        if (!this.isPreview)
        {
            StartCoroutine(checkStart());
        }
    }

    private IEnumerator checkStart()
    {
        // call after all serialization stuff has been called
        // and all models have been initialized
        yield return null;
        

        this.checkShopKeeper();
        this.checkOrderIngredients();
    }
    
    /// <summary>
    /// Opening triggers a stock check and possible orders, while closing cancels all pending
    /// deliveries for this shop. checkShopKeeper runs in both cases, and on close it removes the
    /// keeper.
    /// </summary>
    protected override void onStateChanged()
    {
        base.onStateChanged();
        this.checkShopKeeper();
        
        if (this.opened)
        {
            this.checkOrderIngredients();
        }
        else
        {
            // remove from delivery if not opened
            this.gameController.park.clearDeliveriesFor(this);
        }
    }
    
    /// <summary>
    /// Built once, on the first call, with one entry per possible product: its selected flag comes
    /// from allProductsSelectedByDefault, its price is the product's default, and each ingredient's
    /// resource settings are keyed by resource reference name, so a repeated name overwrites the
    /// earlier entry. ProductShopSettings.deserialize only fills entries that exist here, so this
    /// has to run before saved settings are applied.
    /// </summary>
    public override ShopSettings getSettings()
    {
        if (this.__productShopSettings == null)
        {
            this.__productShopSettings = new ProductShopSettings();

            foreach (Product product in this.getPossibleProducts())
            {
                ProductSettings productSettings = new ProductSettings();
                productSettings.product = product;
                productSettings.selected = this.allProductsSelectedByDefault();
                productSettings.setPrice(product.defaultPrice);

                foreach (Ingredient ingredient in product.ingredients)
                {
                    productSettings.resourceNameSettingsAssoc[ingredient.resource.getReferenceName()] =
                        ingredient.resource.getResourceSettings();
                }


                this.__productShopSettings.productNameSettingsAssoc[product.getReferenceName()] = productSettings;
            }
        }

        return this.__productShopSettings;
    }

    /// <summary>
    /// Determines if a shop sells a product that would affect any stat.
    /// </summary>
    /// <param name="affectedStat">The affected stat.</param>
    /// <param name="effectDirection">if set to &gt; 0 only positive effects will be taken in account.
    /// if set to &lt; 0 only negative effects be taken in account. Otherwise, both will be taken in account.</param>
    /// <returns>
    ///   <c>true</c> if [contains products affecting stat] [the specified affected stat]; otherwise, <c>false</c>.
    /// </returns>
    private bool checkSellsProductsAffectingStat(ConsumableEffect.AffectedStat affectedStat, int effectDirection = -1)
    {
        // Scans selected products, then their ingredients, then each ingredient resource's
        // effects, and returns on the first match. A direction of 0 accepts any sign. Mathf.Sign
        // returns 1 for zero, so an effect amount of zero counts as positive.
        for (int j = 0; j < this.selectedProducts.Length; ++j)
        {
            Product product = this.selectedProducts[j];

            for (int k = 0; k < product.ingredients.Length; ++k)
            {
                Ingredient resource = product.ingredients[k];

                for (int i = 0; i < resource.resource.effects.Length; ++i)
                {
                    ConsumableEffect effect = resource.resource.effects[i];

                    if (effect.affectedStat == affectedStat)
                    {
                        if (effectDirection == 0 || Mathf.Sign(effect.amount) == Mathf.Sign(effectDirection))
                        {
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }

   
    /// <summary>
    /// Determines if this instance sells a product that could affect any stat.
    /// </summary>
    /// <param name="affectedStat">The affected stat.</param>
    /// <param name="effectDirection">if set to &gt; 0 only positive effects will be taken in account.
    /// if set to &lt; 0 only negative effects be taken in account. Otherwise, both will be taken in account.</param>
    /// <returns>
    ///   <c>true</c> if [contains products affecting stat] [the specified affected stat]; otherwise, <c>false</c>.
    /// </returns>
    public bool checkCanSellProductsAffectingStat(ConsumableEffect.AffectedStat affectedStat, int effectDirection = -1)
    {
        // Same scan as checkSellsProductsAffectingStat, but over the products field. Unselected
        // products therefore count too, and an override of getPossibleProducts is not consulted.
        for (int j = 0; j < this.products.Length; ++j)
        {
            Product product = this.products[j];

            for (int k = 0; k < product.ingredients.Length; ++k)
            {
                Ingredient resource = product.ingredients[k];

                for (int i = 0; i < resource.resource.effects.Length; ++i)
                {
                    ConsumableEffect effect = resource.resource.effects[i];

                    if (effect.affectedStat == affectedStat)
                    {
                        if (effectDirection == 0 || Mathf.Sign(effect.amount) == Mathf.Sign(effectDirection))
                        {
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }
    
    /// <summary>
    /// Adds every matching effect amount over all products and their ingredients, unselected
    /// products included, so a resource used by two products counts twice. Example: two products,
    /// each with one ingredient whose HUNGER effect is -10, give -20.
    /// </summary>
    public float getTotalStatEffect(ConsumableEffect.AffectedStat affectedStat)
    {
        float totalEffect = 0f;
        
        for (int j = 0; j < this.products.Length; ++j)
        {
            Product product = this.products[j];

            for (int k = 0; k < product.ingredients.Length; ++k)
            {
                Ingredient resource = product.ingredients[k];

                for (int i = 0; i < resource.resource.effects.Length; ++i)
                {
                    ConsumableEffect effect = resource.resource.effects[i];

                    if (effect.affectedStat == affectedStat)
                    {
                        totalEffect += effect.amount;
                    }
                }
            }
        }

        return totalEffect;
    }



    /// <summary>
    /// A null product is rejected before the settings lookup. Otherwise only the price is compared,
    /// so money 5 against price 5 passes. Stock is not checked here (see canProduce), and each call
    /// may also raise the out-of-stock notification.
    /// </summary>
    public bool canSellTo(Person person, Product product)
    {
        this.checkOutOfResourcesMessage();

        return product != null && person.Money >= ((ProductShopSettings)getSettings()).getProductSettings(product).price;
    }

    /// <summary>
    /// hasSellableProducts comes from the last checkOrderIngredients run, so a shop whose selected
    /// products all lack stock turns guests away.
    /// </summary>
    public override bool canBeUsed()
    {
        this.checkOutOfResourcesMessage();

        if (this.requiresShopkeeper)
        {
            if (this.shopkeeper == null)
            {
                return false;
            }
        }

        return this.hasSellableProducts && base.canBeUsed();
    }

    public bool canProduce(Product product)
    {
        // Called on every check, so the out-of-stock notification can fire whenever guests query
        // the shop.
        this.checkOutOfResourcesMessage();

        if (product == null)
        {
            return false;
        }

        if (!GameController.Instance.park.settings.resourcesEnabled)
        {
            return true;
        }


        // Each ingredient needs percentage times defaultAmount in stock, the same amount
        // buyProduct deducts. For example, percentage 1.5 and defaultAmount 2 need 3 units.
        foreach (Ingredient ingredient in product.ingredients)
        {
            ResourceSettings resourceSettings = this.ProductShopSettings.getProductSettings(product).getResourceSetting(ingredient.resource);
            if (!this.stock.containsEnough(ingredient.resource, resourceSettings.percentage* ingredient.defaultAmount))
            {
                return false;
            }
        }

        return true;
    }
    
    private void checkOutOfResourcesMessage()
    {
        if (!this.isOutOfResources)
        {
            return;
        }
        
        // The park-time difference is integer-divided by 60, so a gap of 659 gives 10 and
        // notifies, while 599 gives 9 and returns.
        int outOfResourcesForMinutes = (ParkInfo.ParkTime - this.outOfResourcesSince) / 60;
        if(outOfResourcesForMinutes < 10) return;
        
        string notificationKey = instanceID+"_out_of_stock";
        // The key is per instance, and the notification is queued for the main thread only while
        // hasCooldownOn reports no cooldown for that key.
        if (!NotificationBar.Instance.global.hasCooldownOn(notificationKey, 600f))
        {
            ExecuteOnMainThread.add<ActionTriggerGlobalNotification>().set(notificationKey, new Parkitect.UI.Notification(
                I18N.GetString("{0} has been out of stock for {1} minutes.", getCustomizedColorizedName(), outOfResourcesForMinutes),
                I18N.GetString("Make sure your Haulers can reach the shop."),
                Parkitect.UI.Notification.Type.DEFAULT, centerPosition));
        }
    }

    /// <summary>
    /// Picks a selected product with probability proportional to its interest by walking a random
    /// value in [0, total] along the running sum. Example: interests 1 and 3 give a total of 4; a
    /// roll of 2.5 passes the first (1 &lt; 2.5) and stops at the second (4 &gt;= 2.5). If all
    /// interests are 0, the roll is 0 and the first product is returned. At least one product must
    /// be selected.
    /// </summary>
    public virtual Product getMostInterestingProductFor(Person person)
    { // choose product randomly depending on it's interest
        float[] interests = new float[selectedProducts.Length];
        float totalInterest = 0f;

        int index = 0;
        foreach (Product product in this.selectedProducts)
        {
            float interest = product.calculateInterestFor(person);
            interests[index] = interest;
            totalInterest += interest;
            index++;
        }

        float randomValue = RandomGenerator.Range(0f, totalInterest);
        Product bestProduct = this.selectedProducts[0];
        float currentTotalInterest = 0f;
        int currentIndex = 0;
        while(currentIndex < this.selectedProducts.Length)
        {
            currentTotalInterest += interests[currentIndex];
            if(currentTotalInterest >= randomValue)
            {
                bestProduct = this.selectedProducts[currentIndex];
                break;
            }
            currentIndex++;
        }

        return bestProduct;
    }

    /// <summary>
    /// Deducts percentage times defaultAmount of each ingredient from stock without checking first,
    /// so canProduce is the guard for stock. It then counts the sale and re-runs
    /// checkOrderIngredients so that low stock is reordered at once. Next it charges the current
    /// price, booked as FOOD for consumables and as the shop's own transaction type otherwise.
    /// Finally it spawns, initializes and rates the product for the buyer.
    /// </summary>
    public Product buyProduct(Person person, Product product)
	{
        ProductSettings productSettings = ((ProductShopSettings)getSettings()).getProductSettings(product);
		
	    if (GameController.Instance.park.settings.resourcesEnabled)
	    {
	        foreach (Ingredient ingredient in product.ingredients)
	        {
	            ResourceSettings resourceSettings = productSettings.getResourceSetting(ingredient.resource);
	            this.stock.modify(ingredient.resource,  - resourceSettings.percentage * ingredient.defaultAmount);
	        }
	    }

        increaseCustomersCount();
        productSettings.increaseSalesCount();
		checkOrderIngredients ();

		float totalCost = productSettings.price;

	    MonthlyTransactions.Transaction transaction = getTransactionType();
	    if (product is ConsumableProduct)
	    {
	        transaction = MonthlyTransactions.Transaction.FOOD;
	    }
	    
		// collect money
		person.makePurchase(transaction, totalCost);
		this.transactionHistories.addTransaction (productSettings.product.getReferenceName(), totalCost);

		// create product
		Product boughtProduct = this.instantiateProduct(productSettings, product.gameObject);
		boughtProduct.boughtFrom = this;
		
		// safety precaution
        if (!boughtProduct.hasBeenInitialized)
        {
            boughtProduct.Initialize();
        }
        
		boughtProduct.rate (person);
		EventManager.Instance.RaiseOnProductBought(boughtProduct);

        // Each sale adds 1/SHOP_PRODUCTS_SOLD_UNTIL_DIRTY, so that many sales add a full 1 to
        // dirtiness.
        this.dirtiness += 1f/Global.SHOP_PRODUCTS_SOLD_UNTIL_DIRTY;

	    if (this.shopkeeper != null)
	    {
	        this.shopkeeper.raiseProductsSold();
	    }

	    return boughtProduct;
	}

    /// <summary>
    /// When the settings carry colors, all four CustomColors slots are set to IGNORE before
    /// setColors applies a cloned copy of the array, so later edits of either array do not reach
    /// the other.
    /// </summary>
    protected virtual Product instantiateProduct(ProductSettings productSettings, GameObject productGO)
    {
        Product component =
            Instantiate<GameObject>(productGO, Vector3.zero, Quaternion.identity).GetComponent<Product>();

        if (productSettings.colors != null)
        {
            CustomColors customColors = component.GetComponent<CustomColors>();
            if (customColors != null)
            {
                customColors.slot0Initialization = CustomColors.InitializationOption.IGNORE;
                customColors.slot1Initialization = CustomColors.InitializationOption.IGNORE;
                customColors.slot2Initialization = CustomColors.InitializationOption.IGNORE;
                customColors.slot3Initialization = CustomColors.InitializationOption.IGNORE;

                customColors.setColors((UnityEngine.Color[])productSettings.colors.Clone(), false);
            }
        }

        return component;
    }


    /// <summary>
    /// Recomputes sellability and orders stock. For each ingredient of each selected product, the
    /// target is one serving, defaultAmount times percentage. An order of round(target *
    /// SHOP_ORDER_AMOUNT) is placed when target * SHOP_ORDER_AT_STOCK_LEFT exceeds stock plus the
    /// amount in transit. The product is unsellable when stock alone is below the target. Example:
    /// defaultAmount 2 and percentage 1.5 give a target of 3, so with 2 in stock the shop is out of
    /// resources even if a delivery is on its way.
    /// </summary>
    public void checkOrderIngredients()
    {
        // With resources off, every product is sellable and nothing is ordered.
        if (!GameController.Instance.park.settings.resourcesEnabled)
        {
            this.hasSellableProducts = true;
            return;
        }
        
        // Unsaved shops and closed shops keep their previous state and order nothing.
        if (this.dontSerialize)
        {
            return;
        }
		if (!this.opened) {
			return;
		}

		bool outOfResources = false;
        this.hasSellableProducts = false;
		foreach (Product product in this.selectedProducts) {
		    ProductSettings productSettings = ((ProductShopSettings)getSettings()).getProductSettings(product);

			bool canSell = true;
			foreach (Ingredient ingredient in product.ingredients) {
				
				ResourceSettings resourceSettings = productSettings.getResourceSetting(ingredient.resource);
				
				float stockLeft = this.stock.getAmount (ingredient.resource);
				float stockTarget = ingredient.defaultAmount*resourceSettings.percentage;

				if (stockTarget*Global.SHOP_ORDER_AT_STOCK_LEFT > stockLeft + this.resourcesInTransit.getAmount(ingredient.resource)) {
					// order more
					int resourcesToBeOrdered = Mathf.RoundToInt((float)stockTarget*Global.SHOP_ORDER_AMOUNT);
					this.gameController.park.orderResources(this, ingredient.resource, resourcesToBeOrdered );

				    // Raised once per ingredient that gets ordered, so one call can fire it
				    // several times.
				    if (this.OnResourcesOrdered != null)
				    {
				        this.OnResourcesOrdered();
				    }
				}
				
				
				
				if (stockTarget > stockLeft) {
					outOfResources = true;
					canSell = false;
				}
			}

			if (canSell)
			{
				this.hasSellableProducts = true;
			}
		}
		
		// remove resource deliveries that arent ingredients
		HashSet<Resource> ingredientResources = new HashSet<Resource>();
		for (int i = 0; i < this.selectedProducts.Length; i++)
		{
			Product p = this.selectedProducts[i];
			for (int j = 0; j < p.ingredients.Length; j++)
			{
				Ingredient ingredient = p.ingredients[j];
				ingredientResources.Add(ingredient.resource);
			}
		}
		// Deliveries headed here for a resource that no selected product needs, for example after
		// a product was deselected, are detached and handed back to the park.
		ReadOnlyCollection<ResourceDelivery> resources = this.gameController.park.getResourceDeliveries();
		for (int i = 0; i < resources.Count; i++)
		{
		    ResourceDelivery resourceDelivery = resources[i];
			if (resourceDelivery.deliverTo == this) {
				if (!ingredientResources.Contains(resourceDelivery.resource))
				{
					resourceDelivery.setDeliverTo(null);	
					this.gameController.park.resetDelivery(resourceDelivery);
				}
			}
		}
		
		// Only a change of state updates the timestamp, pip and event. An existing
		// outOfResourcesSince is kept, so a value restored from a save is not reset; getting back
		// into stock sets it to -1.
		if (outOfResources != this.isOutOfResources) {
		    if (outOfResources)
		    {
		        if (this.outOfResourcesSince == -1)
		        {
                    this.outOfResourcesSince = ParkInfo.ParkTime;
                }
            }
		    else
		    {
		        this.outOfResourcesSince = -1;
		    }
            this.isOutOfResources = outOfResources;
            this.updatePipState();


			if (this.OnOutOfResourcesChanged != null) {
				this.OnOutOfResourcesChanged();
			}
		}

        // Shutters are updated on every run, not only when the state changes.
        this.updateShutterState();
	}

	protected override void updatePipState()
	{
		base.updatePipState();

        if (this.isPreview)
        {
            return;
        }
        
		// The pip is shown only for an open, non-preview shop that is out of resources and has no
		// not-connected pip, so that other pip takes precedence. Clicking this pip opens the
		// shop's info window.
		bool shouldBeShown = this.isOutOfResources && this.opened && this.notConnectedPip == null;
		if (!shouldBeShown && this.outOfResourcesInfoPip != null)
		{
            this.outOfResourcesInfoPip?.Kill();
			this.outOfResourcesInfoPip = null;
		}
		else if (shouldBeShown && this.outOfResourcesInfoPip == null)
		{
			this.outOfResourcesInfoPip = Instantiate<InfoPip>(AssetManager.Instance.infoPipNoResources);
			this.outOfResourcesInfoPip.target = this.transform;
			this.outOfResourcesInfoPip.OnClicked += new InfoPip.OnClickedHandler(this.onOpenInfoWindow);
		}
	}
    
    private ManShopJob getManShopJob()
    {
        return this.gameController.park.jobAgency.findJob<ManShopJob>(this);
    }
    
    /// <summary>
    /// First takes park-wide counts of open shops that require a keeper and of all Shopkeeper
    /// employees. An open shop without a keeper either spawns one directly on itself when no staff
    /// spawn can reach it, or makes sure a ManShopJob exists and hires for it only while keepers
    /// are fewer than such shops. A closed shop kills its keeper. Finally, for each surplus keeper,
    /// one keeper without a productShop is killed.
    /// </summary>
    private void checkShopKeeper()
    {
        if (!this.requiresShopkeeper)
        {
            return;
        }

        if (this.isPreview)
        {
            return;
        }
        
        int shopsRequiringKeeperCount = 0;
        int shopKeepersCount = 0;

        foreach (Shop s in GameController.Instance.park.shops)
        {
            ProductShop ps = s as ProductShop;
            if(ps == null) continue;
            if (!ps.requiresShopkeeper) continue;
            if (!ps.opened) continue;

            shopsRequiringKeeperCount++;
        }
        
        foreach (Employee e in GameController.Instance.park.getEmployees())
        {
            if (e is Shopkeeper)
            {
                shopKeepersCount ++;
            }
        }
        
        if (this.opened)
        {
            // Runs before getReachableSpawnForStaff queries reachability below.
            ConnectivityMapper.Instance.triggerInstantRemappingIfRequired();
            
            // if there is no backing job && no shopkeeper
            if (this.shopkeeper == null)
            { // hire staff member
                
                // This branch returns early, skipping the surplus cleanup at the end.
                if (gameController.park.getSpawns().Count == 0 || gameController.park.getReachableSpawnForStaff(this) == null)
                { // if there are no spawns, don't wait for a job backing and spawn him directly
                    Shopkeeper shopkeeper = this.hireShopKeeper();
                    shopkeeper.setPosition(this.centerPosition);
                    shopkeeper.setRotation(this.transform.rotation);
                    shopkeeper.onMoved();
                    shopkeeper.instantlyChangeBehaviour<SellProductsBehaviour>();
                    
                    this.setShopkeeper(shopkeeper);
                    
                    return ;
                }
            }
            
            if (this.shopkeeper == null)
            {
                ManShopJob job = this.getManShopJob();
                if (job == null) // create backing job if not already existing
                {
                    
                    job = new ManShopJob(this);
                    
                    gameController.park.jobAgency.addJob(job);
                }
                
                if (job.assignedTo == null && shopsRequiringKeeperCount > shopKeepersCount)
                { // hire staff member if the job isn't assigned to anyone and there are available openings
                    Shopkeeper shopkeeper = this.hireShopKeeper();
                    job.assignTo(shopkeeper);
                    // Raising the local count keeps the surplus loop below from treating the new
                    // hire as excess.
                    shopKeepersCount ++;
                }
            }
        }
        else if(this.shopkeeper != null || getManShopJob()?.assignedTo != null)
        {
            // Counted down before the kill, so the surplus loop does not remove a second keeper on
            // this one's account.
            shopKeepersCount--;
            
            killShopKeeper();
        }
        
        // kill shopkeepers without job or without shop
        for (int i = 0; i < shopKeepersCount - shopsRequiringKeeperCount; ++i)
        {
            // Each pass kills at most one keeper with no productShop. If none is found the pass
            // does nothing, so surplus keepers still attached to shops are left alone.
            foreach (Employee e in GameController.Instance.park.getEmployees())
            {
                if (e is Shopkeeper s)
                {
                    if (s.productShop == null)
                    {
                        s.Kill();
                        break;
                    }
                }
            }
        }
    }
    
    private Shopkeeper hireShopKeeper()
    {
        Shopkeeper shopkeeper = (Shopkeeper)gameController.park.spawnPerson(Prefabs.Shopkeeper,
            this.gameController.park.getReachableSpawnForStaff(this));
        
        EventManager.Instance.RaiseOnEmployeeHired(shopkeeper);
        
        return shopkeeper;
    }

    /// <summary>
    /// Kills both the keeper set on this shop and any keeper that is only assigned to its pending
    /// ManShopJob.
    /// </summary>
    private void killShopKeeper()
    {
        if (this.shopkeeper != null)
        {
            this.shopkeeper.Kill();
        }
        
        if (this.getManShopJob()?.assignedTo != null)
        {
            this.getManShopJob().assignedTo.Kill();
        }
    }
	
	public override void clean(float cleanAmount)
	{
		base.clean(cleanAmount);

		// Once the shop is fully clean, the poisoned flag is cleared, which also stops the fog
		// particles.
		if (this.isClean())
		{
			this.servesPoisonedFood = false;
		}
	}

	/// <summary>
	/// Repeated calls with the same keeper do nothing. Otherwise any ManShopJob for this shop is
	/// cancelled, and OnShopkeeperChanged triggers a shutter update.
	/// </summary>
	public void setShopkeeper(Shopkeeper shopkeeper)
	{
	    if (this.shopkeeper == shopkeeper)
	    {
	        return;
	    }
	    
		this.shopkeeper = shopkeeper;
		this.gameController.park.jobAgency.cancelJobs<ManShopJob>(this);
	    this.OnShopkeeperChanged.raise();
	}

    /// <summary>
    /// Moves the connection from the old depot to the new one, where either may be null, then lets
    /// the park reset deliveries for this shop.
    /// </summary>
    public void setDepot(Depot depot)
    {
        if (this.depot == depot)
        {
            return;
        }

        if (this.depot != null)
        {
            this.depot.onShopConnectionRemoved(this);
        }
        
        this.depot = depot;

        if (this.depot != null)
        {
            this.depot.onShopConnectionAdded(this);
        }
        
        this.gameController.park.resetDeliveriesFor(this);
    }

	protected override void onKill()
	{
		base.onKill ();
        // Previews skip closing and depot unregistration.
        if (this.isPreview)
        {
            return;
        }
        
		this.close ();

        if (this.depot != null)
        {
            this.depot.onShopConnectionRemoved(this);
        }
	}
	
	protected override void OnDestroy()
	{
        base.OnDestroy();
        
		if (this.outOfResourcesInfoPip != null)
		{
			Destroy(this.outOfResourcesInfoPip.gameObject);
		}
	}

	/// <summary>
	/// Uses the highest product interest. With no selected products, or only non-positive
	/// interests, the result is 0 because max starts at 0.
	/// </summary>
	protected override float calculateInterest(Person person)
	{

        float max = 0;
        
        if (this.selectedProducts.Length == 0) return 0;

		foreach (Product product in this.selectedProducts)
		{
			float interest = product.calculateInterestFor (person);
            if (interest > max)
            {
                max = interest;
            }
		}
		return max;
	}

	/// <summary>
	/// Paired with removeOrderedResourceDelivery so that resourcesInTransit counts only outstanding
	/// deliveries, which checkOrderIngredients adds to stock when deciding whether to order.
	/// </summary>
	public void addOrderedResourceDelivery(ResourceDelivery resourceDelivery)
	{
		this.resourcesInTransit.modify(resourceDelivery.resource, resourceDelivery.amount);
	}
	
	public void removeOrderedResourceDelivery(ResourceDelivery resourceDelivery)
	{
		this.resourcesInTransit.modify(resourceDelivery.resource, (float) - resourceDelivery.amount);
	}

    public virtual void onReceiveResourceDelivery(ResourceDelivery resourceDelivery)
	{
		// Stock rises before the crate is killed and checkOrderIngredients runs, so the
		// out-of-resources state can clear in this same call.
		this.stock.modify(resourceDelivery.resource, resourceDelivery.amount);
		resourceDelivery.Kill();
		this.checkOrderIngredients();
		EventManager.Instance.RaiseOnCrateDelivered(resourceDelivery);
	}

    /// <summary>
    /// Overridable default, used when getSettings first builds each product's selected flag.
    /// </summary>
    protected virtual bool allProductsSelectedByDefault()
    {
        return true;
    }
    
    /// <summary>
    /// Only prices marked as synchronized change. A negative value from the park means no price is
    /// available, and the current price is kept.
    /// </summary>
    private void synchronizePrices()
    {
        foreach (Product product in this.selectedProducts)
        {
            ProductSettings productSettings = ((ProductShopSettings) getSettings()).getProductSettings(product);

            if (productSettings.synchronizedPrice)
            {
                float synchronizedPrice = this.gameController.park.getSynchronizedProductPrice(product, this);
                if (synchronizedPrice >= 0)
                {
                    productSettings.setPrice(synchronizedPrice);
                }
            }
        }
    }
    
    /// <summary>
    /// Rebuilds selectedProducts from the settings' selected flags in dictionary enumeration order,
    /// marks the food caches dirty, applies synchronized prices and refreshes the pip. An empty
    /// result only logs a warning.
    /// </summary>
    protected void updateInitialProducts()
    {
        List<Product> products = new List<Product>();
        foreach (var productSettings in ((ProductShopSettings) this.getSettings()).productNameSettingsAssoc)
        {
            if(productSettings.Value.selected)
            {
                products.Add(productSettings.Value.product);
            }
        }
        this.selectedProducts = products.ToArray();

        this.__sellsFoodDirty = true;
        this.__sellsFoodAffectingHungerDirty = true;
        this.__sellsFoodAffectingThirstDirty = true;
        
        this.synchronizePrices();
        this.updatePipState();

        if (this.selectedProducts.Length <= 0)
        {
            Debug.LogWarning("No sold product has been assigned to shop of type: " + this.getReferenceName());
        }
    }

    /// <summary>
    /// Writes the selected flag of every possible product from the given set, then keeps the passed
    /// array itself as selectedProducts, with its order and any duplicates. Unlike
    /// updateInitialProducts, it neither synchronizes prices nor refreshes the pip.
    /// </summary>
    public virtual void setSelectedProducts(Product[] products)
    {
        HashSet<Product> productsHash = new HashSet<Product>();

        foreach (Product product in products)
        {
            productsHash.Add(product);
        }

        foreach (Product product in this.getPossibleProducts())
        {
            ((ProductShopSettings) this.getSettings()).getProductSettings(product).selected = productsHash.Contains(product);
        }

        this.selectedProducts = products;
        
        this.__sellsFoodDirty = true;
        this.__sellsFoodAffectingHungerDirty = true;
        this.__sellsFoodAffectingThirstDirty = true;
    }
}
