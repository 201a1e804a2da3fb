using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Keeps the list of known blueprint files (built-in, user created and installed from content providers) with their
/// headers, the way SavegameManager does for savegames.
/// </summary>
public class BlueprintManager
{
    public delegate void OnBlueprintChangedHandler(BlueprintFile blueprintFile, bool deleted);

    /// <summary>
    /// Blueprints are PNG images. Extensions are matched case-insensitively through ToLower.
    /// </summary>
    private const string fileExtension = ".png";

    private static BlueprintManager __instance;

    private bool loadedBuiltInFiles;

    private readonly Dictionary<string, BlueprintFile> fileAssoc = new Dictionary<string, BlueprintFile>();

    private readonly List<BlueprintFile> files = new List<BlueprintFile>();

    public static BlueprintManager Instance
    {
        get
        {
            if (__instance == null)
            {
                __instance = new BlueprintManager();
            }

            return __instance;
        }
    }

    public event OnBlueprintChangedHandler OnBlueprintChanged;

    private static string builtInPath
    {
        get { return System.IO.Path.Combine(Application.streamingAssetsPath, "Blueprints"); }
    }

    /// <summary>
    /// Registers the built-in and the user's blueprints and forgets those that are no longer on disk.
    /// </summary>
    public void updateCache()
    {
        // Built-in blueprints are scanned once per manager; the user folder is scanned on every
        // call.
        if (!loadedBuiltInFiles)
        {
            if (Directory.Exists(builtInPath))
            {
                foreach (string filePath in getBlueprintPaths(builtInPath))
                {
                    registerFile(filePath, AbstractGameContent.ContentSource.BUILT_IN);
                }
            }

            loadedBuiltInFiles = true;
        }

        foreach (string filePath in getBlueprintPaths(GameController.blueprintsPath))
        {
            registerFile(filePath, AbstractGameContent.ContentSource.USER_CREATED);
        }

        // Iterates over a copy because unregisterFile removes from fileAssoc.
        foreach (string path in fileAssoc.Keys.ToList())
        {
            if (!File.Exists(path))
            {
                unregisterFile(path);
            }
        }
    }

    private static IEnumerable<string> getBlueprintPaths(string folder)
    {
        return from file in Directory.GetFiles(folder, "*.*", SearchOption.AllDirectories)
            where file.ToLower().EndsWith(fileExtension)
            select file;
    }

    public IList<BlueprintFile> getAllBlueprints()
    {
        return files.AsReadOnly();
    }

    /// <summary>
    /// The blueprints that contain an object made from the prefab with the given reference name.
    /// </summary>
    public IList<BlueprintFile> getBlueprintsFor(string referenceName)
    {
        return files.Where(file => file.blueprintHeader.getAllTypes().Contains(referenceName)).ToList();
    }

    /// <summary>
    /// Adds a blueprint to the registry or updates the info about it if the file was modified since it was last read.
    /// Returns null if the file is no valid blueprint.
    /// </summary>
    public BlueprintFile registerFile(string filePath, AbstractGameContent.ContentSource contentSource)
    {
        FileInfo fileInfo = new FileInfo(filePath);

        // Empty or missing files are rejected before entering the cache.
        if (!fileInfo.Exists || fileInfo.Length <= 0)
        {
            return null;
        }

        BlueprintFile blueprintFile;

        if (fileAssoc.TryGetValue(filePath, out blueprintFile))
        {
            // the file in the cache is the same as the file on disk
            if (fileInfo.Length == blueprintFile.diskSize && fileInfo.LastWriteTime.CompareTo(blueprintFile.writeTime) == 0)
            {
                return blueprintFile.isValidFile ? blueprintFile : null;
            }
        }
        else
        {
            blueprintFile = new BlueprintFile
            {
                path = filePath,
                contentSource = contentSource
            };
            fileAssoc.Add(filePath, blueprintFile);
        }

        blueprintFile.diskSize = fileInfo.Length;
        blueprintFile.writeTime = fileInfo.LastWriteTime;
        // Stays invalid unless the header reads below. A file that fails stays in fileAssoc but is
        // taken out of files, so it is not reread until it changes on disk.
        blueprintFile.isValidFile = false;

        // The file changed, so the cached image is dropped.
        blueprintFile.unloadPreviewImage();

        // The using block disposes the deserializer. Only the header is kept.
        using (SavegameDeserializer deserializer = BlueprintHeader.tryDeserialize(filePath))
        {
            if (deserializer == null)
            {
                files.Remove(blueprintFile);
                return null;
            }

            blueprintFile.blueprintHeader = deserializer.serializationContext.header as BlueprintHeader;
        }

        blueprintFile.isValidFile = true;

        // files holds each blueprint once.
        if (!files.Contains(blueprintFile))
        {
            files.Add(blueprintFile);
        }

        // Fires for every new or changed valid file, not for unchanged ones.
        if (OnBlueprintChanged != null)
        {
            OnBlueprintChanged(blueprintFile, false);
        }

        return blueprintFile;
    }

    /// <summary>
    /// Unregisters a blueprint from the cache. Does not delete it from disk.
    /// </summary>
    public void unregisterFile(string filePath)
    {
        BlueprintFile blueprintFile;
        if (fileAssoc.TryGetValue(filePath, out blueprintFile))
        {
            unregisterFile(blueprintFile);
        }
    }

    /// <summary>
    /// Unregisters a blueprint from the cache. Does not delete it from disk.
    /// </summary>
    public void unregisterFile(BlueprintFile blueprintFile)
    {
        files.Remove(blueprintFile);

        if (blueprintFile.path != null)
        {
            fileAssoc.Remove(blueprintFile.path);
        }

        blueprintFile.unloadPreviewImage();

        if (OnBlueprintChanged != null)
        {
            OnBlueprintChanged(blueprintFile, true);
        }
    }
}
