/*
 * Shows one provider's icon inside a content manager row and, when clicked, asks that provider to
 * show the item online. A missing provider icon falls back to the shared no-image texture.
 */
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    /*
     * This class represents a single shared to entry in the ContentManagerWindow
     */
    public class ContentManagerSharedToEntry : MonoBehaviour
    {
        [SerializeField] private RawImage icon;

        private IContentProvider contentProvider;
        private ContentProviderItem item;
        
        public void setContentProvider(IContentProvider contentProvider, ContentProviderItem item)
        {
            this.contentProvider = contentProvider;
            this.item = item;
            
            Texture2D iconTexture = contentProvider.getProviderIcon();
            if (iconTexture != null)
            {
                icon.texture = iconTexture;
            }
            else
            {
                icon.texture = UIAssetManager.Instance.noImageTexture;
            }
            
            Button button = GetComponent<Button>();
            button.onClick.AddListener(onClick);
            // Disabling the Button component rather than the object keeps the icon visible while
            // blocking clicks when the provider cannot show this item.
            button.enabled = contentProvider.canShow(item);
        }

        private void onClick()
        {
            contentProvider.showOnline(item);
        }
    }
}
