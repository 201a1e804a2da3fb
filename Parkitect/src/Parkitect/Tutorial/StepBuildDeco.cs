/*
 * Step that finishes after the player builds any Deco object; the handler detaches on the first
 * match, so the flag never resets.
 */
namespace Parkitect.Tutorial
{
	public class StepBuildDeco : TutorialStep
	{
		private bool hasBuiltDeco;

		public StepBuildDeco()
		{
		}
		
		public override void onStart()
		{
			base.onStart();

			InternalEventManager.Instance.OnObjectBuilt += onBuildableObjectBuilt;
		}

		void onBuildableObjectBuilt(BuildableObject buildableObject)
		{
			if (buildableObject is Deco)
			{
				hasBuiltDeco = true;
				InternalEventManager.Instance.OnObjectBuilt -= onBuildableObjectBuilt;
			}
		}

		public override bool isFinished()
		{
			return base.isFinished() && hasBuiltDeco;
		}
	}
}
