/*
 * Runs an ordered list of tutorial steps, with one step active at a time. The index starts at -1,
 * so no step is active until the first goToNextStep call, which finishes the current step and
 * starts the next.
 */
namespace Parkitect.Tutorial
{
	public class TutorialSequence
	{
		public TutorialSequence(string name, params TutorialStep[] tutorialSteps)
		{
			this.name = name;
			this.tutorialSteps = tutorialSteps;
		}

		public string name { get; private set; }

		public TutorialStep getActiveStep()
		{
			if (this.activeStepIndex < 0 || this.activeStepIndex >= this.tutorialSteps.Length)
			{
				return null;
			}
			return this.tutorialSteps[this.activeStepIndex];
		}

		public bool goToNextStep()
		{
			TutorialStep tutorialStep = this.getActiveStep();
			if (tutorialStep != null)
			{
				tutorialStep.onFinish();
			}
			this.activeStepIndex++;
			TutorialStep tutorialStep2 = this.getActiveStep();
			if (tutorialStep2 != null)
			{
				tutorialStep2.onStart();
			}
			// Returns false once the index passes the last step; later calls keep incrementing,
			// call no step hooks and still return false.
			return tutorialStep2 != null;
		}

		private TutorialStep[] tutorialSteps;

		private int activeStepIndex = -1;
	}
}
