/*
 * A shop's Products tab lists a ShopProductInfoEntry for each product the shop currently sells. It
 * opens the product selection window and, for shops that can copy another shop, fills a dropdown
 * of shops to copy from. setObject sets up the dropdown and then calls updateTab. updateTab
 * compares the entries dictionary with the shop's selected products, destroying rows that are no
 * longer needed and creating the missing ones. Selection changes and mirror changes both end by
 * calling updateTab again.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace Parkitect.UI
{
    public class ShopProductsInfo : ObjectInfoTab<Shop>
    {
        [SerializeField]
        private RectTransform mirroredShopSelectionContent;

        [SerializeField]
        private TMP_Dropdown mirroredShopSelectionDropdown;

        [SerializeField]
        private Transform productsParent;
        
        [SerializeField]
        private TextMeshProUGUI productServingText;

        /// <summary>
        /// Maps each displayed product to its row. This is the only record updateTab uses to tell
        /// which rows already exist.
        /// </summary>
        private Dictionary<Product, ShopProductInfoEntry> productInfoEntries = new Dictionary<Product, ShopProductInfoEntry>();

        private ProductShop productShop;

        private ProductSelectWindow productSelectWindow;

        /// <summary>
        /// Candidate shops for mirroring, in the same order as the dropdown entries after the
        /// leading "None" option.
        /// </summary>
        private List<ProductShop> shopsThatCanBeMirrored;

        public override void setObject(Shop shop)
        {
            base.setObject(shop);
            // Only ProductShop instances have products. For any other shop productShop stays null
            // and updateTab does nothing.
            if (shop is ProductShop)
            {
                productShop = (ProductShop)shop;
            }

            mirroredShopSelectionContent.gameObject.SetActive(shop is CustomizableProductShop);
            if (shop is CustomizableProductShop)
            {
                var customizableProductShop = shop as CustomizableProductShop;
                shopsThatCanBeMirrored = new List<ProductShop>();
                // Mirroring candidates are product shops that are not customisable themselves and
                // whose reference name is unlocked in the scenario's research.
                foreach (var mShop in ScriptableSingleton<AssetManager>.Instance.getShopObjects())
                {
                    if (mShop is ProductShop && !(mShop is CustomizableProductShop)
                       && GameController.Instance.park.scenario.research.isUnlocked(mShop.getReferenceName()))
                    {
                        shopsThatCanBeMirrored.Add((mShop as ProductShop));
                    }
                }
                TMP_Dropdown.OptionData optionData = new TMP_Dropdown.OptionData();
                optionData.text = I18N.GetString("None");
                mirroredShopSelectionDropdown.options.Add(optionData);
                // Dropdown index 0 is "None", so candidate n sits at index n+1. If no candidate
                // matches the stored mirrored reference name, the selection stays at "None".
                var selectedIndex = 0;
                var index = 1;
                foreach (var shopEntry in shopsThatCanBeMirrored)
                {
                    var option = new TMP_Dropdown.OptionData();
                    option.text = shopEntry.getName();
                    mirroredShopSelectionDropdown.options.Add(option);
                    if (shopEntry.getReferenceName().Equals(customizableProductShop.mirroredShopReferenceName))
                    {
                        selectedIndex = index;
                    }
                    index += 1;
                }

                mirroredShopSelectionDropdown.RefreshShownValue();
                mirroredShopSelectionDropdown.value = selectedIndex;
            }

            updateTab();
        }

        private void updateTab()
        {
            if (productShop == null)
            {
                return;
            }
            
            productServingText.text = I18N.GetString("Serving {0} of {1} products.", productShop.selectedProducts.Length, productShop.getPossibleProducts().Length);

            var neededEntries = productShop.selectedProducts;
            // Both difference sets are copied into arrays before the dictionary changes, because
            // removing or adding entries while a LINQ query is still enumerating the dictionary
            // would throw.
            var leftoverProductEntries = productInfoEntries.Where(p => !neededEntries.Contains(p.Key)).ToArray();
            var missingEntries = neededEntries.Where(e => productInfoEntries.All(p => p.Key != e)).ToArray();
            
            for (int i = leftoverProductEntries.Length - 1; i >= 0; i--)
            {
                Destroy(leftoverProductEntries[i].Value.gameObject);
                productInfoEntries.Remove(leftoverProductEntries[i].Key);
            }
            
            foreach (var product in missingEntries)
            {
                var productInfoEntry =
                    Instantiate(ScriptableSingleton<UIAssetManager>.Instance.shopProductInfoEntryGO);

                // Each new row gets the per-product settings held in the shop's settings object.
                // Rows are parented with local layout kept.
                ProductShopSettings productShopSettings = (ProductShopSettings)getObject().getSettings();
                ProductSettings settings = productShopSettings.getProductSettings(product);
                productInfoEntry.setProductSettings(settings, product, productShop);
                productInfoEntry.transform.SetParent( productsParent, false);

                productInfoEntries.Add(product, productInfoEntry);
            }
        }

        public void selectProducts()
        {
            productSelectWindow = UIWindowsController.Instance.spawnWindowFromPrefab<ProductSelectWindow>(ScriptableSingleton<UIAssetManager>.Instance.shopProductsWindow, null);
            productSelectWindow.setProducts(productShop.getPossibleProducts(), productShop.selectedProducts);
            productSelectWindow.OnProductSelectionChange += onProductSelectionChange;
        }

        /// <summary>
        /// Applies the new selection to the shop, re-checks its ingredient orders for the new
        /// product set, then rebuilds the rows.
        /// </summary>
        private void onProductSelectionChange(Product[] selectedProducts)
        {
            productShop.setSelectedProducts(selectedProducts);
            productShop.checkOrderIngredients();

            updateTab();
        }

        /// <summary>
        /// Maps the dropdown index back to a shop: index 0 means no mirror, and index 3 selects
        /// shopsThatCanBeMirrored[2]. An index past the list also counts as no mirror. Rows are
        /// rebuilt only when setMirroredShop reports a change.
        /// </summary>
        public void onMirroredShopValueChanged(int index)
        {
            CustomizableProductShop customizableProductShop = getObject() as CustomizableProductShop;
            if (customizableProductShop == null)
            {
                return;
            }
            ProductShop mirroredShop = null;
            if (index > 0 && index - 1 < shopsThatCanBeMirrored.Count)
            {
                mirroredShop = shopsThatCanBeMirrored[index - 1];
            }
            if (customizableProductShop.setMirroredShop(mirroredShop))
            {
                updateTab();
            }
        }

        /// <summary>
        /// Closing this tab also closes a selection window it opened, after unsubscribing so that
        /// closing the window does not call back into this destroyed tab.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (productSelectWindow != null)
            {
                productSelectWindow.OnProductSelectionChange -= onProductSelectionChange;
                productSelectWindow.windowFrame.close();
            }
        }
    }
}
