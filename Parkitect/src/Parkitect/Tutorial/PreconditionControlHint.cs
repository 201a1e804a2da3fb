/*
 * Tutorial precondition that shows a named hint message in setup and hides it in remove, so the
 * two calls come in pairs.
 */
namespace Parkitect.Tutorial
{
	public class PreconditionControlHint : TutorialPrecondition
	{
		private string messageIdentifier;

		public PreconditionControlHint(string messageIdentifier)
		{
			this.messageIdentifier = messageIdentifier;
		}

		public void setup()
		{
			UI.HintMessages.Instance.setVisible(messageIdentifier, true);
		}

		public void remove()
		{
			UI.HintMessages.Instance.setVisible(messageIdentifier, false);
		}
	}
}
