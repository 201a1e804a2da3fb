/*
 * Window wrapper for a shop: on setup it shows the customized name as the title and adds a rename
 * button to the title bar. It hides the inventory and graphs tabs for shops that are not product
 * shops, and follows name changes until the window closes. Renaming opens a rename window
 * prefilled with the current name, and confirming it writes the new name back to the shop.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ShopInfoWindow : ObjectInfoWindow<Shop>
    {
        public Button inventoryTabButton = null;
        public Button graphsTabButton = null;

        protected override void onSetupWindow()
        {
            base.onSetupWindow();

            updateWindowTitle();
            Button button = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.titlebarRenameButtonGO);
            button.onClick.AddListener(() => rename());
            windowFrame.addTitlebarButtonLeft(button.gameObject);

            if (!(getObject() is ProductShop))
            {
                GetComponentInParent<UITabGroup>().hideTab(inventoryTabButton);
                GetComponentInParent<UITabGroup>().hideTab(graphsTabButton);
            }

            // Keeps the title in step with renames made anywhere, including those made through
            // onNameChanged.
            getObject().OnCustomizedNameChanged += updateWindowTitle;
        }

        protected override void onWindowClose(UIWindowFrame window)
        {
            base.onWindowClose(window);

            getObject().OnCustomizedNameChanged -= updateWindowTitle;
        }

        private void updateWindowTitle()
        {
            windowFrame.setTitle(getObject().getCustomizedName());
        }

        public void rename()
        {
            RenameWindow renameWindow = UIWindowsController.Instance.spawnWindowFromPrefab<RenameWindow>(ScriptableSingleton<UIAssetManager>.Instance.renameWindowGO);
            renameWindow.setName(getObject().getCustomizedName());
            renameWindow.OnConfirmed += onNameChanged;
        }

        public void onNameChanged(string name)
        {
            getObject().setCustomizedName(name);
        }
    }
}
