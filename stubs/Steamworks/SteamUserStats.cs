// Stand-in for Steamworks.NET's SteamUserStats (achievements and stats) with no Steam client:
// no stats are loaded, reads answer false with zero values, writes are refused.
namespace Steamworks
{
    public static class SteamUserStats
    {
        public static bool RequestCurrentStats()
        {
            return false;
        }

        public static SteamAPICall_t RequestGlobalStats(int nHistoryDays)
        {
            return SteamAPICall_t.Invalid;
        }

        public static bool GetStat(string pchName, out int pData)
        {
            pData = 0;
            return false;
        }

        public static bool GetStat(string pchName, out float pData)
        {
            pData = 0f;
            return false;
        }

        public static bool SetStat(string pchName, int nData)
        {
            return false;
        }

        public static bool SetStat(string pchName, float fData)
        {
            return false;
        }

        public static bool UpdateAvgRateStat(string pchName, float flCountThisSession, double dSessionLength)
        {
            return false;
        }

        public static bool GetGlobalStat(string pchStatName, out long pData)
        {
            pData = 0;
            return false;
        }

        public static bool GetGlobalStat(string pchStatName, out double pData)
        {
            pData = 0.0;
            return false;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = false;
            return false;
        }

        public static bool SetAchievement(string pchName)
        {
            return false;
        }

        public static bool IndicateAchievementProgress(string pchName, uint nCurProgress, uint nMaxProgress)
        {
            return false;
        }

        /// <summary>
        /// Writes nothing, while in Steamworks.NET a true result only queues the upload, and its
        /// outcome arrives later as a UserStatsStored_t callback.
        /// </summary>
        public static bool StoreStats()
        {
            return false;
        }

        public static bool ResetAllStats(bool bAchievementsToo)
        {
            return false;
        }
    }
}
