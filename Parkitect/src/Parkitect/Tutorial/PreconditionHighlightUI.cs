/*
 * Precondition that adds a UI tag to the highlight set while active; remove takes it out, and
 * UITagSystem draws frames only for tags left in the set.
 */
namespace Parkitect.Tutorial
{
	public class PreconditionHighlightUI : TutorialPrecondition
	{
		private string tagString;

		public PreconditionHighlightUI(string tagString)
		{
			this.tagString = tagString;
		}

		public void setup()
		{
			UI.UITagSystem.Instance.highlight(tagString);
		}

		public void remove()
		{
			UI.UITagSystem.Instance.highlight(tagString, false);
		}
	}
}
