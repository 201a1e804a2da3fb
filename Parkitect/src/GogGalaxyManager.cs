using System;
using Galaxy.Api;
using UnityEngine;

/// <summary>
/// Connects to the GOG Galaxy client for achievements and stats in the DRM-free GOG version of the game.
/// Created on first use and kept across scenes. When no Galaxy client is running, initialisation fails and
/// IsInitialized() answers false, so the game runs without achievements.
/// </summary>
public class GogGalaxyManager : MonoBehaviour
{
    // the credentials of the game's Galaxy client registration
    private const string clientID = "";
    private const string clientSecret = "";

    private static GogGalaxyManager __instance;

    private bool initialized;

    public IStats StatsAndAchievements { get; private set; }

    public static GogGalaxyManager Instance
    {
        get
        {
            // Unity's bool conversion treats a destroyed component as missing, so a new one is
            // created after OnDestroy.
            if (!__instance)
            {
                GameObject go = new GameObject("GogGalaxyManager");
                __instance = go.AddComponent<GogGalaxyManager>();
                // Kept across scene loads so Galaxy is initialised only once per run.
                DontDestroyOnLoad(go);
            }

            return __instance;
        }
    }

    private void Awake()
    {
        try
        {
            // Init throws when Galaxy can't start; the catch below leaves the game running without
            // achievements.
            GalaxyInstance.Init(new InitParams(clientID, clientSecret));
            StatsAndAchievements = GalaxyInstance.Stats();
            initialized = true;
        }
        catch (Exception e)
        {
            Debug.Log("GOG Galaxy is not available: " + e.Message);
            StatsAndAchievements = null;
            initialized = false;
        }
    }

    public bool IsInitialized()
    {
        return initialized;
    }

    private void Update()
    {
        if (initialized)
        {
            // Galaxy's pending work and callbacks are handled here, once per frame, and only after
            // a successful Init.
            GalaxyInstance.ProcessData();
        }
    }

    private void OnDestroy()
    {
        if (initialized)
        {
            // Shut down only what Init started.
            GalaxyInstance.Shutdown(true);
            initialized = false;
        }

        // Clears the static only for this instance, so the getter creates a new one on next use.
        if (__instance == this)
        {
            __instance = null;
        }
    }
}
