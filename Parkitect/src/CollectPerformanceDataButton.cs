/*
 * Records about five seconds of Unity profiler data to a raw file, zips it, and deletes the raw
 * file. The button only shows in debug builds. Clicking it starts a coroutine that spans many
 * frames. While it runs, the coroutine disables the button and uses the button's caption as a
 * countdown, then restores both at the end.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using UnityEngine.Profiling;
using NiceIO;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using System.Text;

/// <summary>
/// The button and its text child are looked up once in Awake. The original caption is stored there
/// so it can be put back after the countdown overwrites it.
/// </summary>
public class CollectPerformanceDataButton : MonoBehaviour
{
    private Button button;
    private TextMeshProUGUI buttonText;
    private string defaultCaption;

    void Awake()
    {
        button = GetComponent<Button>();
        buttonText = GetComponentInChildren<TextMeshProUGUI>();

        defaultCaption = buttonText.text;

        // In a non-debug build the whole object is deactivated, so the button cannot be clicked.
        gameObject.SetActive(Debug.isDebugBuild);
    }

    public void onCollectData()
    {
        StartCoroutine(collectData());
    }

    /// <summary>
    /// Runs across frames because it yields once per frame during the recording window. Profiling,
    /// compression and cleanup all happen in this one sequence.
    /// </summary>
    private IEnumerator collectData()
    {
        // Blocks a second click while a capture is in progress.
        button.interactable = false;

        NPath logFilePath = new NPath(FilePaths.getFolderPath("performanceData.raw"));
        // The log path is set before logging is enabled so the binary log goes to this file.
        Profiler.logFile = logFilePath;
        Profiler.enableBinaryLog = true;
        Profiler.enabled = true;

        float remainingTime = 5f;
        while (remainingTime > 0f)
        {
            remainingTime -= Time.deltaTime;
            // The countdown rounds up. For example, 4.98 seconds left shows "5" and 0.3 seconds
            // left shows "1".
            buttonText.text = Mathf.CeilToInt(remainingTime).ToString();

            yield return null;
        }

        // Logging is switched off before the raw file is read, so the file is complete when it is
        // copied into the archive.
        Profiler.enableBinaryLog = false;
        Profiler.enabled = false;
        Profiler.logFile = null;

        NPath exportArchivePath = new NPath(FilePaths.getFolderPath("performanceData.zip"));
        if (exportArchivePath.FileExists())
        {
            exportArchivePath.Delete();
        }

        FileStream fsOut = File.Create(exportArchivePath);
        ZipOutputStream zipStream = new ZipOutputStream(fsOut);
        // Compression level 3, on the library's 0 to 9 scale.
        zipStream.SetLevel(3);

        FileInfo fi = new FileInfo(logFilePath);

        const string entryName = "performanceData.raw"; 
        string localEntryName = ZipEntry.CleanName(entryName);

        // Entry names are encoded as UTF-8. This setting is static, so it affects every later zip
        // written through the library.
        ZipStrings.CodePage = Encoding.UTF8.CodePage;

        ZipEntry newEntry = new ZipEntry(localEntryName);
        newEntry.DateTime = fi.LastWriteTime;

        // The size is set before PutNextEntry so the entry header can record it.
        newEntry.Size = fi.Length;

        zipStream.PutNextEntry(newEntry);

        byte[] buffer = new byte[4096];
        using (FileStream streamReader = File.OpenRead(logFilePath))
        {
            StreamUtils.Copy(streamReader, zipStream, buffer);
        }
        zipStream.CloseEntry();

        // Making the zip stream the owner means Close also closes the underlying file stream
        // fsOut.
        zipStream.IsStreamOwner = true;

        zipStream.Close();

        // Only the zip is left on disk; the raw profiler file is removed after it has been
        // archived.
        if (logFilePath.FileExists())
        {
            logFilePath.Delete();
        }

        button.interactable = true;

        buttonText.text = defaultCaption;
    }
}
