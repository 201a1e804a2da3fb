/*
 * Watches Unity's log for errors and exceptions and opens a window once the same message and stack
 * trace have been logged more than 50 times. Repeats are grouped by an MD5 hash of message plus
 * trace, a count per hash decides when to show, and only one window is open at a time. The class
 * of the top stack frame is matched against the types in loaded mod assemblies to choose between a
 * window blaming those mods and a general one. Closing the window can hide that error for the rest
 * of the session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Parkitect.UI;
using UnityEngine;

public class ExceptionWatcher : MonoBehaviour
{
    private static ExceptionWatcher __instance = null;

    /// <summary>
    /// Occurrences of one error that pass silently; the 51st opens the window because the check is
    /// strictly greater.
    /// </summary>
    private const int AMOUNT_DISPLAY_AFTER = 50;

    private string lastHash = "";
    private string lastError = "";
    private string lastStacktrace = "";

    private bool showingErrorWindow = false;
    
    private PerformanceIssuesWindow activeWindow;

    /// <summary>
    /// Occurrence counts per hash, reset to zero each time that error's window opens.
    /// </summary>
    private readonly Dictionary<string, int> errorCounts = new Dictionary<string, int>();
    /// <summary>
    /// Hashes the player chose to hide; held only in memory, so hiding lasts for this run.
    /// </summary>
    private readonly Dictionary<string, bool> hiddenErrors = new Dictionary<string, bool>();
    private bool started = false;

    public static ExceptionWatcher Instance
    {
        get
        {
            // Created lazily from the prefab held by AssetManager and kept alive across scene
            // loads.
            if (__instance == null)
            {
                __instance = Instantiate(ScriptableSingleton<AssetManager>.Instance.exceptionWatcher);
                DontDestroyOnLoad(__instance.gameObject);
            }
            return __instance;
        }
    }

    public void start()
    {
        // The flag keeps start from subscribing twice, which would pass each log message to
        // onError twice.
        if (started) return;
        started = true;

        Application.logMessageReceived += onError;
    }

    public void stop()
    {
        if (!started) return;
        started = false;

        Application.logMessageReceived -= onError;
    }

    private void showErrorWindow()
    {
        // Only the class of the top frame is used to look for a responsible mod.
        string classname = extractFullClassnameFromStacktrace(this.lastStacktrace);

        // A mod matches when its assembly defines a type with exactly that full name.
        System.Collections.Generic.List<ModManager.ModEntry> modsList = ModManager.Instance.getModEntries().Where(e => e.mod.GetType().Assembly.GetTypes().Any(t => t.FullName == classname)).Distinct().ToList();
        activeWindow = modsList.Any() ? showModErrorWindow(modsList) : showNonModErrorWindow();
        // Closing clears the showing flag; without this subscription no later window could open.
        activeWindow.windowFrame.OnClose += onErrorWindowClose;
    }

    private PerformanceIssuesWindow showModErrorWindow(System.Collections.Generic.List<ModManager.ModEntry> mods)
    {
        StringBuilder sb = new StringBuilder();

        foreach (ModManager.ModEntry modEntry in mods)
        {
            sb.AppendLine(modEntry.mod.Name + " (" + modEntry.mod.Identifier+")");
        }

        return PerformanceIssuesWindow.launch(
            I18N.GetString (
                "There has been an error that may be caused by mods." + Environment.NewLine +
                "Please contact the <b>mod's author</b>." + Environment.NewLine + Environment.NewLine +
                "These mods seem to be broken (there might be more):" + Environment.NewLine +"{0}"

            , sb),

            lastError + Environment.NewLine + lastStacktrace
        );
    }

    private PerformanceIssuesWindow showNonModErrorWindow()
    {
        return PerformanceIssuesWindow.launch(
            I18N.GetString("There has been an error." + Environment.NewLine + "Please contact us at {0} with the following error message.", "support@developer.example"),

            lastError + Environment.NewLine + lastStacktrace
        );
    }

    private void onErrorWindowClose(UIWindowFrame windowFrame)
    {
        showingErrorWindow = false;

        // With the hide toggle on, this hash is skipped for every later occurrence this session.
        if (activeWindow.hideErrorSessionToggle.isOn)
        {
            hiddenErrors.Add(lastHash, true);
        }
    }

    private string extractFullClassnameFromStacktrace(string stacktrace)
    {
        // Unity frames read like 'Space.Class.Method (args)': the text before the first space is
        // split on dots and the method part dropped, so 'A.B.C (int)' gives 'A.B'.
        var classNames = stacktrace.Split(' ').First().Split('.').ToList();
        classNames.RemoveAt(classNames.Count - 1);

        return String.Join(".", classNames.ToArray());
    }

    private string createHashOfError(string error)
    {
        // Yields 32 uppercase hex characters, used only as a dictionary key.
        MD5 md5 = MD5.Create();
        byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(error);
        byte[] hash = md5.ComputeHash(inputBytes);

        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < hash.Length; i++)
        {
            sb.Append(hash[i].ToString("X2"));
        }

        return sb.ToString();
    }

    private void onError(string error, string stackTrace, LogType type)
    {
        // Warnings, asserts and plain log messages are ignored.
        if (type != LogType.Exception && type != LogType.Error) return;

        string hash = createHashOfError(error + stackTrace);

        if (!errorCounts.ContainsKey(hash))
        {
            errorCounts.Add(hash, 0);
        }

        errorCounts[hash]++;

        if (errorCounts[hash] > AMOUNT_DISPLAY_AFTER)
        {
            if (!hiddenErrors.ContainsKey(hash) || !hiddenErrors[hash])
            {
                // While a window is open counts keep rising, so an error that passed 50 meanwhile
                // shows on its next occurrence after closing.
                if (!showingErrorWindow)
                {
                    lastHash = hash;
                    lastError = error;
                    lastStacktrace = stackTrace;

                    showErrorWindow();

                    showingErrorWindow = true;

                    // Resetting means another 51 occurrences are needed before this error shows
                    // again.
                    errorCounts[hash] = 0;
                }
            }
        }
    }
}
