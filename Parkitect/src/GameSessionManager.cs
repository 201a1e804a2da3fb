using UnityEngine.SceneManagement;

/// <summary>
/// What the game remembers between the scenes of one session: whether the player just left a campaign scenario,
/// in which case the campaign map opens on the map instead of the splash menu.
/// </summary>
public class GameSessionManager
{
    private static GameSessionManager instance;

    public bool hasQuitCampaignScenario;

    private bool isPlayingCampaignScenario;

    public static GameSessionManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameSessionManager();
            }
            return instance;
        }
    }

    private GameSessionManager()
    {
        // The static instance is never reset and never unsubscribes, so this handler runs on every
        // scene load for the rest of the process.
        SceneManager.sceneLoaded += onSceneLoaded;
    }

    private void onSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == Loader.parkSceneName)
        {
            isPlayingCampaignScenario = Loader.Instance.isCampaignScenario;
            return;
        }

        // Any scene other than the park, loaded after a campaign scenario, counts as quitting it;
        // this class never clears the flag again.
        if (isPlayingCampaignScenario)
        {
            hasQuitCampaignScenario = true;
        }
        isPlayingCampaignScenario = false;
    }
}
