/*
 * Fills a themed builder tab with the path attachments that are available and pass the theme
 * filters. It minimizes along with an active builder and also while the object pipette is in use.
 */
using UnityEngine;

namespace Parkitect.UI
{
    public class PathAttachmentsBuilderTab : ThemedBuilderTab
    {
        [SerializeField] ObjectPipetteButton objectPipetteButton;

        protected override void Awake()
        {
            base.Awake();

            minimizeWithActiveBuilder = true;
        }

        protected override void addItems()
        {
            foreach (PathAttachment pathAttachment in AssetManager.Instance.getPathAttachmentObjects())
            {
                // Skips attachments that are not available or that the current theme filters hide.
                if (!pathAttachment.isAvailable() || themeFiltersBar.isFilteredOut(pathAttachment))
                    continue;

                addItem(pathAttachment);
            }
        }

        protected override bool shouldBeMinimized()
        {
            // Also minimizes while the pipette is being used.
            return base.shouldBeMinimized() || objectPipetteButton.isInUse();
        }
    }
}
