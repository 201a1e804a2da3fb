/*
 * Info window bound to the current park; its titlebar shows the park name and gets a rename
 * button. The button spawns a RenameWindow filled with the current name, and confirming writes the
 * new name to the park. The park's name-change event then updates the title, and that subscription
 * is dropped when the window closes.
 */
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ParkInfoWindow : ObjectInfoWindow<Park>
    {
        public override void onAttachedToWindowFrame(UIWindowFrame windowFrame)
        {
            base.onAttachedToWindowFrame(windowFrame);

            setObject(GameController.Instance.park);
        }

        protected override void onSetupWindow()
        {
            base.onSetupWindow();

            updateWindowTitle();

            // A fresh button is instantiated for each window setup and placed on the left of the
            // titlebar.
            Button renameButton = Instantiate(UIAssetManager.Instance.titlebarRenameButtonGO);
            renameButton.onClick.AddListener(rename);
            windowFrame.addTitlebarButtonLeft(renameButton.gameObject);
            
            getObject().OnNameChanged += onParkNameChanged;
        }

        protected override void onWindowClose(UIWindowFrame window)
        {
            getObject().OnNameChanged -= onParkNameChanged;
        }

        private void updateWindowTitle()
        {
            windowFrame.setTitle(getObject().parkName);
        }

        private void rename()
        {
            RenameWindow renameWindow = UIWindowsController.Instance.spawnWindowFromPrefab<RenameWindow>(UIAssetManager.Instance.renameWindowGO, null);
            renameWindow.setName(getObject().parkName);

            renameWindow.OnConfirmed += onNameChanged;
        }

        public void onNameChanged(string name)
        {
            getObject().setParkName(name);
        }

        public void onParkNameChanged(string oldName, string newName)
        {
            updateWindowTitle();
        }
    }
}
