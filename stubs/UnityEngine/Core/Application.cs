// Part of the stand-in for the Unity engine: Application (paths under PlayerLoopHost.DataRoot, Quit, log events, platform facts).
using System;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        LinuxPlayer = 13,
        LinuxEditor = 16
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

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

        public static string dataPath
        {
            get { return Folder("Data"); }
        }

        public static string streamingAssetsPath
        {
            get { return Folder("Data", "StreamingAssets"); }
        }

        public static string persistentDataPath
        {
            get { return Folder("Persistent"); }
        }

        public static string temporaryCachePath
        {
            get { return Folder("Temp"); }
        }

        // the loop ends after the current frame
        public static void Quit()
        {
            Runtime.quitRequested = true;
        }

        public static void Quit(int exitCode)
        {
            Quit();
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        public static bool isFocused
        {
            get { return true; }
        }

        public static RuntimePlatform platform
        {
            get { return RuntimePlatform.LinuxPlayer; }
        }

        // the player's own version: that of the program that runs it
        public static string version
        {
            get
            {
                Assembly entry = Assembly.GetEntryAssembly();
                return entry != null ? entry.GetName().Version.ToString() : "0.0.0.0";
            }
        }

        public static string unityVersion
        {
            get { return "stand-in"; }
        }

        public static string productName
        {
            get { return "Parkitect"; }
        }

        public static string companyName
        {
            get { return "Texel Raptor"; }
        }

        public static int targetFrameRate { get; set; } = -1;

        public static bool runInBackground { get; set; }

        public static SystemLanguage systemLanguage
        {
            get
            {
                CultureInfo culture = CultureInfo.CurrentUICulture;
                while (culture.Parent != null && culture.Parent != CultureInfo.InvariantCulture && culture.Parent != culture)
                {
                    culture = culture.Parent;
                }
                SystemLanguage language;
                if (culture == CultureInfo.InvariantCulture)
                {
                    return SystemLanguage.English;
                }
                return Enum.TryParse(culture.EnglishName, out language) ? language : SystemLanguage.Unknown;
            }
        }

        // no network in the stand-in
        public static NetworkReachability internetReachability
        {
            get { return NetworkReachability.NotReachable; }
        }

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
