/*
 * Serializable, editable reward with setup and reward steps, plus a display entry for the UI.
 */
using UnityEngine;
using UnityEngine.UI;

public interface IScenarioGoalReward : ISerialized, IEditable
{
	string name { get; }
	string editorName { get; }

	void setup();

	void reward();

	Parkitect.UI.ParkGoalRewardEntry getDisplayGO();
}
