// Stand-in for the Steamworks.NET enums the game names (only the members it uses).
namespace Steamworks
{
    public enum EResult
    {
        k_EResultOK = 1,
        k_EResultAccessDenied = 15,
        k_EResultTimeout = 16,
        k_EResultNotLoggedOn = 21,
        k_EResultInsufficientPrivilege = 24,
    }

    public enum EUGCQuery
    {
        k_EUGCQuery_RankedByVote = 0,
        k_EUGCQuery_RankedByTotalVotesAsc = 10,
    }

    public enum EUGCMatchingUGCType
    {
        k_EUGCMatchingUGCType_Items_ReadyToUse = 2,
    }

    public enum EWorkshopFileType
    {
        k_EWorkshopFileTypeCommunity = 0,
    }

    public enum ERemoteStoragePublishedFileVisibility
    {
        k_ERemoteStoragePublishedFileVisibilityPublic = 0,
    }

    /// <summary>
    /// Steamworks also has preparing, uploading and committing stages, but this stub reports only
    /// Invalid.
    /// </summary>
    public enum EItemUpdateStatus
    {
        k_EItemUpdateStatusInvalid = 0,
    }
}
