/*
 * Each shop product gets one row with its preview image, name, price, ingredients, satisfaction,
 * sales, profit and colour options. The row shows the product's ProductSettings and writes edits
 * back to them. setProductSettings must be called once, right after the row is instantiated. It
 * fills every widget, spawns the ingredient and profit-per-sale child rows, and subscribes to
 * settings and stock events so the row keeps itself up to date. OnDestroy removes those same
 * subscriptions. Price edits go either to the park-wide synchronized price or to this shop's own
 * settings, and each edit also refreshes the profit-per-sale row.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ShopProductInfoEntry : MonoBehaviour
    {
        [SerializeField]
        private RawImage productImage;

        [SerializeField]
        private GameObject outOfStockIndicator;

        [SerializeField]
        private TextMeshProUGUI nameText;

        [SerializeField]
        private UIUnitInputField priceInput;

        [SerializeField]
        private Transform ingredientsParent;

        [SerializeField]
        private TextMeshProUGUI satisfactionText;

        [SerializeField]
        private TextMeshProUGUI salesNumbersText;

        [SerializeField]
        private TextMeshProUGUI profitsText;

        [SerializeField]
        private Toggle synchronizedPricesToggle;

        [SerializeField]
        private ColorPickerButton colorPickerButton;

        [SerializeField]
        private RectTransform productOptionsRect;
        
        [SerializeField]
        private Toggle customColorsToggle;

        private ProductProfitPerSaleEntry profitPerSaleEntry;

        private ProductSettings productSettings;

        private ProductShop shop;

        /// <summary>
        /// Stores the settings and shop that every later handler reads. Afterwards it pushes the
        /// current values into the widgets by calling the same update methods the events use, so
        /// the first display and later refreshes look the same.
        /// </summary>
        public void setProductSettings(ProductSettings productSettings, Product product, ProductShop shop)
        {
            this.productSettings = productSettings;
            this.shop = shop;

            nameText.text = I18N.GetString(product.getName());

            synchronizedPricesToggle.isOn = productSettings.synchronizedPrice;
            // Settings hold a colours array only while custom colours are in use, so a null array
            // means the toggle starts off.
            customColorsToggle.isOn = productSettings.colors != null;

            var customColors = product.GetComponent<CustomColors>();
            // A product with colour slots, none of which use saturated randomisation, gets custom
            // colours forced on and the toggle hidden. If any one of the four slots randomises,
            // the toggle stays visible and keeps the state read from the settings.
            if (customColors != null
                && (customColors.slot0Initialization != CustomColors.InitializationOption.RANDOMIZE_SATURATED)
                && (customColors.slot1Initialization != CustomColors.InitializationOption.RANDOMIZE_SATURATED)
                && (customColors.slot2Initialization != CustomColors.InitializationOption.RANDOMIZE_SATURATED)
                && (customColors.slot3Initialization != CustomColors.InitializationOption.RANDOMIZE_SATURATED))
            {
                customColorsToggle.isOn = true;
                customColorsToggle.gameObject.SetActive(false);
            }

            // The preview is drawn asynchronously and arrives in onItemRendered.
            PreviewRenderer.Instance.render(product.gameObject, onItemRendered, true);

            foreach (var ingredient in product.ingredients)
            {
                // Each ingredient row edits this shop's own resource settings for that resource.
                // Cost changes from any ingredient row come back through onIngredientCostsChanged
                // so the profit-per-sale figure follows them.
                var resourceSettings = productSettings.getResourceSetting(ingredient.resource);

                var productIngredientEntry =
                    Instantiate(ScriptableSingleton<UIAssetManager>.Instance.productIngredientEntryGO);
                productIngredientEntry.setResourceSettings(resourceSettings, ingredient, shop);
                productIngredientEntry.OnCostsChanged += onIngredientCostsChanged;

                productIngredientEntry.transform.SetParent(ingredientsParent, false);
            }

            // The profit-per-sale row goes under the same parent as the ingredient rows and is
            // added after them, so it is listed last.
            profitPerSaleEntry = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.productProfitPerSaleEntryGO);
            profitPerSaleEntry.setProduct(product, shop);
            profitPerSaleEntry.transform.SetParent(ingredientsParent, false);

            productSettings.OnSalesNumbersChanged.mainThreadEvent += updateSalesNumbers;
            productSettings.OnSatisfactionChanged.mainThreadEvent += updateSatisfaction;
            productSettings.OnPriceChanged += updatePrice;
            shop.stock.OnContentChanged.mainThreadEvent += updateCanProduce;
            
            updatePrice();
            updateSalesNumbers();
            updateSatisfaction(productSettings.satisfactionRate);
            updateCanProduce();
            updateProductOptions();

            // While the park makes shop products free, the price field stays visible but cannot be
            // edited.
            priceInput.inputField.interactable = !GameController.Instance.park.settings.freeShopProducts;
        }

        /// <summary>
        /// Unsubscribes from exactly the four events added in setProductSettings. It relies on
        /// productSettings and shop having been set there.
        /// </summary>
        private void OnDestroy()
        {
            productSettings.OnSalesNumbersChanged.mainThreadEvent -= updateSalesNumbers;
            productSettings.OnSatisfactionChanged.mainThreadEvent -= updateSatisfaction;
            productSettings.OnPriceChanged -= updatePrice;
            shop.stock.OnContentChanged.mainThreadEvent -= updateCanProduce;
        }

        /// <summary>
        /// The colour options area appears only when the product has CustomColors and allows
        /// picking. The picker starts from the stored custom colours or, if there are none, from a
        /// copy of the product's defaults, so editing the palette does not change the prefab's
        /// array.
        /// </summary>
        private void updateProductOptions()
        {
            var customColors = productSettings.product.GetComponent<CustomColors>();
            if ((customColors == null) || !customColors.canPickColor)
            {
                productOptionsRect.gameObject.SetActive(false);
            }
            else
            {
                colorPickerButton.setPalette(
                    productSettings.colors ?? (Color[])customColors.getColors().Clone(),
                    -1);
                // Any colour pick also switches the custom colours toggle on before storing the
                // palette in the settings.
                colorPickerButton.OnColorChanged += delegate
                {
                    customColorsToggle.isOn = true;
                    productSettings.setColors(colorPickerButton.getColors());
                };
            }
        }

        private void updatePrice()
        {
            priceInput.setValue(productSettings.price);
        }

        public void updateCanProduce()
        {
            // The out-of-stock marker is shown whenever the shop cannot currently produce this
            // product. It is re-checked each time the stock contents change.
            outOfStockIndicator.gameObject.SetActive(!shop.canProduce(productSettings.product));
        }

        public void updateSalesNumbers()
        {
            salesNumbersText.text = I18N.GetString("Sales#: {0}",
                TextUtility.formatNumber(productSettings.salesNumbers));

            profitsText.text = I18N.GetString("Profits: {0}",
                TextUtility.formatMoney(productSettings.profits));
        }

        public void updateSatisfaction(float newSatisfaction)
        {
            // Satisfaction is stored as a fraction and scaled to a percentage for display, so 0.85
            // is shown as 85.
            satisfactionText.text = I18N.GetString("Satisfaction: {0}%",
                TextUtility.formatNumber(newSatisfaction * 100f, 2));
        }

        /// <summary>
        /// With synchronized pricing the new price goes through the park, which handles every shop
        /// sharing that price. Otherwise only this shop's settings change. In both cases the
        /// profit-per-sale row is recalculated.
        /// </summary>
        public void onPriceChanged(float price)
        {
            if (productSettings.synchronizedPrice)
            {
                GameController.Instance.park.setSynchronizedProductPrice(productSettings.product, price);
            }
            else
            {
                productSettings.setPrice(price);
            }
            profitPerSaleEntry.updateProfitPerSale();
        }

        public void onSynchronizePriceChanged(bool enable)
        {
            // Returns early when the flag already matches, so setting the toggle from
            // setProductSettings does not re-run the price adoption below.
            if (productSettings.synchronizedPrice == enable)
            {
                return;
            }
            
            productSettings.synchronizedPrice = enable;
            if (enable)
            {
                // When synchronizing is turned on, this shop takes the price already in use for
                // the product if the park reports one (zero or more). A negative result leaves
                // this shop's own price as it is.
                var synchronizedPrice = GameController.Instance.park.getSynchronizedProductPrice(productSettings.product, shop);
                if (synchronizedPrice >= 0)
                {
                    productSettings.setPrice(synchronizedPrice);
                }
            }
        }

        public void onCustomColorsToggleChanged(bool enable)
        {
            // Turning custom colours on stores a copy of the product's default colours. Turning
            // them off stores null, which the settings treat as "no custom colours".
            if (enable)
            {
                var customColors = productSettings.product.GetComponent<CustomColors>();
                productSettings.setColors((Color[])customColors.getColors().Clone());
            }
            else
            {
                productSettings.setColors(null);
            }
        }
        
        private void onIngredientCostsChanged()
        {
            profitPerSaleEntry.updateProfitPerSale();
        }

        protected void onItemRendered(GameObject prefab, Texture texture)
        {
            if (productImage != null)
            {
                productImage.texture = texture;
            }
        }

        /// <summary>
        /// The tooltip content is built lazily by instantiateProductInfoTooltip when the controller
        /// asks for it.
        /// </summary>
        public void showProductInfoTooltip()
        {
            UITooltipController.Instance.showTooltip(
                instantiateProductInfoTooltip, false, 4f);
        }

        /// <summary>
        /// Parents the effects entry under this row, with local layout kept, and fills it for the
        /// row's product.
        /// </summary>
        private Transform instantiateProductInfoTooltip()
        {
            var productEffectsInfoEntry =
                Instantiate(ScriptableSingleton<UIAssetManager>.Instance.shopProductEffectsInfoEntryGO, base.transform, false);

            productEffectsInfoEntry.setProduct(productSettings.product);
            return productEffectsInfoEntry.transform;
        }
    }
}
