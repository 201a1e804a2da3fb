// Part of the stand-in for the Unity engine: Application (paths under PlayerLoopHost.DataRoot, Quit, log events, platform facts).
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// In this stub, both paths below sit under PlayerLoopHost.DataRoot and are created on first
    /// read. Unity instead gives the game's data folder and a per-user folder chosen by the
    /// platform.
    /// </summary>
    public class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;

        private static string Folder(params string[] parts)
        {
            string path = Path.Combine(PlayerLoopHost.DataRoot, Path.Combine(parts));
            Directory.CreateDirectory(path);
            return path.Replace('\\', '/');
        }

        public static string streamingAssetsPath
        {
            get { return Folder("Data", "StreamingAssets"); }
        }

        public static string persistentDataPath
        {
            get { return Folder("Persistent"); }
        }

        // the loop ends after the current frame
        public static void Quit()
        {
            Runtime.quitRequested = true;
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        /// <summary>
        /// This is always true in this stub. In Unity it follows whether the player window has
        /// focus.
        /// </summary>
        public static bool isFocused
        {
            get { return true; }
        }

        public static bool runInBackground { get; set; }

        // no browser: the request is logged
        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
        }

        internal static bool HasLogHandlers
        {
            get { return logMessageReceived != null || logMessageReceivedThreaded != null; }
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            Raise(logMessageReceived, condition, stackTrace, type);
        }

        internal static void RaiseLogThreaded(string condition, string stackTrace, LogType type)
        {
            Raise(logMessageReceivedThreaded, condition, stackTrace, type);
        }

        // a handler that throws is reported on the console only, so that logging cannot loop
        private static void Raise(LogCallback handlers, string condition, string stackTrace, LogType type)
        {
            if (handlers == null)
            {
                return;
            }
            try
            {
                handlers(condition, stackTrace, type);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Exception in a log handler: " + e);
            }
        }

        internal static void ClearCallbacks()
        {
            logMessageReceived = null;
            logMessageReceivedThreaded = null;
        }
    }
}
