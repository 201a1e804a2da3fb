/*
 * Singleton front end for Steam Workshop queries and votes. Each public call wraps its request in
 * a transaction, adds it to activeActions and runs execute, which sends an asynchronous Steam UGC
 * call tied to a CallResult. The Steam callback later reads the results, calls the caller's
 * handler if any, and removes the transaction. Keeping the transaction in activeActions holds a
 * reference to it and its CallResult while the request is pending. If Steam isn't initialized, the
 * transaction removes itself at once and no handler is called.
 */
using System.Collections.Generic;
using Steamworks;
using UnityEngine;

public class SteamWorkshopUserGeneratedContentBrowser
{
    private abstract class SteamWorkshopUserGeneratedContentBrowserAction
    {
        protected SteamWorkshopUserGeneratedContentBrowser steamUserGeneratedContentBrowser;

        public abstract void execute();

        public SteamWorkshopUserGeneratedContentBrowserAction(SteamWorkshopUserGeneratedContentBrowser steamUserGeneratedContentBrowser)
        {
            this.steamUserGeneratedContentBrowser = steamUserGeneratedContentBrowser;
        }

        /// <summary>
        /// Removes this transaction from the owner's active list; each subclass calls it when its
        /// request ends.
        /// </summary>
        protected void onFinished()
        {
            this.steamUserGeneratedContentBrowser.removeAction(this);
        }
    }

    public delegate void QueryResultHandler(List<ContentProviderQueryResult> queryResults);
    public delegate void VoteResultHandler(bool votedUp, bool votedDown);

    private class QueryItemsTransaction : SteamWorkshopUserGeneratedContentBrowserAction
    {
        /// <summary>
        /// Created in the constructor with the result handler bound. execute ties it to the pending
        /// API call through Set.
        /// </summary>
        private CallResult<SteamUGCQueryCompleted_t> RemoteStorageQueryResult;

        private string tag;
        private EUGCQuery sortOrder;
        private uint page;
        private QueryResultHandler queryResultHandler;

        private List<ContentProviderQueryResult> queryResults = new List<ContentProviderQueryResult>();

        public QueryItemsTransaction(SteamWorkshopUserGeneratedContentBrowser steamUserGeneratedContentBrowser, string tag, EUGCQuery sortOrder, uint page, QueryResultHandler queryResultHandler) : base(steamUserGeneratedContentBrowser)
        {
            this.tag = tag;
            this.sortOrder = sortOrder;
            this.page = page;
            this.queryResultHandler = queryResultHandler;
            RemoteStorageQueryResult = CallResult<SteamUGCQueryCompleted_t>.Create(OnRemoteStorageQueryResult);
        }

        public override void execute()
        {
            if(!SteamManager.Initialized)
            {
                onFinished(false, I18N.GetString("Failed accessing Steam API."));
                return;
            }
            // Queries items that are ready to use, with this game's app id as both creator and
            // consumer app, on the requested page. The query is limited to the given tag and asks
            // Steam to return key-value tags.
            UGCQueryHandle_t steamUGCQueryHandle = SteamUGC.CreateQueryAllUGCRequest(sortOrder, EUGCMatchingUGCType.k_EUGCMatchingUGCType_Items_ReadyToUse, steamUserGeneratedContentBrowser.appID, steamUserGeneratedContentBrowser.appID, page);
            SteamUGC.AddRequiredTag(steamUGCQueryHandle, tag);
            SteamUGC.SetReturnKeyValueTags(steamUGCQueryHandle, bReturnKeyValueTags:true);
            SteamAPICall_t thirdPartySuccess = SteamUGC.SendQueryUGCRequest(steamUGCQueryHandle);
            // Passing null keeps the handler given to CallResult.Create.
            RemoteStorageQueryResult.Set(thirdPartySuccess, null);
        }

        private void onFinished(bool success, string resultMessage)
        {
            onFinished();

            // The handler runs only on success, after the transaction has already left the active
            // list.
            if (success)
            {
                queryResultHandler(queryResults);
            }
        }

        private void OnRemoteStorageQueryResult(SteamUGCQueryCompleted_t callback, bool bIOFailure)
        {
            uint queryIndex;
            SteamUGCDetails_t details;

            // Entries that GetQueryUGCResult can't read are skipped, so the list may hold fewer
            // items than m_unNumResultsReturned.
            for (queryIndex = 0; queryIndex < callback.m_unNumResultsReturned; queryIndex++)
            {
                if(SteamUGC.GetQueryUGCResult(callback.m_handle, queryIndex, out details))
                {
                    ContentProviderQueryResult queryResult = new ContentProviderQueryResult();
                    queryResult.fileID = details.m_nPublishedFileId;
                    queryResult.title = details.m_rgchTitle;
                    SteamUGC.GetQueryUGCPreviewURL(callback.m_handle, queryIndex, out queryResult.previewURL, 1024);

                    // i holds this item's tag count and tagIndex walks from 0 to i-1. Each
                    // readable key/value pair is copied using 260-character buffers.
                    for (uint i=SteamUGC.GetQueryUGCNumKeyValueTags(callback.m_handle, queryIndex), tagIndex=0; tagIndex < i; tagIndex++)
                    {
                        string key = null, value = null;
                        if(SteamUGC.GetQueryUGCKeyValueTag(callback.m_handle, queryIndex, tagIndex, out key, 260u, out value, 260u))
                        {
                            queryResult.addKeyValueTag(key, value);
                        }
                    }

                    queryResults.Add(queryResult);
                }
            }
            // The query handle is released after all results are copied; the
            // ContentProviderQueryResult objects keep their own copies of the data.
            SteamUGC.ReleaseQueryUGCRequest(callback.m_handle);
            // Reports success here even when no items were returned, so the handler can receive an
            // empty list.
            onFinished(true, string.Empty);
        }
    }

    private class VoteItemTransaction : SteamWorkshopUserGeneratedContentBrowserAction
    {
        private CallResult<SetUserItemVoteResult_t> UserItemVoteResult;

        private PublishedFileId_t fileID;
        private bool voteUp;

        public VoteItemTransaction(SteamWorkshopUserGeneratedContentBrowser steamUserGeneratedContentBrowser, PublishedFileId_t fileID, bool voteUp) : base(steamUserGeneratedContentBrowser)
        {
            this.fileID = fileID;
            this.voteUp = voteUp;
            UserItemVoteResult = CallResult<SetUserItemVoteResult_t>.Create(OnUserItemVoteResult);
        }

        public override void execute()
        {
            if (!SteamManager.Initialized)
            {
                onFinished(false, I18N.GetString("Failed accessing Steam API."));
                return;
            }
            // Votes the item up when voteUp is true, otherwise down.
            SteamAPICall_t thirdPartySuccess = SteamUGC.SetUserItemVote(fileID, voteUp);
            UserItemVoteResult.Set(thirdPartySuccess, null);
        }

        private void onFinished(bool success, string resultMessage)
        {
            onFinished();
        }

        private void OnUserItemVoteResult(SetUserItemVoteResult_t callback, bool bIOFailure)
        {
            // A vote has no caller callback, so completion only removes the transaction, whatever
            // the outcome.
            onFinished(true, string.Empty);
        }
    }

    private class GetItemVoteTransaction : SteamWorkshopUserGeneratedContentBrowserAction
    {
        private CallResult<GetUserItemVoteResult_t> UserItemVoteResult;

        private PublishedFileId_t fileID;
        private VoteResultHandler voteResultHandler;

        public GetItemVoteTransaction(SteamWorkshopUserGeneratedContentBrowser steamUserGeneratedContentBrowser, PublishedFileId_t fileID, VoteResultHandler voteResultHandler) : base(steamUserGeneratedContentBrowser)
        {
            this.fileID = fileID;
            this.voteResultHandler = voteResultHandler;
            UserItemVoteResult = CallResult<GetUserItemVoteResult_t>.Create(OnUserItemVoteResult);
        }

        public override void execute()
        {
            if (!SteamManager.Initialized)
            {
                onFinished(false, I18N.GetString("Failed accessing Steam API."));
                return;
            }
            SteamAPICall_t thirdPartySuccess = SteamUGC.GetUserItemVote(fileID);
            UserItemVoteResult.Set(thirdPartySuccess, null);
        }

        private void onFinished(bool success, string resultMessage)
        {
            onFinished();
        }

        private void OnUserItemVoteResult(GetUserItemVoteResult_t callback, bool bIOFailure)
        {
            // On an IO failure the handler is skipped, but the transaction still removes itself.
            if(!bIOFailure)
            {
                voteResultHandler(callback.m_bVotedUp, callback.m_bVotedDown);
            }
            onFinished(true, string.Empty);
        }
    }

    private AppId_t appID;
    private static SteamWorkshopUserGeneratedContentBrowser __instance;

    /// <summary>
    /// appID stays at its default when Steam isn't initialized. Each transaction checks
    /// SteamManager.Initialized again before using it.
    /// </summary>
    private SteamWorkshopUserGeneratedContentBrowser()
    {
        if(!SteamManager.Initialized)
        {
            return;
        }
        appID = SteamUtils.GetAppID();
    }

    private List<SteamWorkshopUserGeneratedContentBrowserAction> activeActions = new List<SteamWorkshopUserGeneratedContentBrowserAction>();

    public static SteamWorkshopUserGeneratedContentBrowser Instance
    {
        get
        {
            if (__instance == null)
            {
                __instance = new SteamWorkshopUserGeneratedContentBrowser();
            }
            return __instance;
        }
    }

    /// <summary>
    /// The action is added before execute runs, so an immediate failure inside execute, which calls
    /// removeAction, finds it in the list.
    /// </summary>
    private void startAction(SteamWorkshopUserGeneratedContentBrowserAction action)
    {
        activeActions.Add(action);
        action.execute();
    }

    private void removeAction(SteamWorkshopUserGeneratedContentBrowserAction action)
    {
        activeActions.Remove(action);
    }

    /// <summary>
    /// Defaults to sorting by vote ranking on page 1.
    /// </summary>
    public void query(QueryResultHandler queryResultHandler, string tag, EUGCQuery sortOrder = EUGCQuery.k_EUGCQuery_RankedByVote, uint page = 1)
    {
        startAction(new QueryItemsTransaction(this, tag, sortOrder, page, queryResultHandler));
    }

    public void vote(PublishedFileId_t fileID, bool voteUp)
    {
        startAction(new VoteItemTransaction(this, fileID, voteUp));
    }

    public void getVote(PublishedFileId_t fileID, VoteResultHandler voteResultHandler)
    {
        startAction(new GetItemVoteTransaction(this, fileID, voteResultHandler));
    }

    /// <summary>
    /// Opens the item's workshop page in the Steam overlay, building the address from the numeric
    /// file id.
    /// </summary>
    public void openWorkshopPage(PublishedFileId_t fileID)
    {
        SteamFriends.ActivateGameOverlayToWebPage("http://steamcommunity.com/sharedfiles/filedetails/?id=" + fileID.m_PublishedFileId);
    }
}
