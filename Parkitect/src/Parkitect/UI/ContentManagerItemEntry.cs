/*
 * Fills one row of the content manager list from a ContentProviderItem. The row shows the
 * content's name, description and preview image. It rebuilds one small icon for each provider the
 * content is shared to, and decides whether the share and delete buttons appear. Share opens a
 * ShareItemWindow for the same item, and a successful delete reported by the delete button
 * recycles the row back into its pool.
 */
using Parkitect.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
    /*
     * This class represents one specific entry in the ContentManagerWindow.
     * It holds values for specific objects.
     */
    public class ContentManagerItemEntry : MonoBehaviour
    {
        [SerializeField] private TMPro.TextMeshProUGUI nameText;
        [SerializeField] private TMPro.TextMeshProUGUI descriptionText;
        [SerializeField] private RawImage iconImage;
        [SerializeField] private RectTransform sharedToContent;
        [SerializeField] private Button shareButton;
        [SerializeField] private DeleteGameContentButton deleteButton;

        private ContentProviderItem contentProviderItem;

        private void Awake()
        {
            // Subscribing here rather than in setItem means that reusing this pooled row for
            // another item does not add a second handler.
            deleteButton.OnDeleted += onDeleted;
        }

        public void setItem(ContentProviderItem contentProviderItem)
        {
            this.contentProviderItem = contentProviderItem;
       
            // setGameContent toggles the delete button's visibility on its own, and the
            // canBeDeleted check further down then overrides that choice.
            deleteButton.setGameContent(contentProviderItem.gameContent);
            nameText.text = contentProviderItem.gameContent.getName();

            Texture2D previewImage = contentProviderItem.gameContent.getPreviewImage();
            if (previewImage != null)
            {
                iconImage.texture = previewImage;
            }
            else
            {
                iconImage.texture = UIAssetManager.Instance.noImageTexture;
            }

            // remove shared to entries
            foreach (Transform obj in sharedToContent)
            {
                // The row may come back from the pool with icons from its previous item still
                // attached, so every child is destroyed before new icons are added.
                Destroy(obj.gameObject);
            }
            
            // add new shared to entries
            foreach (IContentProvider contentProvider in contentProviderItem.gameContent.getContentProviders())
            {
                // Each provider returned for the content gets its own icon, so content shared to
                // two providers shows two icons in this row.
                ContentManagerSharedToEntry entry = Instantiate(UIAssetManager.Instance.contentManagerSharedToEntryGO);
                entry.setContentProvider(contentProvider, contentProviderItem);
                entry.transform.SetParent(sharedToContent, false);
            }

            // show/hide buttons
            shareButton.gameObject.SetActive(ContentProviderManager.Instance.getContentProvidersCount() > 0 && contentProviderItem.gameContent.contentSource == AbstractGameContent.ContentSource.USER_CREATED);
            deleteButton.gameObject.SetActive(contentProviderItem.gameContent.canBeDeleted());

            descriptionText.text = contentProviderItem.gameContent.getDescription();
        }

        public void onShare()
        {
            ShareItemWindow shareItemWindow =
                UIWindowsController.Instance.spawnWindowFromPrefab<ShareItemWindow>(UIAssetManager.Instance.shareItemWindowGO);
            shareItemWindow.setItem(contentProviderItem);
        }

        public void onDeleted()
        {
            // The row is recycled rather than destroyed because the window spawns rows from a
            // pool.
            gameObject.Recycle();
        }

    }
}
