/*
 * Contract for validating an input field's text; nothing is returned to the caller.
 */
namespace Parkitect.UI
{
	public interface IInputFieldValidator
	{
		void validate(string text);
	}
}
