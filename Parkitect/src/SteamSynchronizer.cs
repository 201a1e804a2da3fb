/*
 * Keeps the local save folders and Steam Cloud storage in step in both directions, run at boot
 * when Steam is available. Blueprints, savegames and scenarios are each listed on both sides as
 * dictionaries keyed by bare file name. They are then merged: a file on one side only is copied
 * across, and a file on both sides is reconciled by timestamps, a byte comparison and the dates in
 * their deserialized headers. The achievements and campaign progress files are synced by newest
 * timestamp, and Steam's campaign progress is merged into the local progress rather than written
 * over it. A Unix-seconds sync time kept in the Steam file "sync" is read at the start, passed to
 * the merge step through a static field, and rewritten at the end.
 */
using Steamworks;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

class SteamSynchronizer
{
    /// <summary>
    /// Selects the Steam file-name pattern and the local manager consulted for each kind of
    /// content.
    /// </summary>
    private enum SaveType
    {
        SCENARIO,
        SAVE,
        BLUEPRINT
    }

    /// <summary>
    /// For Steam entries filePath is the Steam file name; for local entries it is the full path.
    /// The timestamp is in seconds since 1970 UTC on both sides.
    /// </summary>
    private struct SaveInfo
    {
        public string filePath;
        public long lastModificationTimeStamp;
    }

    //If a file has never been synchronized, this tells algorithm above
    private static readonly int neverSyncedTimeStamp = -1;

    /// <summary>
    /// Seconds since 1970 UTC of the previous completed sync, or -1 when none is known; synchronize
    /// sets it before mergeFiles reads it to decide whether a local-only file is new.
    /// </summary>
    private static long lastSyncTime;

    /// <summary>
    /// Synchronization and the cleanup of preview files happen only when the Steam API has
    /// initialized.
    /// </summary>
    public static void onBoot()
    {
        if (SteamManager.Initialized)
        {
            synchronize();
            cleanup();
        }
    }

    public static void synchronize()
    {
        // Turning the debug preference off skips everything, including rewriting the sync time.
        if (!ScriptableSingleton<DebugPreferences>.Instance.enableSteamSynchronization) {
            Debug.LogWarning("Skipping Steam synchronization (disabled in debug settings).");
            return;
        }

        // The local .sync file acts only as a marker: the stored time is used only when both it
        // and the Steam copy exist. A machine without the marker is therefore treated as never
        // synced, even if Steam holds a time.
        string syncFilePath = FilePaths.getFolderPath("Saves") + "/.sync";
        if (SteamRemoteStorage.FileExists("sync") && File.Exists(syncFilePath))
        {
            int fileSize = SteamRemoteStorage.GetFileSize("sync");
            byte[] data = new byte[fileSize];
            SteamRemoteStorage.FileRead("sync", data, fileSize);
            // Reads the first 8 bytes as the Unix-seconds value written at the end of the previous
            // run.
            lastSyncTime = BitConverter.ToInt64(data, 0);
        }
        else
        {
            if (!File.Exists(syncFilePath))
            {
                // Creating the marker now lets the next run on this machine use the time stored on
                // Steam.
                File.CreateText(syncFilePath);
            }

            // With -1, every local-only file counts as newer than the last sync, and conflicting
            // files take the first-sync path in mergeFiles.
            lastSyncTime = neverSyncedTimeStamp;
        }

        // Each pair is keyed by bare file name so that Steam and local entries for the same file
        // line up in mergeFiles.
        Dictionary<string, SaveInfo> steamBlueprints = getAllSteamSaves(SaveType.BLUEPRINT);
        Dictionary<string, SaveInfo> localBlueprints = getAllLocalSaves(SaveType.BLUEPRINT);

        Dictionary<string, SaveInfo> steamSavegames = getAllSteamSaves(SaveType.SAVE);
        Dictionary<string, SaveInfo> localSavegames = getAllLocalSaves(SaveType.SAVE);

        Dictionary<string, SaveInfo> steamScenarios = getAllSteamSaves(SaveType.SCENARIO);
        Dictionary<string, SaveInfo> localScenarios = getAllLocalSaves(SaveType.SCENARIO);

        // mergeFiles builds target paths as localFolder + file, so these folder paths must end
        // with a separator.
        mergeFiles(steamBlueprints, localBlueprints, SaveType.BLUEPRINT, GameController.blueprintsPath);
        mergeFiles(steamSavegames, localSavegames, SaveType.SAVE, GameController.savegamesPath);
        mergeFiles(steamScenarios, localScenarios, SaveType.SCENARIO, GameController.scenariosPath);

        // These single files bypass the merge rules and are copied in whichever direction the
        // newer timestamp points.
        syncFile(AchievementsTracker.achievementsFilePath);
        syncCampaignProgressFile();

        // Write last sync time to steam
        TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1);
        // Stored as 8 bytes of Unix seconds, taken after all merges, so files modified during
        // later play count as new on the next run.
        byte[] data2 = BitConverter.GetBytes((long)ts.TotalSeconds);
        SteamRemoteStorage.FileWrite("sync", data2, data2.Length);
    }

    private static void syncCampaignProgressFile()
    {
        // Passing a separate target means a newer Steam copy lands in the _backup file instead of
        // replacing local progress.
        string fileNameBackup = CampaignProgress.campaignProgressFilePath + "_backup";
        syncFile(CampaignProgress.campaignProgressFilePath, fileNameBackup);

        // The backup appears when Steam's copy was newer; its progress is merged into the live
        // instance and the temporary file is removed.
        if (File.Exists(fileNameBackup))
        {
            CampaignProgress progressFromOtherSource = new CampaignProgress(fileNameBackup);
            CampaignProgress.Instance.mergeProgressFromFile(progressFromOtherSource);

            File.Delete(fileNameBackup);
        }
    }

    private static void syncFile(string fromFilePath, string toFilePath = null)
    {
        if (toFilePath == null)
        {
            toFilePath = fromFilePath;
        }

        // The Steam name is the bare file name of the source, even when the local write goes to a
        // different path.
        string steamPath = System.IO.Path.GetFileName(fromFilePath);
        // Zero when Steam lacks the file, so any existing local file wins and is uploaded.
        long steamTimeStamp = 0;
        if (SteamRemoteStorage.FileExists(steamPath))
        {
            steamTimeStamp = SteamRemoteStorage.GetFileTimestamp(steamPath);
        }

        TimeSpan ts = File.GetLastWriteTimeUtc(fromFilePath) - new DateTime(1970, 1, 1);
        TimeSpan ts2 = File.GetCreationTimeUtc(fromFilePath) - new DateTime(1970, 1, 1);
        // Takes the later of write and creation time in seconds since 1970 UTC, as
        // getSaveInfoForFile does; written at 5000 and created at 6000 gives 6000. .NET reports
        // 1601 for a missing file, which gives a negative value, so a Steam copy is pulled if one
        // exists.
        long localTimeStamp = (long) Math.Max(ts.TotalSeconds, ts2.TotalSeconds);

        // Ties favor the local copy, which is uploaded.
        if (localTimeStamp >= steamTimeStamp)
        {
            writeToSteam(steamPath, readFromLocal(fromFilePath));
        }
        else
        {
            writeToLocal(toFilePath, readFromSteam(steamPath));
        }
    }

    private static Dictionary<string, SaveInfo> getAllSteamSaves(SaveType type)
    {
        Dictionary<string, SaveInfo> steamSaves = new Dictionary<string, SaveInfo>();
        string regex;
        switch (type)
        {
            case SaveType.BLUEPRINT:
                regex = ".*\\.png";
                break;
            case SaveType.SAVE:
                regex = ".*\\.(txt|park)";
                break;
            case SaveType.SCENARIO:
                regex = ".*\\.scenario";
                break;
            default:
                return steamSaves;
        }

        // Walks every file in Steam remote storage by index; names starting with previewfile_ are
        // skipped for all types.
        for (int i = 0; i < SteamRemoteStorage.GetFileCount(); i++)
        {
            int fileSize;
            string path = SteamRemoteStorage.GetFileNameAndSize(i, out fileSize);
            var timeStamp = SteamRemoteStorage.GetFileTimestamp(path);

            if (Regex.IsMatch(path, regex) && !path.StartsWith("previewfile_"))
            {
                steamSaves.Add(path, new SaveInfo
                {
                    filePath = path,
                    lastModificationTimeStamp = timeStamp
                });
            }
        }
        return steamSaves;
    }

    private static Dictionary<string, SaveInfo> getAllLocalSaves(SaveType type)
    {
        Dictionary<string, SaveInfo> localSaves = new Dictionary<string, SaveInfo>();

        IEnumerable<KeyValuePair<string, SaveInfo>> type_saves;
        switch (type)
        {
            case SaveType.BLUEPRINT:
                // The cache is refreshed first so that files added since the last listing are
                // included.
                BlueprintManager.Instance.updateCache();
                // Only user-created items are synced; items with any other content source are left
                // out.
                type_saves =
                    from b in BlueprintManager.Instance.getAllBlueprints()
                    where (b.contentSource == AbstractGameContent.ContentSource.USER_CREATED)
                    select new KeyValuePair<string, SaveInfo>(System.IO.Path.GetFileName(b.path), getSaveInfoForFile(b.path));
                break;

            case SaveType.SCENARIO:
                SavegameManager.Scenarios.updateCache();
                type_saves =
                    from s in SavegameManager.Scenarios.getFiles()
                    where (s.contentSource == AbstractGameContent.ContentSource.USER_CREATED)
                    select new KeyValuePair<string, SaveInfo>(System.IO.Path.GetFileName(s.path), getSaveInfoForFile(s.path));
                break;

            case SaveType.SAVE:
                SavegameManager.Savegames.updateCache();
                type_saves =
                    from s in SavegameManager.Savegames.getFiles()
                    where (s.contentSource == AbstractGameContent.ContentSource.USER_CREATED)
                    select new KeyValuePair<string, SaveInfo>(System.IO.Path.GetFileName(s.path), getSaveInfoForFile(s.path));
                break;

            default:
                return localSaves;
        }

        foreach (var kvp in type_saves)
        {
            // If two files share a bare file name, the first one listed is kept.
            if (!localSaves.ContainsKey(kvp.Key))
            {
                localSaves.Add(kvp.Key, kvp.Value);
            }
        }

        return localSaves;
    }

    private static SaveInfo getSaveInfoForFile(string filePath)
    {
        TimeSpan ts = File.GetLastWriteTimeUtc(filePath) - new DateTime(1970, 1, 1);
        TimeSpan ts2 = File.GetCreationTimeUtc(filePath) - new DateTime(1970, 1, 1);

        SaveInfo saveInfo = new SaveInfo();
        saveInfo.filePath = filePath;
        // Uses the later of last-write and creation time, so a file copied in with an old write
        // time still counts as recent.
        saveInfo.lastModificationTimeStamp = (long) Math.Max(ts.TotalSeconds, ts2.TotalSeconds);

        return saveInfo;
    }

    private static void mergeFiles(
            Dictionary<string, SaveInfo> steamFiles,
            Dictionary<string, SaveInfo> localFiles,
            SaveType saveType,
            string localFolder)
    {
        // Union of the names from both sides, each handled once.
        List<string> allFileNames = steamFiles.Keys.Concat(localFiles.Keys).Distinct().ToList();

        foreach (string file in allFileNames)
        {
            // A Steam-only file is always downloaded, whatever its timestamp.
            if (steamFiles.ContainsKey(file) && !localFiles.ContainsKey(file)) //If the file isn't in local, copy it from steam
            {
                writeToLocal(localFolder + file, readFromSteam(file));
            }
            else if (!steamFiles.ContainsKey(file) && localFiles.ContainsKey(file)) //If the file isn't in steam, copy it from local
            {
                // Example with lastSyncTime 1000: a local file at 1100 is uploaded, while one at
                // 900 stays local only. After a first sync (-1), every such file is uploaded.
                byte[] bytes = readFromLocal(localFiles[file].filePath);

                //Only copy if the blueprint is new (has been modified after the last sync) -> Otherwise we just keep it local to avoid having it come back
                if (localFiles[file].lastModificationTimeStamp > lastSyncTime)
                {
                    writeToSteam(file, bytes);
                }
                else
                {
                    //We just do nothing here.
                    //We keep the files local to avoid it being re-copied later.
                    //We want the players to still be able to access this file.
                }
            }
            else  //... else we need to resolve conflicts
            {
                // Equal timestamps end the comparison without reading either file.
                if (steamFiles[file].lastModificationTimeStamp == localFiles[file].lastModificationTimeStamp)
                {
                    //Nothing to do, the file is up to date.
                    continue;
                }

                byte[] steamData = readFromSteam(steamFiles[file].filePath);
                byte[] localData = readFromLocal(localFiles[file].filePath);

                //Check if files need to be merged
                bool filesEqual = true;

                //If they have different size
                if (steamData.Length != localData.Length)
                {
                    filesEqual = false;
                }
                else //same size...
                {
                    //compare the first X bytes for differences
                    for (int i = 0; i < Math.Min(Math.Min(steamData.Length, localData.Length), 500); i++)
                    {
                        // Only the first 500 bytes are compared, so same-size files that differ
                        // only beyond that point count as equal and are left alone.
                        if (steamData[i] != localData[i])
                        {
                            filesEqual = false;
                            break;
                        }
                    }
                }

                //If files equal, nothing to do
                if (filesEqual)
                {
                    continue;
                }

                //filesEqual == false

                //If never synchronized with steam
                if (lastSyncTime == neverSyncedTimeStamp)
                {
                    //Local file will be overwritten.
                    //Save local file as "backup-{name}".
                    writeToLocal(localFolder + file, steamData);
                    // The backup is also uploaded, so it reaches other machines and is handled
                    // like any other file on later runs.
                    writeToLocal(localFolder + "backup-" + file, localData);
                    writeToSteam("backup-" + file, localData);
                    continue;
                }

                //Create headers
                SavegameDeserializer localHeader, steamHeader;
                // Blueprints are parsed with BlueprintHeader, savegames and scenarios with
                // SavegameHeader; a null result marks a side that could not be parsed.
                if (saveType == SaveType.BLUEPRINT)
                {
                    localHeader = BlueprintHeader.tryDeserialize(localData);
                    steamHeader = BlueprintHeader.tryDeserialize(steamData);
                }
                else
                {
                    localHeader = SavegameHeader.tryDeserialize(localData);
                    steamHeader = SavegameHeader.tryDeserialize(steamData);
                }

                //If something terrible went wrong, something probably failed -> Just keep going
                if (steamHeader == null && localHeader == null)
                {
                    // Neither side parses, so both copies are left as they are.
                    continue;
                }

                //If one of the headers could not be deserialized, that file is probably broken -> overwrite it with the other one
                if (steamHeader == null)
                {
                    writeToSteam(file, localData);
                    continue;
                }
                if (localHeader == null)
                {
                    writeToLocal(localFolder + file, steamData);
                    continue;
                }

                //Compare timestamp
                if (steamHeader.serializationContext.header.date > localHeader.serializationContext.header.date)
                {
                    // The newer header date wins; equal dates leave both copies unchanged even
                    // though their bytes differ.
                    writeToLocal(localFolder + file, steamData);
                }

                if (steamHeader.serializationContext.header.date < localHeader.serializationContext.header.date)
                {
                    writeToSteam(file, localData);
                }
            }
        }
    }

    /// <summary>
    /// Logs the deletion before performing it; any exception is logged rather than thrown.
    /// </summary>
    private static void deleteLocal(string path)
    {
        //Log this
        try
        {
            SaveLog.Write(SaveLog.Initiator.STEAM, SaveLog.Action.DELETE, path);
            File.Delete(path);
        }
        catch (System.Exception e)
        {
            Debug.LogError(e);
        }
    }

    /// <summary>
    /// A null array, which the readers return for a missing source, leaves the target untouched.
    /// Write errors are logged, not thrown.
    /// </summary>
    private static void writeToLocal(string path, byte[] bytes)
    {
        if (bytes == null)
        {
            return;
        }

        //Log this
        try
        {
            SaveLog.Write(SaveLog.Initiator.STEAM, SaveLog.Action.WRITE, path);
            File.WriteAllBytes(path, bytes);
        }
        catch (System.Exception e)
        {
            Debug.LogError(e);
        }
    }

    /// <summary>
    /// Skips null data like writeToLocal, but writes no save-log entry.
    /// </summary>
    private static void writeToSteam(string path, byte[] bytes)
    {
        if (bytes == null)
        {
            return;
        }
        SteamRemoteStorage.FileWrite(path, bytes, bytes.Length);
    }

    /// <summary>
    /// Returns null when the file does not exist, which the write helpers treat as nothing to copy.
    /// </summary>
    private static byte[] readFromLocal(string filePath)
    {
        if (File.Exists(filePath))
        {
            return File.ReadAllBytes(filePath);
        }
        return null;
    }

    /// <summary>
    /// Reads the whole file into a buffer sized by Steam's reported size, or returns null when
    /// Steam lacks the file.
    /// </summary>
    private static byte[] readFromSteam(string file)
    {
        if (SteamRemoteStorage.FileExists(file))
        {
            int fileSize = SteamRemoteStorage.GetFileSize(file);
            byte[] data = new byte[fileSize];
            SteamRemoteStorage.FileRead(file, data, fileSize);
            return data;
        }
        return null;
    }

    private static void cleanup()
    {
        // Deletes local blueprint files prefixed previewfile_, the same prefix the Steam listing
        // ignores.
        foreach (string file in Directory.GetFiles(GameController.blueprintsPath).Where(f => System.IO.Path.GetFileName(f).StartsWith("previewfile_")))
        {
            File.Delete(file);
        }
    }
}
