using Parkitect.UI;
using UnityEngine;

/// <summary>
/// Lives in the park scene. A new scenario in the scenario editor starts with the land generator: the menus are
/// hidden until the player is done with it (EnableMenus).
/// </summary>
public class ScenarioEditorController : MonoBehaviour
{
    public static ScenarioEditorController Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
        EventManager.Instance.OnStartPlayingPark += onStartPlayingPark;
    }

    private void OnDestroy()
    {
        EventManager.Instance.OnStartPlayingPark -= onStartPlayingPark;
        // Only cleared when still this instance, so a newer one is left in place.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    private void onStartPlayingPark()
    {
        // Only for a brand-new scenario in the editor. Opening a saved file (savegamePath set)
        // skips the land generator.
        if (!GameController.Instance.isInScenarioEditor || !string.IsNullOrEmpty(Loader.Instance.savegamePath))
        {
            return;
        }

        GameController.Instance.setUICanvasVisibility(UICanvas.UICanvasTag.Menu, false);
        UIWindowsController.Instance.spawnWindowFromPrefab(ScriptableSingleton<UIAssetManager>.Instance.landGeneratorWindowGO);
    }

    public void EnableMenus()
    {
        GameController.Instance.setUICanvasVisibility(UICanvas.UICanvasTag.Menu, true);
    }
}
