/*
 * Appends one line to the SAVE rolling log for each save-file write or delete, with UTC time, who
 * started it, and whether the file exists at logging time.
 */
using System;
using System.IO;

public static class SaveLog
{
    public enum Action
    {
        WRITE,
        DELETE
    }

    public enum Initiator
    {
        MANUAL,
        STEAM
    }

    public static void Write(Initiator initiator, Action action, string filename)
    {
        // Any failure while logging is reported to the Unity console and never reaches the
        // caller's save or delete.
        try
        {
            bool fileExists = File.Exists(filename);
            string time = DateTime.UtcNow.ToString();
            RollingLogger.LogMessage(RollingLogger.LogFile.SAVE, string.Format("{0}: {1} {2} of file {3}. File exists = {4}", time, initiator, action, filename, fileExists));
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogException(e);
        }
    }
}
