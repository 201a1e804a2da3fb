/*
 * Three checkboxes write straight into the park's settings and turn research, goals and money on
 * or off. Each one shows the current value and stores whatever the user picks.
 */
using UnityEngine;

public class DebugParkSettings : DebugWindow
{
	protected override void drawUI()
	{
		GameController.Instance.park.settings.researchEnabled = GUILayout.Toggle(GameController.Instance.park.settings.researchEnabled, "Research enabled");
		GameController.Instance.park.settings.goalsEnabled = GUILayout.Toggle(GameController.Instance.park.settings.goalsEnabled, "Goals enabled");
		GameController.Instance.park.settings.moneyEnabled = GUILayout.Toggle(GameController.Instance.park.settings.moneyEnabled, "Money enabled");
	}

	public override string getName()
	{
		return "Park Settings";
	}
}
