/*
 * Step that finishes when a stat visualizer of type T changes state; the enabled argument is
 * ignored, so switching it off counts as well as switching it on.
 */
namespace Parkitect.Tutorial
{
	public class StepEnableVisualization<T> : TutorialStep where T : StatVisualizer
	{
		private bool hasEnabledVisualization;

		public override void onStart()
		{
			base.onStart();

			InternalEventManager.Instance.OnStatVisualizerChanged += onVisualizationChanged;
		}

		void onVisualizationChanged(StatVisualizer visualizer, bool enabled)
		{
			if (visualizer is T)
			{
				hasEnabledVisualization = true;
				InternalEventManager.Instance.OnStatVisualizerChanged -= onVisualizationChanged;
			}
		}

		public override bool isFinished()
		{
			return base.isFinished() && hasEnabledVisualization;
		}
	}
}
