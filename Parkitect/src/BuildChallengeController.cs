/*
 * Shows the build-challenge requirements panel while a park is played. The object hides itself on
 * Awake and waits for the start-of-play event, then stays active only when the park's scenario is
 * a BuildChallengeScenario. For such a scenario it subscribes only to the events that matter for
 * the limits that scenario sets: deco add/remove for the scenery limits, and tracked-ride stat
 * changes for the ride minimums. Every one of those events rebuilds the same text in
 * updateSceneryBudgetLimitUI. OnDestroy detaches these handlers unless the game is quitting.
 */
using TMPro;
using UnityEngine;

public class BuildChallengeController : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI sceneryBudgetLimitText;

    /// <summary>
    /// The object hides itself right away. The subscription is a plain C# event, so OnStartPlaying
    /// still runs while the object is inactive, and that handler is what turns the object back on.
    /// </summary>
    private void Awake()
    {
        this.gameObject.SetActive(false);
        
        EventManager.Instance.OnStartPlayingPark += OnStartPlaying;
    }

    void OnDestroy()
    {
        // When the game is quitting, the singletons are not touched and the handlers stay
        // attached.
        if (GameController.Instance.isQuittingGame) return;

        // Removing a handler that was never added does nothing for a C# event, so all three can be
        // removed whichever limits the scenario set.
        GameController.Instance.OnSerializedMonobehaviourAdded -= onSerializedMonobehavioursChanged;
        GameController.Instance.OnSerializedMonobehaviourRemoved -= onSerializedMonobehavioursChanged;
        InternalEventManager.Instance.OnTrackedRideStatsChanged -= onTrackedrideStatsChanged;
    }

    private void OnStartPlaying()
    {
        this.gameObject.SetActive(GameController.Instance.park.scenario is BuildChallengeScenario);

        if (GameController.Instance.park.scenario is BuildChallengeScenario)
        {
            BuildChallengeScenario scenario = GameController.Instance.park.scenario as BuildChallengeScenario;

            // Deco add/remove events are only listened to when there is a scenery budget or a
            // theme-count limit. With neither limit set, the text object is hidden.
            if (scenario.hasSceneryBudgetLimit || scenario.sceneryThemeCountLimit != 0)
            {
                sceneryBudgetLimitText.gameObject.SetActive(true);
                GameController.Instance.OnSerializedMonobehaviourAdded += onSerializedMonobehavioursChanged;
                GameController.Instance.OnSerializedMonobehaviourRemoved += onSerializedMonobehavioursChanged;
            }
            else
            {
                sceneryBudgetLimitText.gameObject.SetActive(false);
            }

            // Ride stat changes can flip the drop-height and intensity checks, so this handler is
            // attached only when one of those minimums is above zero.
            if (scenario.rideMinDropHeight > 0 || scenario.rideMinIntensity > 0)
            {
                InternalEventManager.Instance.OnTrackedRideStatsChanged += onTrackedrideStatsChanged;
            }

            // Called once up front so the requirements appear before any event fires.
            updateSceneryBudgetLimitUI();
        }
    }

    void onTrackedrideStatsChanged(TrackedRide trackedRide)
    {
        updateSceneryBudgetLimitUI();
    }

    void onSerializedMonobehavioursChanged(SerializedMonoBehaviour serializedMonoBehaviour)
    {
        if (serializedMonoBehaviour is Deco)
        {
            // Anything that isn't a Deco is ignored. For a Deco, the refresh is queued through
            // DelayedExecution on this gameObject instead of running inside the add/remove
            // callback.
            DelayedExecution.add(gameObject, updateSceneryBudgetLimitUI);
        }
    }

    /// <summary>
    /// Rebuilds the whole text from empty each time, in a fixed order: budget, theme count, drop
    /// height, intensity. A section that follows earlier text is preceded by a blank line. Example:
    /// a budget of 1000 with 1200 used leaves -200, which is formatted as money and wrapped in red.
    /// </summary>
    void updateSceneryBudgetLimitUI()
    {
        BuildChallengeScenario scenario = GameController.Instance.park.scenario as BuildChallengeScenario;

        sceneryBudgetLimitText.text = string.Empty;

        if (scenario.hasSceneryBudgetLimit)
        {
            float remainingSceneryBudget = scenario.sceneryBudgetLimit - scenario.calculateUsedSceneryBudget();

            string labelText = I18N.GetString("Remaining scenery budget:\n{0}", TextUtility.formatMoney(remainingSceneryBudget));
            if (remainingSceneryBudget < 0)
            {
                labelText = "<color=red>" + labelText + "</color>";
            }

            sceneryBudgetLimitText.text = "• <indent=3em>" + labelText + "</indent>";
        }

        // Any non-zero theme-count limit enables this section. The scenario supplies both the
        // text, through the out parameter, and whether the requirement is met.
        if (scenario.sceneryThemeCountLimit != 0)
        {
            string countRequirementString;
            bool themeCountRequirementFulfilled = scenario.getThemeCountRequirementFulfilled(out countRequirementString);
            if (!themeCountRequirementFulfilled)
            {
                countRequirementString = "<color=red>" + countRequirementString + "</color>";
            }

            if (!string.IsNullOrEmpty(sceneryBudgetLimitText.text))
            {
                sceneryBudgetLimitText.text += "\n\n";
            }

            sceneryBudgetLimitText.text += "• <indent=3em>" + countRequirementString + "</indent>";
        }

        if (scenario.rideMinDropHeight > 0)
        {
            string rollerCoasterRequirementString = scenario.getRideMinDropHeightRequirementText();
            if (!scenario.getRideMinDropHeightRequirementFulfilled())
            {
                rollerCoasterRequirementString = "<color=red>" + rollerCoasterRequirementString + "</color>";
            }

            if (!string.IsNullOrEmpty(sceneryBudgetLimitText.text))
            {
                sceneryBudgetLimitText.text += "\n\n";
            }

            sceneryBudgetLimitText.text += "• <indent=3em>" + rollerCoasterRequirementString + "</indent>";
        }

        if (scenario.rideMinIntensity > 0)
        {
            string rollerCoasterRequirementString = scenario.getRideIntensityRequirementText();
            if (!scenario.getRideIntensityRequirementFulfilled())
            {
                rollerCoasterRequirementString = "<color=red>" + rollerCoasterRequirementString + "</color>";
            }

            if (!string.IsNullOrEmpty(sceneryBudgetLimitText.text))
            {
                sceneryBudgetLimitText.text += "\n\n";
            }

            sceneryBudgetLimitText.text += "• <indent=3em>" + rollerCoasterRequirementString + "</indent>";
        }
    }
}
