// Stand-in for Steamworks.NET's SteamAPI: the Steam client is not running here,
// so initialisation fails and there are never callbacks to run.
namespace Steamworks
{
    public static class SteamAPI
    {
        // Steam is not running: the API cannot be initialised.
        public static bool Init()
        {
            return false;
        }

        // No Steam client to restart the game through.
        public static bool RestartAppIfNecessary(AppId_t unOwnAppID)
        {
            return false;
        }

        // No client, so no callbacks or call results ever arrive.
        public static void RunCallbacks()
        {
        }

        public static void Shutdown()
        {
        }
    }
}
