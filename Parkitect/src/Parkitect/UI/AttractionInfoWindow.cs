/*
 * Info window for one attraction whose title follows the attraction's customized name. Setup adds
 * a rename button to the titlebar that opens a RenameWindow, and a confirmed name is written back
 * to the attraction, which raises the name-change event that refreshes the title. The name-change
 * handler is attached in setup and detached on close.
 */
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class AttractionInfoWindow : ObjectInfoWindow<Attraction>
    {
        [UnityEngine.SerializeField]
        private GameObject trackedRideGraphsButton;

        public override void setObject(Attraction t)
        {
            base.setObject(t);

            // The graphs button is hidden for every attraction except tracked rides; this code
            // never turns it back on.
            if (!(t is TrackedRide))
            {
                this.trackedRideGraphsButton.SetActive(false);
            }
        }

        protected override void onSetupWindow()
        {
            base.onSetupWindow();
            updateWindowTitle();

            Button renameButtonInstance = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.titlebarRenameButtonGO);
            renameButtonInstance.onClick.AddListener(rename);
            windowFrame.addTitlebarButtonLeft(renameButtonInstance.gameObject);

            Attraction attraction = getObject();

            // Keeps the title in step with renames from any source; removed again in
            // onWindowClose.
            attraction.OnCustomizedNameChanged += updateWindowTitle;
        }

        protected override void onWindowClose(UIWindowFrame window)
        {
            base.onWindowClose(window);

            Attraction attraction = getObject();

            attraction.OnCustomizedNameChanged -= updateWindowTitle;
        }

        private void updateWindowTitle()
        {
            windowFrame.setTitle(getObject().getCustomizedName());
        }

        private void rename()
        {
            RenameWindow renameWindow = UIWindowsController.Instance.spawnWindowFromPrefab<RenameWindow>(ScriptableSingleton<UIAssetManager>.Instance.renameWindowGO);
            renameWindow.setName(getObject().getCustomizedName());
            // A confirmed name goes to onNameChanged, which stores it on the attraction.
            renameWindow.OnConfirmed += onNameChanged;
        }

        public void onNameChanged(string name)
        {
            getObject().setCustomizedName(name);
        }
    }
}
