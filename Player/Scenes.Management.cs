// What park management adds to the park scene: the menu with its messages about the goals to hold and a
// bankruptcy, the menu buttons that open the park, finance and research windows and (in the scenario editor
// only) the scenario editor window and the button of the scenario feedback window. (The blur of the main camera
// that the game over menu fades in is the one the options menu fades in, set up in Scenes.Start.)
using Parkitect.UI;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static partial class Scenes
    {
        static partial void parkManagement(Canvas canvas)
        {
            menuController(canvas);

            RectTransform menu = Scene.ui<RectTransform>("Management Menu", canvas.transform);
            UIAssetManager ui = ScriptableSingleton<UIAssetManager>.Instance;
            Scene.windowButton(menu, "Park", null, ui.parkInfoWindowGO);
            Scene.windowButton(menu, "Finances", null, ui.parkFinanceWindowGo);
            Scene.windowButton(menu, "Research", null, ui.researchWindowGo);
            Scene.windowButton(menu, "Scenario Editor", null, EditorAssets.scenarioEditorWindowGO).gameObject.AddComponent<ScenarioEditorRestricted>();

            // what the player thinks of the scenario
            UISimpleWindowOpenButton feedback = Scene.ui<Button>("Feedback", menu).gameObject.AddComponent<UISimpleWindowOpenButton>();
            feedback.windowContentGO = ui.campaignFeedbackWindowGO;
            UnityEventTools.AddPersistentListener(feedback.GetComponent<Button>().onClick, feedback.onClicked);
        }

        // the menu with the messages it shows while the park goals are to be held and while the park is in debt
        private static void menuController(Canvas canvas)
        {
            GameObject menuGO = Scene.inactiveUI("Menu", canvas.transform);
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
    }
}
