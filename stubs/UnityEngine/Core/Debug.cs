// Part of the stand-in for the Unity engine: Debug, which logs to the console and raises Application's log events.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public class Debug
    {
        // messages logged on other threads reach logMessageReceived on the main thread, at the next frame
        private static readonly Queue<Tuple<string, string, LogType>> fromOtherThreads = new Queue<Tuple<string, string, LogType>>();

        // a player build without the development flag
        public static bool isDebugBuild
        {
            get { return false; }
        }

        public static void Log(object message)
        {
            Write(LogType.Log, message);
        }

        /// <summary>
        /// The context object is ignored here and in every other overload that takes one. In Unity
        /// it names the object the editor highlights when the message is selected in the console.
        /// </summary>
        public static void Log(object message, Object context)
        {
            Write(LogType.Log, message);
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, message);
        }

        public static void LogWarning(object message, Object context)
        {
            Write(LogType.Warning, message);
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, message);
        }

        public static void LogError(object message, Object context)
        {
            Write(LogType.Error, message);
        }

        public static void LogException(Exception exception)
        {
            LogException(exception, null);
        }

        public static void LogException(Exception exception, Object context)
        {
            Dispatch(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", exception.ToString());
        }

        // lines are drawn in the editor's scene view only: nothing to draw in the stand-in
        public static void DrawLine(Vector3 start, Vector3 end)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }

        private static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            Dispatch(type, text, Application.HasLogHandlers ? new StackTrace(2, false).ToString() : "", text);
        }

        private static void Dispatch(LogType type, string condition, string stackTrace, string consoleText)
        {
            if (type == LogType.Log)
            {
                Console.Out.WriteLine(consoleText);
            }
            else
            {
                Console.Error.WriteLine(type + ": " + consoleText);
            }
            Application.RaiseLogThreaded(condition, stackTrace, type);
            if (Runtime.IsMainThread)
            {
                Application.RaiseLog(condition, stackTrace, type);
            }
            else
            {
                lock (fromOtherThreads)
                {
                    fromOtherThreads.Enqueue(Tuple.Create(condition, stackTrace, type));
                }
            }
        }

        internal static void FlushOtherThreads()
        {
            while (true)
            {
                Tuple<string, string, LogType> entry;
                lock (fromOtherThreads)
                {
                    if (fromOtherThreads.Count == 0)
                    {
                        return;
                    }
                    entry = fromOtherThreads.Dequeue();
                }
                Application.RaiseLog(entry.Item1, entry.Item2, entry.Item3);
            }
        }
    }
}
