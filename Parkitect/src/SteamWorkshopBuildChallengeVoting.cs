/*
 * Presents build-challenge entries one at a time for voting. It fetches Workshop pages sorted by
 * fewest total votes, shuffles each page, and queues its entries. progressQueue takes the next
 * entry and starts loading its preview. The entry is displayed only when that load finishes, which
 * also enables input, fetches the user's existing vote and starts an auto-skip countdown. Voting
 * or skipping moves on at once, the countdown skips by itself after about six seconds unless the
 * pointer is over the panel, and an empty queue triggers a fetch of the next page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class SteamWorkshopBuildChallengeVoting : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private TextMeshProUGUI buildChallengeTitleText;
        
    [SerializeField] private RectTransform entry;
    [SerializeField] private TextMeshProUGUI nameText;
    [SerializeField] private TextMeshProUGUI statsText;
    [SerializeField] private RawImage previewImage;
    [SerializeField] private Button voteUpButton;
    [SerializeField] private Button voteDownButton;
    [SerializeField] private Image autoSkipTimer;
    [SerializeField] private CanvasGroup ratingPanelCanvasGroup;
    
    private Coroutine loadPreviewCoroutine;
    private Coroutine autoSkipCoroutine;

    /// <summary>
    /// True while the pointer is over this panel. Auto-skip cannot start while it is set.
    /// </summary>
    private bool hovered = false;

    private Color neutralVoteButtonColor;

    /// <summary>
    /// The entry on screen. Its preview stays loaded until the next entry's preview has finished
    /// loading.
    /// </summary>
    private ContentProviderQueryResult currentEntry;
    
    /// <summary>
    /// Entries waiting to be shown. skippedEntryIDs records the published-file ids of entries that
    /// were skipped by hand or by the timer.
    /// </summary>
    private Queue<ContentProviderQueryResult> votingQueue = new Queue<ContentProviderQueryResult>();
    private HashSet<ulong> skippedEntryIDs = new HashSet<ulong>();

    private StringBuilder sb = new StringBuilder(); 

    /// <summary>
    /// Next Workshop result page to request, starting at 1.
    /// </summary>
    private uint page = 1;
    
    private void Awake()
    {
        // Hidden until the first preview has loaded.
        entry.gameObject.SetActive( false );
        buildChallengeTitleText.text = "June 2019 Challenge";
        neutralVoteButtonColor = voteUpButton.image.color;
    }

    private void Start()
    {
        queryEntries();
    }
    
    private void queryEntries()
    {
        // The page number is advanced after each request, so every call fetches a new page.
        SteamWorkshopUserGeneratedContentBrowser.Instance.query( onQueryResult, "June 2019 Challenge", Steamworks.EUGCQuery.k_EUGCQuery_RankedByTotalVotesAsc, page );
        page++;
    }

    private void onQueryResult( List<ContentProviderQueryResult> queryResults )
    {
        // Shuffled within the page only, so the entries still come roughly from the least-voted
        // end.
        queryResults.Shuffle();
        
        foreach ( ContentProviderQueryResult cpqr in queryResults )
        {
            votingQueue.Enqueue( cpqr );
        }

        // An empty page enqueues nothing and does not call progressQueue, so no further page is
        // requested from here.
        if ( votingQueue.Count > 0 )
        {
            progressQueue();
        }
    }
    
    private void onPreviewImageLoaded( ContentProviderQueryResult loadedEntry )
    {
        // The previous entry's preview is unloaded only now, so it stays visible while the next
        // one loads.
        if ( currentEntry != null )
        {
            currentEntry.unloadPreviewImage();
        }

        currentEntry = loadedEntry;
        
        nameText.text = loadedEntry.title;
        previewImage.texture = loadedEntry.previewTexture;
        voteUpButton.image.color = neutralVoteButtonColor;
        voteDownButton.image.color = neutralVoteButtonColor;
        
        // Stats appear only when the entry has an excitement tag. A missing or unparsable value
        // for any of the five tags comes out as 0.
        if ( loadedEntry.getKeyValueTag( "excitement" ) != null )
        {
            float.TryParse( loadedEntry.getKeyValueTag( "excitement" ), NumberStyles.Float, CultureInfo.InvariantCulture, out float excitement );
            float.TryParse( loadedEntry.getKeyValueTag( "intensity" ), NumberStyles.Float, CultureInfo.InvariantCulture, out float intensity );
            float.TryParse( loadedEntry.getKeyValueTag( "nausea" ), NumberStyles.Float, CultureInfo.InvariantCulture, out float nausea );
            float.TryParse( loadedEntry.getKeyValueTag( "cost" ), NumberStyles.Float, CultureInfo.InvariantCulture, out float cost );
            float.TryParse( loadedEntry.getKeyValueTag( "costWithoutDeco" ), NumberStyles.Float, CultureInfo.InvariantCulture, out float costWithoutDeco );

            sb.Clear();
            sb.Append( string.Format( "{0}: {1}\n", I18N.GetString( "Excitement" ), TextUtility.formatExcitementRating( excitement ) ) );    
            sb.Append( string.Format( "{0}: {1}\n", I18N.GetString( "Intensity" ), TextUtility.formatIntensityRating( intensity, false ) ) );    
            sb.Append( string.Format( "{0}: {1}\n", I18N.GetString( "Nausea" ), TextUtility.formatNauseaRating( nausea, false ) ) );
            sb.AppendLine( I18N.GetString( "Approximate Cost: ~{0}", TextUtility.formatMoney( cost ) ) );
            sb.Append( I18N.GetString( "Approximate Cost (without decoration): ~{0}", TextUtility.formatMoney( costWithoutDeco ) ) );
            
            statsText.text = sb.ToString();
        }

        entry.gameObject.SetActive( true );
        // Input is enabled again here, after being turned off in progressQueue.
        ratingPanelCanvasGroup.interactable = true;
        
        SteamWorkshopUserGeneratedContentBrowser.Instance.getVote( loadedEntry.fileID, new SteamWorkshopUserGeneratedContentBrowser.VoteResultHandler( onGetVote ) );

        startAutoSkip();
    }

    /// <summary>
    /// The highlight is set before progressQueue and stays visible until the next preview loads and
    /// the buttons are reset.
    /// </summary>
    public void voteUp()
    {
        if ( currentEntry != null )
        {
            SteamWorkshopUserGeneratedContentBrowser.Instance.vote( currentEntry.fileID, true );
        }
        onVotedUp();
        progressQueue();
    }

    public void voteDown()
    {
        if ( currentEntry != null )
        {
            SteamWorkshopUserGeneratedContentBrowser.Instance.vote( currentEntry.fileID, false );
        }
        onVotedDown();
        progressQueue();
    }

    public void skip()
    {
        if ( currentEntry != null )
        {
            // Notes the entry as skipped before moving on. With no current entry it just moves on.
            skippedEntryIDs.Add( currentEntry.fileID.m_PublishedFileId );
        }
        progressQueue();
    }

    public void onClick()
    {
        if ( currentEntry == null )
        {
            return;
        }
        
        SteamWorkshopUserGeneratedContentBrowser.Instance.openWorkshopPage( currentEntry.fileID );
    }

    /// <summary>
    /// Stops any running countdown first, so it cannot skip the entry that is about to load.
    /// </summary>
    private void progressQueue()
    {
        stopAutoSkip();
        
        // When the queue is empty, the next page is requested and the move is finished later by
        // onQueryResult.
        if ( votingQueue.Count <= 0 )
        {
            queryEntries();
            return;
        }
        
        ContentProviderQueryResult queryResult = votingQueue.Dequeue();
        
        // Turned off while the next preview loads, so a vote cannot apply to the entry still on
        // screen.
        ratingPanelCanvasGroup.interactable = false;
        
        // Stopping a load still in progress keeps its callback from replacing the entry that is
        // loading now.
        if ( loadPreviewCoroutine != null )
        {
            StopCoroutine( loadPreviewCoroutine );
        }
        
        loadPreviewCoroutine = StartCoroutine( queryResult.loadPreviewImage( onPreviewImageLoaded ) );
    }

    /// <summary>
    /// Waits 1 second and then fills the timer over 5 seconds, about 6 seconds in all. Unscaled
    /// time is used so the countdown keeps running while the game's time scale is 0.
    /// </summary>
    private IEnumerator autoSkip()
    {
        autoSkipTimer.fillAmount = 0;
        
        
        yield return new WaitForSecondsRealtime( 1 );

        float t = 0;
        while ( t < 1 )
        {
            t = Mathf.Clamp01( t + Time.unscaledDeltaTime / 5f );
            autoSkipTimer.fillAmount = t;
            yield return null;
        }

        // Cleared before skip so that stopAutoSkip, called from progressQueue, does not stop this
        // coroutine while it runs, and so that a later startAutoSkip can start a new one.
        autoSkipCoroutine = null;
        skip();
    }

    private void startAutoSkip()
    {
        // Never starts a second countdown, and never starts one while the pointer is over the
        // panel.
        if ( autoSkipCoroutine == null )
        {
            if ( hovered )
            {
                return;
            }
            autoSkipCoroutine = StartCoroutine( autoSkip() );
        }
    }
    
    private void stopAutoSkip()
    {
        if ( autoSkipCoroutine != null )
        {
            StopCoroutine( autoSkipCoroutine );
            autoSkipCoroutine = null;
        }
    }
    
    //IPointerEnterHandler, IPointerExitHandler
    public void OnPointerEnter( PointerEventData eventData )
    {
        // Hovering cancels the countdown and empties the fill, so leaving the panel restarts the
        // full wait.
        hovered = true;
        stopAutoSkip();
        autoSkipTimer.fillAmount = 0;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Restarts the countdown from the beginning, since the earlier coroutine was stopped.
        hovered = false;
        startAutoSkip();
    }

    /// <summary>
    /// An up vote takes precedence if both flags are set. With no vote, the colours reset by
    /// onPreviewImageLoaded stay.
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
