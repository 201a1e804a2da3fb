using NGettext;

/// <summary>
/// Gettext-style translation of the game's texts into the language chosen in the settings (Settings.localeIsoCode).
/// The catalog comes from the translation file of that language (see TranslationFileManager); without one the
/// texts come back as written, with the plural rules of English.
/// Thread safe: guests think on worker threads.
/// </summary>
public static class I18N
{
    private static readonly object loadLock = new object();

    private static string loadedLocale;

    private static ICatalog catalog;

    /// <summary>
    /// The catalog of the current language; loads it the first time and again after the language was changed.
    /// </summary>
    public static ICatalog GetInstance()
    {
        string locale = getLocaleIsoCode();
        // The field is read once, so the check and the return use the same catalog even if another
        // thread replaces it meanwhile.
        ICatalog current = catalog;
        if (current != null && locale == loadedLocale)
        {
            return current;
        }

        // Threads that found no catalog or a stale one check again under the lock, so only one of
        // them loads the file.
        lock (loadLock)
        {
            if (catalog == null || locale != loadedLocale)
            {
                catalog = TranslationFileManager.Instance.getTranslationFile(locale).catalog;
                loadedLocale = locale;
            }
            return catalog;
        }
    }

    public static string GetString(string text)
    {
        return GetInstance().GetString(text);
    }

    public static string GetString(string text, params object[] args)
    {
        return GetInstance().GetString(text, args);
    }

    /// <summary>
    /// Translation of text in a context (for example "BuildableObject" or "Item"), to tell apart equal texts of different meaning.
    /// </summary>
    public static string GetParticularString(string context, string text)
    {
        return GetInstance().GetParticularString(context, text);
    }

    public static string GetParticularString(string context, string text, params object[] args)
    {
        return GetInstance().GetParticularString(context, text, args);
    }

    /// <summary>
    /// The singular or plural form for n; without further arguments n is filled in for {0}.
    /// </summary>
    public static string GetPluralString(string text, string pluralText, long n)
    {
        // n is passed twice: once as the count that picks the form, and once as the only format
        // argument, so {0} shows n.
        return GetInstance().GetPluralString(text, pluralText, n, n);
    }

    public static string GetPluralString(string text, string pluralText, long n, params object[] args)
    {
        return GetInstance().GetPluralString(text, pluralText, n, args);
    }

    private static string getLocaleIsoCode()
    {
        Settings settings = Settings.Instance;
        if (settings == null || string.IsNullOrEmpty(settings.localeIsoCode))
        {
            // Without settings yet, or with an empty code, the texts stay in the source language.
            return TranslationFileManager.SOURCE_LOCALE;
        }
        return settings.localeIsoCode;
    }
}
