/*
 * Reward entry that shows the reward's name as a bulleted label; setRewardColor recolours that
 * label when rewards are greyed out.
 */
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
	public class ParkGoalRewardText : ParkGoalRewardEntry
	{
		[SerializeField] private TextMeshProUGUI label;

		public override void setObject(IScenarioGoalReward listObject)
		{
			base.setObject(listObject);

			label.text = "• " + listObject.name;
		}

		public override void setRewardColor(Color color)
		{
			label.color = color;
		}
	}
}
