// What park management adds to the park scene: the menu with its messages about the goals to hold and a
// bankruptcy, the menu buttons that open the park, finance and research windows and (in the scenario editor
// only) the scenario editor window, the button of the scenario feedback window, and the blur of the main
// camera that the game over menu fades in.
using Parkitect.UI;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

namespace Player
{
    public static partial class Scenes
    {
        static partial void parkManagement(Canvas canvas)
        {
            if (Camera.main.GetComponent<BlurOptimized>() == null)
            {
                Camera.main.gameObject.AddComponent<BlurOptimized>().enabled = false;
            }
            ManagementScene.menuController(canvas);

            RectTransform menu = Scene.ui<RectTransform>("Management Menu", canvas.transform);
            UIAssetManager ui = ScriptableSingleton<UIAssetManager>.Instance;
            ManagementScene.menuWindowButton("Park", menu, ui.parkInfoWindowGO);
            ManagementScene.menuWindowButton("Finances", menu, ui.parkFinanceWindowGo);
            ManagementScene.menuWindowButton("Research", menu, ui.researchWindowGo);
            ManagementScene.menuWindowButton("Scenario Editor", menu, EditorAssets.scenarioEditorWindowGO).gameObject.AddComponent<ScenarioEditorRestricted>();

            // what the player thinks of the scenario
            UISimpleWindowOpenButton feedback = Scene.ui<Button>("Feedback", menu).gameObject.AddComponent<UISimpleWindowOpenButton>();
            feedback.windowContentGO = ui.campaignFeedbackWindowGO;
            UnityEventTools.AddPersistentListener(feedback.GetComponent<Button>().onClick, feedback.onClicked);
        }

        // the management part's scene helpers, in a class of their own so that they keep apart from the other parts
        private static class ManagementScene
        {
            // the menu with the messages it shows while the park goals are to be held and while the park is in debt
            public static void menuController(Canvas canvas)
            {
                if (Object.FindObjectOfType<UIMenuController>() != null)
                {
                    return;
                }
                GameObject menuGO = new GameObject("Menu", typeof(RectTransform));
                menuGO.SetActive(false);
                menuGO.transform.SetParent(canvas.transform, false);
                UIMenuController menu = menuGO.AddComponent<UIMenuController>();
                Scene.set(menu, "versionText", Scene.ui<TextMeshProUGUI>("Version", menuGO.transform));

                menu.holdGoalsMessage = Scene.ui<HoldGoalsMessage>("Hold Goals Message", menuGO.transform);
                Scene.set(menu.holdGoalsMessage, "messageText", Scene.ui<TextMeshProUGUI>("Message", menu.holdGoalsMessage.transform));
                Scene.set(menu.holdGoalsMessage, "progressSlider", Scene.ui<Slider>("Progress", menu.holdGoalsMessage.transform));
                menu.holdGoalsMessage.gameObject.SetActive(false);

                menu.bankruptcyWarning = Scene.ui<BankruptcyWarning>("Bankruptcy Warning", menuGO.transform);
                Scene.set(menu.bankruptcyWarning, "warningText", Scene.ui<TextMeshProUGUI>("Warning", menu.bankruptcyWarning.transform));
                Scene.set(menu.bankruptcyWarning, "countdownSlider", Scene.ui<Slider>("Countdown", menu.bankruptcyWarning.transform));
                menu.bankruptcyWarning.gameObject.SetActive(false);
                menuGO.SetActive(true);
            }

            // a menu bar toggle that opens its window while it is on
            public static UIMenuWindowButton menuWindowButton(string name, Transform parent, UIWindow window)
            {
                Toggle toggle = Scene.ui<Toggle>(name, parent);
                UIMenuWindowButton button = toggle.gameObject.AddComponent<UIMenuWindowButton>();
                button.windowContentGO = window;
                UnityEventTools.AddPersistentListener(toggle.onValueChanged, button.onChanged);
                return button;
            }
        }
    }
}
