// Stand-in for Steamworks.NET's SteamFriends with no Steam client: there is no overlay to open.
namespace Steamworks
{
    public static class SteamFriends
    {
        public static void ActivateGameOverlayToWebPage(string pchURL)
        {
        }
    }
}
