/*
 * Step that finishes once a utility building of type T is added; the handler detaches on the first
 * match, so later additions are ignored.
 */
namespace Parkitect.Tutorial
{
	public class StepBuildUtilityBuilding<T> : TutorialStep where T : UtilityBuilding
	{
		private bool hasBuiltUtilityBuilding;
		
		public override void onStart()
		{
			base.onStart();
			EventManager.Instance.OnUtilityBuildingAdded += onUtilityBuildingAdded;
		}

		void onUtilityBuildingAdded(UtilityBuilding utilityBuilding)
		{
			if (utilityBuilding is T)
			{
				hasBuiltUtilityBuilding = true;
				EventManager.Instance.OnUtilityBuildingAdded -= onUtilityBuildingAdded;
			}
		}

		public override bool isFinished()
		{
			return base.isFinished() && hasBuiltUtilityBuilding;
		}
	}
}
