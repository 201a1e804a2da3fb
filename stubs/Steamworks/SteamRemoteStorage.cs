// Stand-in for Steamworks.NET's SteamRemoteStorage (Steam Cloud) with no Steam client:
// the cloud holds no files and accepts no writes.
namespace Steamworks
{
    public static class SteamRemoteStorage
    {
        public static bool FileWrite(string pchFile, byte[] pvData, int cubData)
        {
            return false;
        }

        public static SteamAPICall_t FileWriteAsync(string pchFile, byte[] pvData, uint cubData)
        {
            return SteamAPICall_t.Invalid;
        }

        /// <summary>
        /// Reads nothing and leaves pvData as it is, while Steamworks.NET copies up to
        /// cubDataToRead bytes and returns how many it read.
        /// </summary>
        public static int FileRead(string pchFile, byte[] pvData, int cubDataToRead)
        {
            return 0;
        }

        public static bool FileDelete(string pchFile)
        {
            return false;
        }

        public static bool FileExists(string pchFile)
        {
            return false;
        }

        public static int GetFileSize(string pchFile)
        {
            return 0;
        }

        public static long GetFileTimestamp(string pchFile)
        {
            return 0;
        }

        public static int GetFileCount()
        {
            return 0;
        }

        public static string GetFileNameAndSize(int iFile, out int pnFileSizeInBytes)
        {
            pnFileSizeInBytes = 0;
            return string.Empty;
        }
    }
}
