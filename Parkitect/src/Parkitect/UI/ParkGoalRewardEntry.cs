/*
 * Base list entry for a goal reward; setRewardColor does nothing unless a subclass overrides it.
 */
using UnityEngine;

namespace Parkitect.UI
{
	public class ParkGoalRewardEntry : UIEntry<IScenarioGoalReward>
	{
		public virtual void setRewardColor(Color color)
		{

		}
	}
}
