/*
 * Appends lines to one of two log files and keeps each file near 1 MB by rolling it. Each
 * LogMessage call first runs RollLogFile on the target path. That renames the live log to an
 * index-0 file, shifts older rolled files up one index and deletes the oldest. Only then is the
 * message appended as UTF-8. Any failure while rolling is swallowed, and the append is still
 * attempted.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

public static class RollingLogger
{
    public enum LogFile
    {
        SAVE,
        OUTPUT,
    }

    private static readonly string SAVE_FILE = FilePaths.getFolderPath("save.log");
    private static readonly string OUTPUT_FILE = FilePaths.getFolderPath("output.log");

    /// <summary>
    /// With a value of 2, at most the .0 and .1 files survive next to the live file.
    /// </summary>
    private static readonly int MaxRolledLogCount = 2;
    private static readonly int MaxLogSize = 1 * 1024 * 1024;

    public static void LogMessage(LogFile file, string msg)
    {
        string logPath = file == LogFile.SAVE ? SAVE_FILE : OUTPUT_FILE;
        RollLogFile(logPath);
        File.AppendAllText(logPath, msg + Environment.NewLine, Encoding.UTF8);
    }

    /// <summary>
    /// Files are moved from current -> 0 -> 1 ..., keeping at most MaxRolledLogCount rolled files; the oldest is deleted.
    /// </summary>
    private static void RollLogFile(string logFilePath)
    {
        try
        {
            var fi = new FileInfo(logFilePath);
            // FileInfo.Length throws when the file does not exist yet; the empty catch absorbs
            // this, so the first message simply creates the file.
            if (fi.Length > MaxLogSize)
            {
                var logFileDir = System.IO.Path.GetDirectoryName(logFilePath);
                // A pattern such as save*.log also matches the live save.log, so the array is
                // non-empty whenever the live file exists.
                var logFileName = System.IO.Path.GetFileNameWithoutExtension(logFilePath) + "*" + System.IO.Path.GetExtension(logFilePath);
                var logFilePathWithoutExtension = System.IO.Path.Combine(logFileDir,System.IO.Path.GetFileNameWithoutExtension(logFilePath));
                var rolledLogs = Directory.GetFiles(logFileDir,logFileName,SearchOption.TopDirectoryOnly);
                
                if (rolledLogs.Length > 0)
                {
                    // delete oldest and shift all
                    var logs = rolledLogs.Where(fileName => fileName.Length == logFilePath.Length + 2).ToArray(); //all rolled logs have another . with 1 char index# appended. always 2chars in length.
                    // Sorting puts the single-digit indices in ascending order, so with two rolled
                    // files logs[1] is the highest index and is the one deleted. Example: with
                    // save.log, save.0.log and save.1.log present, save.1.log is deleted,
                    // save.0.log becomes save.1.log and save.log becomes save.0.log.
                    Array.Sort(logs,0,logs.Length);
                    if (logs.Length >= MaxRolledLogCount)
                    {
                        File.Delete(logs[MaxRolledLogCount-1]);
                        var logsList = logs.ToList();
                        logsList.RemoveAt(MaxRolledLogCount-1);
                        logs = logsList.ToArray();
                    }
                    // Renames run from the highest index down, so no move targets a name that
                    // still exists.
                    for (int i = logs.Length; i > 0; --i)
                    {
                        File.Move(logs[i-1],logFilePathWithoutExtension+"."+i+System.IO.Path.GetExtension(logFilePath));
                    }

                    var newName = logFilePathWithoutExtension + ".0" + System.IO.Path.GetExtension(logFilePath);
                    File.Move(logFilePath,newName);
                }
            }
        }
        catch (Exception)
        {
        }

    }
}
