/// <summary>
/// Tells whether the park in the scenario editor can be saved as a scenario: guests need somewhere to arrive and
/// an entrance to walk into the park.
/// </summary>
public class ScenarioSaveChecker
{
    public class ScenarioSaveResult
    {
        public bool canSave;
        public string error;

        public ScenarioSaveResult(bool canSave, string error)
        {
            this.canSave = canSave;
            this.error = error;
        }
    }

    /// <summary>
    /// Only the first missing requirement is reported, the entrance before the spawn. error is null
    /// when saving is allowed.
    /// </summary>
    public static ScenarioSaveResult check()
    {
        Park park = GameController.Instance.park;

        if (park.parkEntrances.Count == 0)
        {
            return new ScenarioSaveResult(false, I18N.GetString("The park needs a park entrance."));
        }

        if (park.getSpawns().Count == 0)
        {
            return new ScenarioSaveResult(false, I18N.GetString("The park needs a spawn point where guests arrive."));
        }

        return new ScenarioSaveResult(true, null);
    }
}
