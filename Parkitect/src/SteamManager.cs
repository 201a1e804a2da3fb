using Steamworks;
using UnityEngine;

/// <summary>
/// The game's connection to the Steam client (Steamworks.NET): started on first use and kept across scenes,
/// it runs Steam's callbacks every frame. Initialized is false when Steam isn't running; the game then runs
/// without the workshop, cloud saves and achievements.
/// </summary>
public class SteamManager : MonoBehaviour
{
    // the game's app id on Steam
    private static readonly AppId_t appId = new AppId_t(453090);

    private static SteamManager instance;

    // Steam is started once a run: after the manager is gone (the game quits) it isn't started again
    private static bool everCreated;

    private bool initialized;

    public static bool Initialized
    {
        get
        {
            if (instance == null && !everCreated)
            {
                // AddComponent runs Awake immediately, so instance is already set when the line
                // below reads it.
                new GameObject("SteamManager").AddComponent<SteamManager>();
            }
            return instance != null && instance.initialized;
        }
    }

    private void Awake()
    {
        // A later SteamManager replaces instance. The replaced one then skips shutdown in
        // OnDestroy.
        instance = this;
        everCreated = true;
        DontDestroyOnLoad(gameObject);

        // started outside of Steam: Steam starts the game again itself
        if (SteamAPI.RestartAppIfNecessary(appId))
        {
            // Returning before Init leaves initialized false while the game quits.
            Application.Quit();
            return;
        }

        initialized = SteamAPI.Init();
        if (!initialized)
        {
            Debug.Log("SteamAPI.Init() failed: Steam is not running or the game is not owned.");
        }
    }

    private void Update()
    {
        if (initialized)
        {
            // Called only after Init succeeded, once per frame.
            SteamAPI.RunCallbacks();
        }
    }

    private void OnDestroy()
    {
        if (instance != this)
        {
            return;
        }

        instance = null;
        if (initialized)
        {
            SteamAPI.Shutdown();
            initialized = false;
        }
    }
}
