/*
 * Lets the player upload one piece of content to a chosen content provider. setItem fills the
 * provider dropdown, name, image and description, and selects the first provider.
 * updateContentProviderSpecificInfo swaps in that provider's extra panel and labels the button
 * Share or Update, depending on whether the content already has an id there. onShare stores the
 * item through the provider and polls progress into a slider until onResult stops the poll,
 * registers a successful upload and shows the outcome in a bubble.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    /**
     * Window to handle sharing of local content online.
     */
    public class ShareItemWindow : UIWindow
    {
        [SerializeField] private TMPro.TextMeshProUGUI nameText;
        [SerializeField] private TMP_InputField descriptionInputField;
        [SerializeField] private RawImage iconImage;
        [SerializeField] private Button uploadButton;
        [SerializeField] private TextMeshProUGUI uploadButtonText;
        [SerializeField] private ProgressIcon progressIcon;
        [SerializeField] private Slider progressSlider;

        /*
         * holder for provider specific information
         */
        [SerializeField] private RectTransform providerSpecificContent;

        [SerializeField] private TMP_Dropdown providerSelectionDropdown;

        // specific information for this 
        private ContentProviderItem contentProviderItem;
        /// <summary>
        /// The currently selected provider. It stays unset when no providers exist, and in that
        /// case upload is disabled.
        /// </summary>
        private IContentProvider contentProvider;
        
        // instantiated by the content provider in contentProviderItem.contentProvider.getProviderSpecificContent()
        private RectTransform providerSpecificContentInstance;

        // set to null at end of upload
        private Coroutine progressUpdater;

        /**
         * Set the content provider item when the window is opened.
         */
        public void setItem(ContentProviderItem contentProviderItem)
        {
            this.contentProviderItem = contentProviderItem;

            providerSelectionDropdown.ClearOptions();
            IList<IContentProvider> contentProviders =
                new List<IContentProvider>(ContentProviderManager.Instance.getContentProviders());
            bool hasValue = contentProviders.Count > 0;
            if (hasValue)
            {
                for (int i = 0; i < contentProviders.Count; i++)
                {
                    providerSelectionDropdown.options.Add(new TMP_Dropdown.OptionData(contentProviders[i].getProviderName()));
                }

                // Options were added straight to the list, so the label is refreshed explicitly to
                // show the first entry.
                providerSelectionDropdown.RefreshShownValue();
                
                contentProvider = contentProviders[0];
            }
            else
            {
                uploadButton.interactable = false;
            }
            
            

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

            // A description entered earlier for this item is kept; only an empty one is filled
            // from the content.
            if (string.IsNullOrEmpty(contentProviderItem.description))
            {
                contentProviderItem.description = contentProviderItem.gameContent.getDescription();
            }

            if (contentProviderItem.description != null)
            {
                descriptionInputField.text = contentProviderItem.description;
            }

            updateContentProviderSpecificInfo();
        }

        private void updateContentProviderSpecificInfo()
        {
            // The previous provider's panel is destroyed before a new one is fetched, so switching
            // providers does not stack panels.
            if (providerSpecificContentInstance != null)
            {
                Destroy(providerSpecificContentInstance.gameObject);
            }

            if (contentProvider == null)
            {
                return;
            }

            providerSpecificContentInstance = contentProvider.getProviderSpecificInfoPanel();

            if (providerSpecificContentInstance != null)
            {
                providerSpecificContentInstance.SetParent(providerSpecificContent, false);
            }

            // check if the content is already there.
            if (contentProviderItem.gameContent.hasId(contentProvider))
            {
                // Content that already has an id with this provider is updated rather than shared
                // anew, and the description field is hidden.
                uploadButtonText.text = I18N.GetString("Update");
                descriptionInputField.gameObject.SetActive(false);
            }
            else
            {
                uploadButtonText.text = I18N.GetString("Share");
                descriptionInputField.gameObject.SetActive(true);
            }
        }

        /**
         * Called when clicking share online button.
         */
        public void onShare()
        {
            // The typed description is stored on the item before the provider's store call reads
            // it.
            contentProviderItem.description = descriptionInputField.text;

            uploadButton.interactable = false;
            progressIcon.setState(ProgressIcon.State.WORKING);
            // store returns a progress receiver that the coroutine polls, and onResult is its
            // completion callback.
            progressUpdater =
                StartCoroutine(progressUpdaterCoroutine(contentProvider.store(contentProviderItem, onResult)));
        }

        private void onResult(IContentProvider contentProvider, AbstractGameContent gameContent, bool success, string resultMessage)
        {
            if (progressUpdater != null)
            {
                // The poll is stopped before the outcome is shown, so the slider stops updating.
                StopCoroutine(progressUpdater);
                progressUpdater = null;
            }

            if (success)
            {
                // Only a successful upload is registered with the manager, under the content's
                // path.
                ContentProviderManager.Instance.addGameContent(contentProvider, gameContent.path, false);
            }

            updateUIShareResult(success, resultMessage);
        }

        private void updateUIShareResult(bool success, string resultMessage)
        {
            if (gameObject == null)
            {
                return;
            }

            MessageBubble messageBubble = MessageBubble.launch(uploadButton.GetComponent<RectTransform>(), resultMessage);

            if (!success)
            {
                progressIcon.setState(ProgressIcon.State.FAILURE);

                messageBubble.setBackgroundColor(UIAssetManager.Instance.colorMessageBubbleBackgroundError);
                // On failure the button is re-enabled so the player can retry; on success it stays
                // disabled.
                uploadButton.interactable = true;
            }
            else
            {
                progressIcon.setState(ProgressIcon.State.SUCCESS);
            }
        }

        public void onChangeSelectedContentProvider(int index)
        {
            // The dropdown index maps to providers in the order setItem listed them.
            IList<IContentProvider> contentProviders = ContentProviderManager.Instance.getContentProviders();
            IContentProvider selectedProvider = contentProviders[index];
            
            // avoid double update
            if (selectedProvider == contentProvider)
            {
                return;
            }

            contentProvider = selectedProvider;
            updateContentProviderSpecificInfo();
        }

        private IEnumerator progressUpdaterCoroutine(ContentProviderProgressReceiver progressReceiver)
        {
            while (true)
            {
                // The slider reads the receiver's current value every 0.1 seconds, and the loop
                // only ends when onResult stops it.
                progressSlider.value = progressReceiver();
                // using this to update even when screen is paused.
                yield return new WaitForSecondsRealtime(0.1f);
            }
        }
    }
}
