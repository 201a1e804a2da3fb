using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	// Token: 0x020004E3 RID: 1251
	public class EmployeeTasksPanel : ObjectInfoTab<Employee>
	{
		// Token: 0x04001C10 RID: 7184
		[SerializeField]
		private Button tasksTabButton;

		// Token: 0x04001C11 RID: 7185
		[SerializeField]
		private RectTransform content;

		// Token: 0x060024E1 RID: 9441 RVA: 0x0016DFA0 File Offset: 0x0016C1A0
		public override void setObject(Employee employee)
		{
			base.setObject(employee);
			RectTransform tasksUIPanel = employee.getTasksUIPanel();
			if (tasksUIPanel != null)
			{
				tasksUIPanel.transform.SetParent(this.content, false);
				// Passing true also finds inactive children, so nested task tabs get the employee
				// even while they are hidden.
				foreach (ObjectInfoTab<Employee> objectInfoTab in tasksUIPanel.GetComponentsInChildren<ObjectInfoTab<Employee>>(true))
				{
					objectInfoTab.setObject(employee);
				}
				return;
			}
			// Employees without a tasks panel get no tasks tab button at all.
			this.tasksTabButton.gameObject.SetActive(false);
		}
	}
}
