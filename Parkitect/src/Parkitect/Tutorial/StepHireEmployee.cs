/*
 * Step that finishes once an employee of type T is added, detaching its handler after the first
 * match.
 */
namespace Parkitect.Tutorial
{
	public class StepHireEmployee<T> : TutorialStep where T : Employee
	{
		private bool hasHiredEmployee;

		public override void onStart()
		{
			base.onStart();
			EventManager.Instance.OnEmployeeAdded += onEmployeeAdded;
		}

		void onEmployeeAdded(Employee employee)
		{
			if (employee is T)
			{
				hasHiredEmployee = true;
				EventManager.Instance.OnEmployeeAdded -= onEmployeeAdded;
			}
		}

		public override bool isFinished()
		{
			return base.isFinished() && hasHiredEmployee;
		}
	}
}
