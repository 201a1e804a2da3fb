/*
 * Plain text step that turns off automatic continuation.
 */
namespace Parkitect.Tutorial
{
	public class StepText : TutorialStep
	{
		public StepText()
		{
			this.continueAutomatically = false;
		}
	}
}
