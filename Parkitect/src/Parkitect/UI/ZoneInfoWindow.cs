using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    /// <summary>
    /// Controls UI for information about a Zone
    /// </summary>
    public class ZoneInfoWindow : UIWindow
    {
        private Zone zone;

        /// <summary>
        /// Sets what zone is being displayed information about.
        /// </summary>
        /// <param name="zone">Zone</param>
        public void setZone(Zone zone)
        {
            // Setting the same zone again returns early, so the rename button and the zone
            // handlers are not added twice.
            if (this.zone == zone)
            {
                return;
            }

            this.zone = zone;

            // Inactive tabs are included, so hidden tabs already hold the zone when they are
            // shown.
            var tabs = GetComponentsInChildren<ObjectInfoTab<Zone>>(true);
            foreach (var tab in tabs)
            {
                tab.setObject(zone);
            }

            this.updateWindowTitle();

            Button btn = Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.titlebarRenameButtonGO);
            btn.onClick.AddListener(this.rename);
            windowFrame.addTitlebarButtonLeft(btn.gameObject);

            // Both handlers are removed in OnDestroy, which relies on zone having been set by
            // then.
            zone.OnNameChanged += updateWindowTitle;
            zone.OnRemove += onDoesntExistAnymore;
        }

        /// <summary>
        /// Event when this object is destroyed.  We clean up so we don't have a ton of useless events holding onto this in destroyed objects.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            zone.OnNameChanged -= updateWindowTitle;
            zone.OnRemove -= onDoesntExistAnymore;
        }

        /// <summary>
        /// Closes the window.  Called when the zone no longer exists, so we cannot show information for it anymore.
        /// </summary>
        protected virtual void onDoesntExistAnymore()
        {
            // OnRemove can fire while the game is quitting. The window is not closed in that case.
            if (GameController.Instance.isQuittingGame)
            {
                return;
            }

            windowFrame.close();
        }

        /// <summary>
        /// Updates the window's title based on the name of the zone it represents.
        /// </summary>
        private void updateWindowTitle()
        {
            windowFrame.setTitle(this.zone.Name);
        }

        /// <summary>
        /// Triggers when the user wants to rename the zone.  Launches a rename UI.
        /// </summary>
        public void rename()
        {
            RenameWindow renameWindow =
                 UIWindowsController.Instance.spawnWindowFromPrefab(ScriptableSingleton<UIAssetManager>.Instance.renameWindowGO);
            renameWindow.setName(zone.Name);
            // The confirmed name is written straight to the zone.
            renameWindow.OnConfirmed += onNameChanged;
        }

        /// <summary>
        /// Handles the rename of the zone
        /// </summary>
        /// <param name="name">String to rename the zone to</param>
        public void onNameChanged(string name)
        {
            zone.Name = name;
        }
    }
}
