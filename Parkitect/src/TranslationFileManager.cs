using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using NGettext;
using NGettext.Loaders;
using UnityEngine;

/// <summary>
/// Reads the translation files of the languages, one folder per locale ISO code:
///   StreamingAssets/Translations/[locale]/parkitect.mo           the translated texts (gettext catalog)
///   StreamingAssets/Translations/[locale]/forenames_female.txt   names given to guests in that language, one a line,
///   StreamingAssets/Translations/[locale]/forenames_male.txt     optionally followed by a tab and its weight (default 1)
///   StreamingAssets/Translations/[locale]/surnames.txt
/// A language without files gets its texts untranslated and the default name lists (null here).
/// </summary>
public class TranslationFileManager
{
    /// <summary>
    /// Used when no locale is given.
    /// </summary>
    public const string SOURCE_LOCALE = "en";

    private const string CATALOG_FILE_NAME = "parkitect.mo";

    public class TranslationFile
    {
        private readonly string localeIsoCode;

        public readonly ICatalog catalog;

        private readonly string folder;

        private readonly object nameListsLock = new object();

        private bool nameListsLoaded;

        private NameList __forenamesFemale;

        private NameList __forenamesMale;

        private NameList __surnames;

        public TranslationFile(string localeIsoCode, string folder)
        {
            this.localeIsoCode = localeIsoCode;
            this.folder = folder;
            // Loaded at once. The name lists wait for loadNameLists.
            catalog = loadCatalog();
        }

        public NameList forenamesFemale
        {
            get
            {
                loadNameLists();
                return __forenamesFemale;
            }
        }

        public NameList forenamesMale
        {
            get
            {
                loadNameLists();
                return __forenamesMale;
            }
        }

        public NameList surnames
        {
            get
            {
                loadNameLists();
                return __surnames;
            }
        }

        private ICatalog loadCatalog()
        {
            CultureInfo cultureInfo = getCultureInfo(localeIsoCode);
            // Without a folder the catalog is left untranslated.
            string path = folder != null ? System.IO.Path.Combine(folder, CATALOG_FILE_NAME) : null;
            if (path != null && File.Exists(path))
            {
                try
                {
                    using (FileStream stream = File.OpenRead(path))
                    {
                        // plural forms as the file's header gives them
                        return new Catalog(new MoAstPluralLoader(stream), cultureInfo);
                    }
                }
                catch (Exception e)
                {
                    // A broken file only logs and falls through to the untranslated catalog, so
                    // the language still works.
                    Debug.LogError("Could not read translation file " + path + ": " + e.Message);
                }
            }

            // untranslated, with the plural rules of English
            return new Catalog(cultureInfo);
        }

        // name lists are Unity objects: made when first asked for (by a person being set up), not when the texts load
        private void loadNameLists()
        {
            // Checked again under the lock, so the lists are made only once when several threads
            // ask.
            if (nameListsLoaded)
            {
                return;
            }
            lock (nameListsLock)
            {
                if (nameListsLoaded)
                {
                    return;
                }
                __forenamesFemale = loadNameList("forenames_female.txt");
                __forenamesMale = loadNameList("forenames_male.txt");
                __surnames = loadNameList("surnames.txt");
                // Set only after all three lists are assigned, so the early return never hands out
                // lists not yet made. Missing files stay null and are not read again.
                nameListsLoaded = true;
            }
        }

        private NameList loadNameList(string fileName)
        {
            if (folder == null)
            {
                return null;
            }
            string path = System.IO.Path.Combine(folder, fileName);
            if (!File.Exists(path))
            {
                return null;
            }

            List<string> names = new List<string>();
            List<float> probabilitySums = new List<float>();
            float sum = 0f;
            foreach (string rawLine in File.ReadAllLines(path))
            {
                string line = rawLine.Trim();
                if (line.Length == 0)
                {
                    continue;
                }

                float weight = 1f;
                int tab = line.LastIndexOf('\t');
                // A line whose text after the last tab is no number is kept whole as the name, tab
                // included.
                if (tab > 0 && float.TryParse(line.Substring(tab + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out weight))
                {
                    line = line.Substring(0, tab).Trim();
                }
                else
                {
                    // TryParse leaves 0 in weight when it fails, so the default has to be set
                    // again.
                    weight = 1f;
                }
                // Weights of zero or below drop the name.
                if (weight <= 0f)
                {
                    continue;
                }

                // NameList.getName picks the last entry whose value lies at or below the random value, drawn up to the
                // last value: each name stands with the sum of the weights before it
                names.Add(line);
                // e.g. "Anna\t2", "Ben", "Cara\t0.5" give the values 0, 2 and 3, and the closing
                // entry 3.5.
                probabilitySums.Add(sum);
                sum += weight;
            }
            if (names.Count == 0)
            {
                return null;
            }
            // closing entry: the total of the weights (a draw of exactly the total gives the last name)
            names.Add(names[names.Count - 1]);
            probabilitySums.Add(sum);

            NameList nameList = ScriptableObject.CreateInstance<NameList>();
            // e.g. "surnames_" + locale code.
            nameList.name = System.IO.Path.GetFileNameWithoutExtension(fileName) + "_" + localeIsoCode;
            nameList.setValues(names.ToArray(), probabilitySums.ToArray());
            return nameList;
        }
    }

    private static TranslationFileManager __instance;

    private static readonly object instanceLock = new object();

    public static TranslationFileManager Instance
    {
        get
        {
            if (__instance == null)
            {
                // Double-checked, so only one manager is ever made.
                lock (instanceLock)
                {
                    if (__instance == null)
                    {
                        __instance = new TranslationFileManager();
                    }
                }
            }
            return __instance;
        }
    }

    private readonly Dictionary<string, TranslationFile> translationFiles = new Dictionary<string, TranslationFile>();

    private string translationsPath
    {
        get { return System.IO.Path.Combine(Application.streamingAssetsPath, "Translations"); }
    }

    public TranslationFile getTranslationFile(string localeIsoCode)
    {
        if (string.IsNullOrEmpty(localeIsoCode))
        {
            localeIsoCode = SOURCE_LOCALE;
        }

        // One TranslationFile per code even when asked from several threads. The catalog loads
        // inside the lock.
        lock (translationFiles)
        {
            TranslationFile translationFile;
            // Cached by the code as given, so "pt_BR" and "pt-BR" get separate entries.
            if (!translationFiles.TryGetValue(localeIsoCode, out translationFile))
            {
                translationFile = new TranslationFile(localeIsoCode, findFolder(localeIsoCode));
                translationFiles.Add(localeIsoCode, translationFile);
            }
            return translationFile;
        }
    }

    // the locale's own folder, else that of its language ("pt-BR" falls back to "pt")
    private string findFolder(string localeIsoCode)
    {
        string folder = System.IO.Path.Combine(translationsPath, localeIsoCode);
        if (Directory.Exists(folder))
        {
            return folder;
        }
        int separator = localeIsoCode.IndexOfAny(new[] { '-', '_' });
        // Only a separator after at least one character counts.
        if (separator > 0)
        {
            folder = System.IO.Path.Combine(translationsPath, localeIsoCode.Substring(0, separator));
            if (Directory.Exists(folder))
            {
                return folder;
            }
        }
        return null;
    }

    private static CultureInfo getCultureInfo(string localeIsoCode)
    {
        try
        {
            // Underscore codes are turned into culture names ("pt_BR" into "pt-BR"). Unknown ones
            // get the invariant culture.
            return CultureInfo.GetCultureInfo(localeIsoCode.Replace('_', '-'));
        }
        catch (CultureNotFoundException)
        {
            return CultureInfo.InvariantCulture;
        }
    }
}
