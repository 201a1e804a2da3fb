/*
 * Fills one build-menu tab with the attractions that are currently available. Normally these are
 * the attractions whose category tag begins with the tab's categoryTag, ignoring case; with
 * showUncategorizedAttractions set, the tab lists the asset manager's uncategorized attractions
 * instead. The tab is set to minimize while a builder is active, and after something is built the
 * enclosing window frame is closed.
 */
using System;
using Parkitect.UI;

namespace Parkitect.UI
{
    public class AttractionBuilderTab : BuilderTab
    {
        [UnityEngine.SerializeField]
        private bool showUncategorizedAttractions;

        protected override void Awake()
        {
            base.Awake();
            this.minimizeWithActiveBuilder = true;
        }

        protected override void addItems()
        {
            if (!showUncategorizedAttractions) {
                foreach (Attraction attraction in ScriptableSingleton<AssetManager>.Instance.getAttractionObjects())
                {
                    // This is a plain prefix test, so tab tag "rides" also accepts an attraction
                    // tagged "Rides/Thrill".
                    if (!attraction.getCategoryTag().StartsWith(this.categoryTag, StringComparison.OrdinalIgnoreCase) ||
                        !attraction.isAvailable())
                    {
                        continue;
                    }
                    this.addItem(attraction);
                }
            } else {
                foreach (Attraction attraction in ScriptableSingleton<AssetManager>.Instance.getUncategorizedAttractions())
                {
                    if (!attraction.isAvailable())
                    {
                        continue;
                    }
                    this.addItem(attraction);
                }
            }
            
        }

        protected override void onBuilt(SerializedMonoBehaviour builtObjectInstance)
        {
            base.onBuilt(builtObjectInstance);

            // close attractions window
            this.GetComponentInParent<UIWindowFrame>().close();
        }
    }
}
