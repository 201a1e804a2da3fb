/*
 * Step that finishes after the player destroys any Deco object; it watches destruct events until
 * the first match and then detaches the handler.
 */
namespace Parkitect.Tutorial
{
	public class StepDestructDeco : TutorialStep
	{
		private bool hasDestructedDeco;

		public StepDestructDeco()
		{
		}
		
		public override void onStart()
		{
			base.onStart();

			InternalEventManager.Instance.OnObjectDestructed += onBuildableObjectDestructed;
		}

		void onBuildableObjectDestructed(BuildableObject buildableObject)
		{
			if (buildableObject is Deco)
			{
				hasDestructedDeco = true;
				InternalEventManager.Instance.OnObjectDestructed -= onBuildableObjectDestructed;
			}
		}

		public override bool isFinished()
		{
			return base.isFinished() && hasDestructedDeco;
		}
	}
}
