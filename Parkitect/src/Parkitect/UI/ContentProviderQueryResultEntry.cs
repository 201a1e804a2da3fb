/*
 * Row view for one Workshop query result in a list panel. It shows the title, loads the preview
 * image through a coroutine, and tints the up and down vote buttons to match the user's existing
 * vote. When the row is given a new result, setObject resets the row, restarts the preview load
 * and asks asynchronously for the current vote. Clicking the row or its vote buttons forwards the
 * result's file id to the Workshop browser.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Parkitect.UI
{
    public class ContentProviderQueryResultEntry : UIListPanelEntry<ContentProviderQueryResult>
    {
        [SerializeField] private TextMeshProUGUI nameText;
        [SerializeField] private RawImage previewImage;
        [SerializeField] private Button voteUpButton;
        [SerializeField] private Button voteDownButton;

        private Coroutine loadPreviewCoroutine;

        /// <summary>
        /// Button colour taken from the prefab at Awake. Used to clear a vote highlight.
        /// </summary>
        private Color neutralVoteButtonColor;

        private void Awake()
        {
            neutralVoteButtonColor = voteUpButton.image.color;
        }

        public override void setObject(ContentProviderQueryResult listObject)
        {
            base.setObject(listObject);

            nameText.text = listObject.title;
            previewImage.texture = null;
            voteUpButton.image.color = neutralVoteButtonColor;
            voteDownButton.image.color = neutralVoteButtonColor;
            
            // A row can be handed a new result while the last preview is still loading. Stopping
            // that coroutine keeps the earlier result's image from landing in this row.
            if ( loadPreviewCoroutine != null )
            {
                StopCoroutine( loadPreviewCoroutine );
            }
            
            loadPreviewCoroutine = StartCoroutine( listObject.loadPreviewImage( onPreviewImageLoaded ) );

            // The vote arrives through a callback. If the user has no vote, neither branch in
            // onGetVote runs and both buttons stay neutral.
            SteamWorkshopUserGeneratedContentBrowser.Instance.getVote( this.getObject().fileID, new SteamWorkshopUserGeneratedContentBrowser.VoteResultHandler( onGetVote ) );
        }

        private void onPreviewImageLoaded( ContentProviderQueryResult listObject )
        {
            previewImage.texture = listObject.previewTexture;
        }
        
        /// <summary>
        /// Colours the buttons right away without waiting for the vote call to report back.
        /// </summary>
        public void voteUp()
        {
            SteamWorkshopUserGeneratedContentBrowser.Instance.vote( getObject().fileID, true );
            onVotedUp();
        }

        public void voteDown()
        {
            SteamWorkshopUserGeneratedContentBrowser.Instance.vote( getObject().fileID, false );
            onVotedDown();
        }

        public void onClick()
        {
            SteamWorkshopUserGeneratedContentBrowser.Instance.openWorkshopPage( getObject().fileID );
        }
        
        /// <summary>
        /// An up vote takes precedence if both flags are set.
        /// </summary>
        private void onGetVote( bool votedUp, bool votedDown )
        {
            if ( votedUp )
            {
                onVotedUp();
            }
            else if ( votedDown )
            {
                onVotedDown();
            }
        }
        
        private void onVotedUp()
        {
            voteUpButton.image.color = ScriptableSingleton<UIAssetManager>.Instance.colorStatusGood;
            voteDownButton.image.color = neutralVoteButtonColor;
        }

        private void onVotedDown()
        {
            voteDownButton.image.color = ScriptableSingleton<UIAssetManager>.Instance.colorStatusBad;
            voteUpButton.image.color = neutralVoteButtonColor;
        }
    }
}
