using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using Steamworks;
using UnityEngine;

/// <summary>
/// Finds the mods (in the mods folder and those the content providers install), loads their assemblies and
/// turns on the ones the player wants on, unless all mods are disabled in the settings.
/// A mod is a folder with one or more assemblies; each class in them that implements IMod is created once.
/// </summary>
public class ModManager
{
    public class ModEntry : AbstractGameContent
    {
        [NonSerialized] private Texture2D previewImage;

        public IMod mod { get; private set; }

        /// <summary>Whether the mod is running now.</summary>
        public bool isEnabled { get; private set; }

        public ModEntry(IMod mod, string path, ContentSource contentSource)
        {
            this.mod = mod;
            this.path = path;
            this.contentSource = contentSource;
            isValidFile = true;
        }

        /// <summary>Whether the player wants the mod on; remembered across sessions in the mod settings.</summary>
        public bool isActive()
        {
            // For a mod not seen before, this also adds a settings entry.
            return Instance.getModSettings(mod.Identifier).active;
        }

        public void setActive(bool active)
        {
            Instance.getModSettings(mod.Identifier).active = active;
            // The wanted state is written to disk on every change.
            Instance.saveModSettings();

            // With all mods disabled, the wish is saved but the mod is not started. Turning a mod
            // off always stops it.
            if (active && !Settings.Instance.disableAllMods)
            {
                enable();
            }
            else if (!active)
            {
                disable();
            }
        }

        public void enable()
        {
            if (isEnabled)
            {
                return;
            }

            // what the mod registers while it is turned on belongs to it
            ScriptableSingleton<AssetManager>.Instance.modContext = this;
            ScriptableSingleton<InputManager>.Instance.modContext = this;
            try
            {
                mod.onEnabled();
                // isEnabled is set only if onEnabled returns, so a throwing mod stays off and is
                // tried again on the next enable.
                isEnabled = true;
            }
            catch (Exception e)
            {
                Debug.LogError("Couldn't enable mod " + mod.Name + " (" + mod.Identifier + "): " + e);
            }
            finally
            {
                // The context is cleared even on failure, so later registrations are not credited
                // to this mod.
                ScriptableSingleton<AssetManager>.Instance.modContext = null;
                ScriptableSingleton<InputManager>.Instance.modContext = null;
            }
        }

        public void disable()
        {
            if (!isEnabled)
            {
                return;
            }

            // This is cleared before onDisabled, so a mod that throws still counts as off.
            isEnabled = false;
            try
            {
                mod.onDisabled();
            }
            catch (Exception e)
            {
                Debug.LogError("Couldn't disable mod " + mod.Name + " (" + mod.Identifier + "): " + e);
            }
        }

        public override void onShare(IContentProvider contentProvider, ulong id)
        {
        }

        public override ulong getId(IContentProvider contentProvider)
        {
            if (contentProvider is SteamWorkshopContentProvider)
            {
                // Only Steam Workshop content has an id. Other providers return 0, which hasId
                // treats as none.
                return (ulong)getContentProviderData(contentProvider).get<PublishedFileId_t>(SteamWorkshopContentProvider.contentProviderDataPublishedFileID);
            }
            return 0;
        }

        public override bool hasId(IContentProvider contentProvider)
        {
            return getId(contentProvider) != 0;
        }

        // the preview.png beside the mod's assemblies, if there is one
        public override Texture2D getPreviewImage()
        {
            // Only a successful load is cached, so a missing or unreadable image is tried again on
            // every call.
            if (previewImage == null)
            {
                string previewPath = System.IO.Path.Combine(getFolder(path), "preview.png");
                if (File.Exists(previewPath))
                {
                    Texture2D texture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
                    if (texture.LoadImage(File.ReadAllBytes(previewPath)))
                    {
                        previewImage = texture;
                    }
                    else
                    {
                        // A texture that failed to load is destroyed so it is not kept alive.
                        UnityEngine.Object.Destroy(texture);
                    }
                }
            }
            return previewImage;
        }

        public override string getName()
        {
            return mod.Name;
        }

        public override string getDescription()
        {
            return mod.Description;
        }
    }

    private static ModManager instance;

    private readonly List<ModEntry> modEntries = new List<ModEntry>();
    private bool modsLoaded;

    // the settings of each mod by its identifier, read from the mod settings file the first time they are asked for
    private Dictionary<string, ModSettings> modSettings;

    public static ModManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new ModManager();
            }
            return instance;
        }
    }

    public static string modsPath
    {
        get { return FilePaths.getFolderPath("Mods"); }
    }

    private static string modSettingsFilePath
    {
        get { return FilePaths.getFolderPath("modsettings.json"); }
    }

    /// <summary>
    /// The settings of the mod with the identifier; a mod not seen before is on.
    /// </summary>
    private ModSettings getModSettings(string identifier)
    {
        if (modSettings == null)
        {
            loadModSettings();
        }

        ModSettings settings;
        // An unseen identifier gets default settings stored, so the next save writes them.
        if (!modSettings.TryGetValue(identifier, out settings))
        {
            settings = new ModSettings();
            modSettings[identifier] = settings;
        }
        return settings;
    }

    private void loadModSettings()
    {
        modSettings = new Dictionary<string, ModSettings>();
        // A missing file leaves the dictionary empty. A file that fails part way keeps the entries
        // read before the error. Values that are not objects are skipped.
        if (!File.Exists(modSettingsFilePath))
        {
            return;
        }

        try
        {
            Dictionary<string, object> values = MiniJSON.Json.Deserialize(File.ReadAllText(modSettingsFilePath)) as Dictionary<string, object>;
            if (values == null)
            {
                return;
            }

            SerializationContext context = new SerializationContext(SerializationContext.Context.Savegame);
            foreach (KeyValuePair<string, object> entry in values)
            {
                Dictionary<string, object> settingsValues = entry.Value as Dictionary<string, object>;
                if (settingsValues != null)
                {
                    ModSettings settings = new ModSettings();
                    Serializer.deserialize(context, settings, settingsValues);
                    modSettings[entry.Key] = settings;
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Couldn't load mod settings file! " + e);
        }
    }

    private void saveModSettings()
    {
        // If the settings were never read, there is nothing to write.
        if (modSettings == null)
        {
            return;
        }

        try
        {
            SerializationContext context = new SerializationContext(SerializationContext.Context.Savegame);
            Dictionary<string, object> values = new Dictionary<string, object>();
            foreach (KeyValuePair<string, ModSettings> entry in modSettings)
            {
                values[entry.Key] = Serializer.serialize(context, entry.Value);
            }
            // The folder is created so the first save succeeds.
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(modSettingsFilePath));
            File.WriteAllText(modSettingsFilePath, MiniJSON.Json.Serialize(values));
        }
        catch (Exception e)
        {
            Debug.LogError("Couldn't save mod settings file! " + e);
        }
    }

    /// <summary>
    /// Registers every mod in the mods folder, once per run of the game.
    /// </summary>
    public void loadMods()
    {
        if (modsLoaded)
        {
            return;
        }
        // The flag is set before the folder check, so a mods folder created later is not scanned
        // by this method.
        modsLoaded = true;

        if (!Directory.Exists(modsPath))
        {
            return;
        }

        foreach (string modFolder in Directory.GetDirectories(modsPath))
        {
            registerMod(modFolder, AbstractGameContent.ContentSource.USER_CREATED);
        }
    }

    /// <summary>
    /// Loads the mod at path (its folder, one of its assemblies or its asset project file) and turns it on if the
    /// player wants it on. Returns its entry, or null if path holds no mod.
    /// </summary>
    public ModEntry registerMod(string path, AbstractGameContent.ContentSource contentSource)
    {
        // Matching is by exact path string, so the same mod reached by its folder and by its
        // assembly path registers twice.
        foreach (ModEntry modEntry in modEntries)
        {
            if (modEntry.path == path)
            {
                return modEntry;
            }
        }

        string[] assemblyPaths;
        // A single assembly loads only that file. Otherwise every top-level .dll in the folder is
        // loaded. A missing folder yields no assemblies and a null result.
        if (path.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) && File.Exists(path))
        {
            assemblyPaths = new string[] { path };
        }
        else
        {
            string folder = getFolder(path);
            assemblyPaths = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.dll") : new string[0];
        }

        ModEntry entry = null;
        foreach (string assemblyPath in assemblyPaths)
        {
            foreach (IMod mod in createMods(assemblyPath))
            {
                ModEntry modEntry = new ModEntry(mod, path, contentSource);
                modEntries.Add(modEntry);
                // Each mod found is turned on right away if the player wants it and mods are not
                // all disabled.
                if (modEntry.isActive() && !Settings.Instance.disableAllMods)
                {
                    modEntry.enable();
                }

                // Every mod under the path gets an entry, but only the first is returned.
                if (entry == null)
                {
                    entry = modEntry;
                }
            }
        }

        return entry;
    }

    private static List<IMod> createMods(string assemblyPath)
    {
        List<IMod> mods = new List<IMod>();
        try
        {
            Assembly assembly = Assembly.LoadFrom(assemblyPath);
            foreach (Type type in assembly.GetTypes())
            {
                // Only concrete types with a public parameterless constructor are created.
                if (typeof(IMod).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface && type.GetConstructor(Type.EmptyTypes) != null)
                {
                    mods.Add((IMod)Activator.CreateInstance(type));
                }
            }
        }
        catch (Exception e)
        {
            // On a load or constructor error, the mods created before it are still returned.
            Debug.LogError("Couldn't load mod assembly " + assemblyPath + ": " + e);
        }
        return mods;
    }

    private static string getFolder(string path)
    {
        // A folder is used as is; for a file, its containing folder is used.
        return Directory.Exists(path) ? path : System.IO.Path.GetDirectoryName(path);
    }

    public void removeMod(ModEntry modEntry)
    {
        // The mod is stopped before it is dropped; its saved settings stay.
        modEntry.disable();
        modEntries.Remove(modEntry);
    }

    public ReadOnlyCollection<ModEntry> getModEntries()
    {
        return modEntries.AsReadOnly();
    }

    /// <summary>
    /// All mods off, as when the player disables all mods in the settings.
    /// </summary>
    public void triggerDisable()
    {
        foreach (ModEntry modEntry in modEntries)
        {
            modEntry.disable();
        }
    }

    /// <summary>
    /// The mods the player wants on are turned on again.
    /// </summary>
    public void triggerEnable()
    {
        foreach (ModEntry modEntry in modEntries)
        {
            // This does not check disableAllMods itself.
            if (modEntry.isActive())
            {
                modEntry.enable();
            }
        }
    }
}
