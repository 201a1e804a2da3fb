/*
 * Lists the park's shops in a UIListPanel and lets the player sort them, or open or close them all
 * at once. Awake gives the panel the entry prefab, the comparer, a filter, and a hook that passes
 * the current sort into each ShopListEntry. OnEnable rebuilds the list, then follows shop
 * additions and removals until OnDisable. The chosen sort index is saved in Settings and cast
 * directly to ShopListEntry.Sort, so the dropdown's four options must keep that enum's order.
 */
using System;
using TMPro;
using UnityEngine;

namespace Parkitect.UI {
    public class ShopsOverviewTab : MonoBehaviour {

        private UIListPanel shopListPanel;

        [SerializeField]
        private Transform contentPanel;

        [SerializeField]
        private TMP_Dropdown sortDropdown;

        private ShopListEntry.Sort sort;

        private void Awake() {

            shopListPanel = contentPanel.GetComponent<UIListPanel>();
            shopListPanel.setEntryUIGO(ScriptableSingleton<UIAssetManager>.Instance.shopListEntryGO);
            shopListPanel.setSortMethod(sortShops);

            shopListPanel.setFilterWordsExtractor(UIListPanelDelegates.FilterWordsCustomizableNameObject);

            // Runs on each entry the panel shows, so every row displays the figure matching the
            // current sort.
            shopListPanel.setUpdateViewAction(setEntrySort);

            //set up the sort methods:
            sortDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Alphabetical")));
            sortDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Profit last month")));
            sortDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Total Profit")));
            sortDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Satisfaction")));

            sortDropdown.RefreshShownValue();
            // The sort field itself is set only in onSortChanged; until that runs, the comparer
            // uses the enum's default value.
            sortDropdown.value = Settings.Instance.shopSortOrder;
        }

        private void OnEnable() {
            updateShopsList();

            EventManager.Instance.OnShopAdded += addShopEntry;
            EventManager.Instance.OnShopRemoved += onShopRemoved;
        }

        private void OnDisable() {
            // While the game is quitting, the handlers are left attached rather than reaching into
            // EventManager.
            if (GameController.Instance.isQuittingGame) {
                return;
            }

            EventManager.Instance.OnShopAdded -= addShopEntry;
            EventManager.Instance.OnShopRemoved -= onShopRemoved;
        }

        /// <summary>
        /// Clears the panel and adds every current shop again, so reopening the tab picks up
        /// changes made while it was hidden.
        /// </summary>
        private void updateShopsList() {
            shopListPanel.clear();

            foreach (Shop shop in GameController.Instance.park.getShops()) {
                addShopEntry(shop);
            }
        }

        private void addShopEntry(Shop shop) {
            shopListPanel.addEntry(shop);
        }

        private void onShopRemoved(Shop shop) {
            shopListPanel.removeEntry(shop);
        }

        public void closeAll() {
            foreach (Shop shop in GameController.Instance.park.getShops()) {
                if (shop.opened) {
                    shop.close();
                }
            }
        }

        public void openAll() {
            foreach (Shop shop in GameController.Instance.park.getShops()) {
                String tmp;
                // Opens only closed shops that canOpen allows; the reason it reports through tmp
                // is discarded.
                if (!shop.opened && shop.canOpen(out tmp))
                    shop.open();
            }
        }

        public void onSortChanged(Int32 index) {
            Settings.Instance.shopSortOrder = index;
            this.sort = (ShopListEntry.Sort) index;

            // Refresh makes the panel sort again with the new order and rerun the entry hook.
            shopListPanel.refresh();
        }

        private void setEntrySort(IUIListPanelEntry entryUI) {
            (entryUI as ShopListEntry).setSort(this.sort);
        }

        /// <summary>
        /// Comparer for the panel. Non-shop items go after shops. Profit and satisfaction sorts run
        /// highest first by comparing y to x, so shops with profits 50 and 200 end up as 200 then
        /// 50. Any other sort compares customized names in ascending order.
        /// </summary>
        public Int32 sortShops(object x, object y) {
            var shopX = x as Shop;
            if (shopX == null) {
                return 1;
            }

            var shopY = y as Shop;
            if (shopY == null) {
                return -1;
            }

            if(sort == ShopListEntry.Sort.PROFIT_LAST_MONTH) {
                return shopY.getProfitLastMonth().CompareTo(shopX.getProfitLastMonth());
            }

            if (sort == ShopListEntry.Sort.PROFIT_TOTAL) {
                return shopY.getTotalProfit().CompareTo(shopX.getTotalProfit());
            }

            if (sort == ShopListEntry.Sort.SATISFACTION) {
                return shopY.getSatisfactionRate().CompareTo(shopX.getSatisfactionRate());
            }

            return shopX.getCustomizedName().CompareTo(shopY.getCustomizedName());
        }
    }
}
