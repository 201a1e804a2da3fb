/*
 * Contract for tutorial preconditions, applied with a setup call and paired with a matching remove
 * call.
 */
namespace Parkitect.Tutorial
{
	public interface TutorialPrecondition
	{
		void setup();

		void remove();
	}
}
