// Stand-in for the Steamworks.NET call-result and callback structs the game handles, with the fields it reads.
// An absent Steam never delivers any of them.
namespace Steamworks
{
    public struct SteamUGCQueryCompleted_t
    {
        public UGCQueryHandle_t m_handle;
        public uint m_unNumResultsReturned;
    }

    public struct SteamUGCDetails_t
    {
        public PublishedFileId_t m_nPublishedFileId;
        public string m_rgchTitle;
    }

    /// <summary>
    /// Empty here, while in Steamworks.NET this result carries the item id, an EResult and whether
    /// the vote was up.
    /// </summary>
    public struct SetUserItemVoteResult_t
    {
    }

    public struct GetUserItemVoteResult_t
    {
        public bool m_bVotedUp;
        public bool m_bVotedDown;
    }

    public struct CreateItemResult_t
    {
        public EResult m_eResult;
        public PublishedFileId_t m_nPublishedFileId;
    }

    public struct SubmitItemUpdateResult_t
    {
        public EResult m_eResult;
        public bool m_bUserNeedsToAcceptWorkshopLegalAgreement;
    }

    public struct AddUGCDependencyResult_t
    {
    }

    public struct ItemInstalled_t
    {
        public AppId_t m_unAppID;
        public PublishedFileId_t m_nPublishedFileId;
    }

    public struct RemoteStoragePublishedFileSubscribed_t
    {
        public PublishedFileId_t m_nPublishedFileId;
        public AppId_t m_nAppID;
    }

    public struct RemoteStoragePublishedFileUnsubscribed_t
    {
        public PublishedFileId_t m_nPublishedFileId;
        public AppId_t m_nAppID;
    }

    public struct RemoteStorageUnsubscribePublishedFileResult_t
    {
        public EResult m_eResult;
    }
}
