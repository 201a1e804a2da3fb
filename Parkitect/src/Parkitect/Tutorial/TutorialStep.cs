/*
 * Defines one tutorial step, set up through chained setters that each return the step itself.
 * Starting the step calls setup on each precondition, and finishing it calls remove on each. The
 * step counts as finished only when every condition reports finished.
 */
namespace Parkitect.Tutorial
{
	public abstract class TutorialStep
	{
		public virtual string description { get; private set; }

		public virtual bool isFinished()
		{
			// If no conditions were ever set, the step counts as finished at once.
			if (this.conditions != null)
			{
				foreach (TutorialCondition tutorialCondition in this.conditions)
				{
					if (!tutorialCondition.isFinished())
					{
						return false;
					}
				}
			}
			return true;
		}

		public virtual void onStart()
		{
			if (this.preconditions != null)
			{
				foreach (TutorialPrecondition tutorialPrecondition in this.preconditions)
				{
					tutorialPrecondition.setup();
				}
			}
		}

		public virtual void onFinish()
		{
			if (this.preconditions != null)
			{
				foreach (TutorialPrecondition tutorialPrecondition in this.preconditions)
				{
					tutorialPrecondition.remove();
				}
			}
		}

		public virtual bool canContinueAutomatically()
		{
			return this.continueAutomatically;
		}

		public TutorialStep setContinueAutomatically(bool continueAutomatically)
		{
			this.continueAutomatically = continueAutomatically;
			return this;
		}

		public TutorialStep setDescription(string description)
		{
			this.description = description;
			return this;
		}

		/// <summary>
		/// Replaces any earlier preconditions; calling it with no arguments stores an empty array,
		/// not null.
		/// </summary>
		public TutorialStep setPreconditions(params TutorialPrecondition[] preconditions)
		{
			this.preconditions = preconditions;
			return this;
		}

		public TutorialStep setConditions(params TutorialCondition[] conditions)
		{
			this.conditions = conditions;
			return this;
		}

		private TutorialCondition[] conditions;

		private TutorialPrecondition[] preconditions;

		/// <summary>
		/// Starts as true, so a step continues automatically unless it is set otherwise.
		/// </summary>
		protected bool continueAutomatically = true;
	}
}
