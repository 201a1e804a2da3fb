/// <summary>
/// Starts a park: remembers what is to be played (a savegame or scenario file, or a new park for the scenario
/// editor), how, and with which settings, and loads the park scene. The GameController of that scene reads it all
/// back from here when it starts the park.
/// </summary>
public class Loader
{
    /// <summary>The scene with the GameController and the Park.</summary>
    public const string parkSceneName = "park";

    private static Loader instance;

    public static Loader Instance
    {
        get
        {
            // Created on first use and held in a static field, so it outlives scene changes.
            if (instance == null)
            {
                instance = new Loader();
            }
            return instance;
        }
    }

    /// <summary>The savegame or scenario file to load, null for a new park.</summary>
    public string savegamePath { get; private set; }

    public GameController.GameMode gameMode { get; private set; }

    /// <summary>The settings the player chose for a new game, null to keep those of the file.</summary>
    public ParkSettings parkSettings { get; private set; }

    /// <summary>Whether the file is the player's own, so that saving again may overwrite it.</summary>
    public bool isUserContent { get; private set; }

    /// <summary>Whether the park is a scenario the player started from the campaign.</summary>
    public bool isCampaignScenario { get; private set; }

    public void loadSavegame(string path, GameController.GameMode gameMode = GameController.GameMode.NO_OVERRIDE, ParkSettings parkSettings = null, bool isUserContent = false, bool isCampaignScenario = false)
    {
        // Every call sets all five values, so defaults reset whatever an earlier load left behind.
        savegamePath = path;
        this.gameMode = gameMode;
        this.parkSettings = parkSettings;
        this.isUserContent = isUserContent;
        this.isCampaignScenario = isCampaignScenario;

        // The values must be set before this call, because the park scene reads them when it
        // starts. If a transition is already running, no new scene load starts, but the values are
        // still overwritten.
        LoadingScreen.transitionToScene(parkSceneName);
    }

    /// <summary>
    /// A new park, without a file to load.
    /// </summary>
    public void load(GameController.GameMode gameMode)
    {
        // A null path means a new park, and all other settings take their defaults.
        loadSavegame(null, gameMode);
    }
}
