/*
 * Caches SavegameFile entries for four lazily created managers (savegames, scenarios, build
 * challenges, campaign), each scanning a built-in folder once and, where it has one, a user folder
 * on every load. Files are keyed by path; registerFile reads a header only when the file's size or
 * write time changed and adds valid files to the list returned by getFiles. updateCache loads
 * synchronously, removes entries whose files vanished, then raises OnUpdateCache, which for
 * Scenarios adds completed campaign scenarios once. OnSavegameChanged fires for every registration
 * and every removal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class SavegameManager
{
    public delegate void OnSavegameChangedHandler(SavegameFile savegameFile, bool deleted);

    public delegate void OnUpdateCacheHandler();

    private static SavegameManager __savegamesInstance;
    private static SavegameManager __scenariosInstance;
    private static SavegameManager __buildChallengesInstance;

    private static SavegameManager __campaignInstance;

    /// <summary>
    /// Set after the first built-in scan; built-in files are not scanned again.
    /// </summary>
    private bool loadedBuiltInFiles;

    /// <summary>
    /// Guards addFinishedCampaignScenarios so it runs once per manager.
    /// </summary>
    private bool addedFinishedCampaignScenarios;

    private readonly string userPath;

    private readonly string builtInPath;

    public static SavegameManager Savegames
    {
        get
        {
            return __savegamesInstance ??
                   (__savegamesInstance = new SavegameManager(SavegameFile.SavegameType.SAVEGAME,
                       GameController.savegamesPath,
                       GameController.builtInSavegamesPath,
                       ".park",
                       ".txt"));
        }
    }

    public static SavegameManager Scenarios
    {
        get
        {
            if (__scenariosInstance != null) return __scenariosInstance;

            __scenariosInstance = new SavegameManager(SavegameFile.SavegameType.SCENARIO,
                GameController.scenariosPath,
                GameController.builtInScenariosPath,
                ".scenario");

            // Hooked only when the instance is first created, so it is subscribed once.
            __scenariosInstance.OnUpdateCache += __scenariosInstance.addFinishedCampaignScenarios;

            return __scenariosInstance;
        }
    }

    public static SavegameManager BuildChallenges
    {
        get
        {
            // Build challenges and the campaign have no user folder, so only built-in files are
            // scanned.
            return __buildChallengesInstance ??
                   (__buildChallengesInstance = new SavegameManager(SavegameFile.SavegameType.SCENARIO,
                       null,
                       GameController.builtInBuildChallengesPath,
                       ".scenario"));
        }
    }

    public static SavegameManager Campaign
    {
        get
        {
            return __campaignInstance ??
                   (__campaignInstance = new SavegameManager(SavegameFile.SavegameType.SCENARIO,
                       null,
                       GameController.builtInCampaignPath,
                       ".scenario"));
        }
    }

    private SavegameManager(SavegameFile.SavegameType type, string userPath, string builtInPath,
        params string[] acceptedExtensions)
    {
        this.type = type;
        this.userPath = userPath;
        this.builtInPath = builtInPath;
        this.acceptedExtensions = acceptedExtensions;
    }

    public SavegameFile.SavegameType type { get; private set; }

    public string[] acceptedExtensions { get; private set; }

    public string fileExtension
    {
        // The first accepted extension, e.g. ".park" for Savegames, although ".txt" files are
        // accepted too.
        get { return acceptedExtensions[0]; }
    }

    public static SavegameManager getManager(SavegameFile.SavegameType type)
    {
        // Any type other than SAVEGAME maps to Scenarios, never to BuildChallenges or Campaign.
        return type == SavegameFile.SavegameType.SAVEGAME ? Savegames : Scenarios;
    }

    public event OnSavegameChangedHandler OnSavegameChanged;

    public event OnUpdateCacheHandler OnUpdateCache;

    public void updateCache()
    {
        float time = Time.realtimeSinceStartup;

        // Drains the coroutine in one go, so the whole scan runs synchronously in this call.
        IEnumerator enumerator = loadFilesAsync();
        while (enumerator.MoveNext())
        {
        }

        //clean up files that were removed but still in cache
        var paths = fileAssoc.Keys.ToList();

        foreach (var path in paths)
        {
            if (!File.Exists(path))
            {
                unregisterFile(path);
            }
        }

        if (OnUpdateCache != null)
        {
            // Runs after the cleanup, so listeners see the final cache.
            OnUpdateCache();
        }

        Debug.Log("Updated savegame cache in " + (Time.realtimeSinceStartup - time) * 1000f);
    }

    /* Note: For users of this method it's not obvious that it adds files to the cache, so therefore factoring it out, to prevent accidental multiple adds of the same file. */

    private void addFinishedCampaignScenarios()
    {
        if (!addedFinishedCampaignScenarios)
        {
            // The campaign cache is filled first so its headers are available for the completion
            // check.
            Campaign.updateCache();

            foreach (var scenario in Campaign.getFiles())
            {
                if (CampaignProgress.Instance.isScenarioCompleted(scenario.savegameHeader.scenario.guid))
                {
                    // Completed campaign scenarios are registered as BUILT_IN in this scenario
                    // cache, and updateCache keeps them while their files exist.
                    registerFile(scenario.path, AbstractGameContent.ContentSource.BUILT_IN);
                }
            }

            addedFinishedCampaignScenarios = true;
        }
    }

    /// <summary>
    /// Every path tried so far, including files whose header failed to load.
    /// </summary>
    private Dictionary<string, SavegameFile> fileAssoc = new Dictionary<string, SavegameFile>();

    /// <summary>
    /// Only files that loaded as valid, in registration order.
    /// </summary>
    private List<SavegameFile> files = new List<SavegameFile>();


    public IEnumerator loadFilesAsync()
    {
        if (!loadedBuiltInFiles)
        {
            if (builtInPath != null)
            {
                // Extensions are matched against the lowercased path, so "A.PARK" matches ".park".
                var filteredBuiltInFiles = from file in Directory.GetFiles(builtInPath, "*.*", SearchOption.AllDirectories) where acceptedExtensions.Any(ext => file.ToLower().EndsWith(ext)) select file;

                foreach (var filePath in filteredBuiltInFiles)
                {
                    registerFile(filePath, AbstractGameContent.ContentSource.BUILT_IN);
                    // Yields after each file so a caller can spread the scan over frames.
                    yield return null;
                }
            }

            loadedBuiltInFiles = true;
        }

        if (userPath != null)
        {
            // The user folder is scanned on every call, and unchanged files are answered from the
            // cache.
            var filteredFiles = from file in Directory.GetFiles(userPath, "*.*", SearchOption.AllDirectories) where acceptedExtensions.Any(ext => file.ToLower().EndsWith(ext)) select file;

            foreach (string filePath in filteredFiles)
            {
                registerFile(filePath, AbstractGameContent.ContentSource.USER_CREATED);
                yield return null;
            }
        }
    }

    /// <summary>
    /// lists all registered files
    /// </summary>
    public IList<SavegameFile> getFiles()
    {
        return files.AsReadOnly();
    }

    /// <summary>
    /// Adds a new file to the registry or updates the info about it if the file was modified since last load.
    /// </summary>
    public SavegameFile registerFile(string filePath, AbstractGameContent.ContentSource contentSource)
    {
        FileInfo fileInfo = new FileInfo(filePath);

        //savegame is 0 bytes
        if (fileInfo.Length <= 0)
        {
            return null;
        }

        SavegameFile savegameFile = null;

        if (fileAssoc.TryGetValue(filePath, out savegameFile))
        {
            //the file in the cache is the same as the file on disk
            if (fileInfo.Length == savegameFile.diskSize && fileInfo.LastWriteTime.CompareTo(savegameFile.writeTime) == 0)
            {
                if (!savegameFile.isValidFile)
                {
                    return null;
                }
                return savegameFile;
            }
        }
        else
        {
            savegameFile = new SavegameFile
            {
                path = filePath,
                contentSource = contentSource
            };
            fileAssoc.Add(filePath, savegameFile);
        }

        // Size and write time are recorded before the header is read, so they are kept even when
        // loading fails below.
        savegameFile.diskSize = fileInfo.Length;
        savegameFile.writeTime = fileInfo.LastWriteTime;

        // The old preview is dropped because the header and screenshot may have changed.
        savegameFile.unloadPreviewImage();

        using (var savegameDeserializer = SavegameHeader.tryDeserialize(filePath))
        {
            if (savegameDeserializer == null)
            {
                return null;
            }

            var loadedHeader = savegameDeserializer.serializationContext.header as SavegameHeader;

            if (loadedHeader == null)
            {
                return null;
            }

            // The scenario managers accept only headers marked as scenarios, while the savegame
            // manager accepts either kind.
            if (type == SavegameFile.SavegameType.SCENARIO && !loadedHeader.isScenario)
            {
                return null;
            }

            savegameFile.savegameHeader = loadedHeader;
        }

        savegameFile.isValidFile = true;

        // Guards against listing a file twice when an entry is refreshed.
        if (!files.Contains(savegameFile))
        {
            files.Add(savegameFile);
        }

        if (OnSavegameChanged != null)
        {
            OnSavegameChanged(savegameFile, false);
        }
        return savegameFile;
    }

    /// <summary>
    /// Unregisters a saved file from the cache. Does not delete it from disk.
    /// </summary>
    public void unregisterFile(string filePath)
    {
        // Unknown paths are ignored and raise no event.
        if (fileAssoc.ContainsKey(filePath))
        {
            unregisterFile(fileAssoc[filePath]);
        }
    }

    /// <summary>
    /// Unregisters a saved file from the cache. Does not delete it from disk.
    /// </summary>
    public void unregisterFile(SavegameFile savegameFile)
    {
        // The event below fires even if the file was not in the cache.
        files.Remove(savegameFile);
        fileAssoc.Remove(savegameFile.path);

        if (OnSavegameChanged != null)
        {
            OnSavegameChanged(savegameFile, true);
        }
    }

    /// <summary>
    /// gets a file for the given path
    /// </summary>
    public SavegameFile getSavegameAtPath(string path)
    {
        // Returns entries whose header failed to load as well, since fileAssoc keeps them.
        return fileAssoc.ContainsKey(path) ? fileAssoc[path] : null;
    }
}
