// Stand-in for Steamworks.NET's SteamUtils with no Steam client: there is no running app id.
namespace Steamworks
{
    public static class SteamUtils
    {
        public static AppId_t GetAppID()
        {
            return AppId_t.Invalid;
        }
    }
}
