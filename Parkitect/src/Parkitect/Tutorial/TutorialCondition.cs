/*
 * Contract that reports whether a tutorial condition has been met.
 */
namespace Parkitect.Tutorial
{
	public interface TutorialCondition
	{
		bool isFinished();
	}
}
