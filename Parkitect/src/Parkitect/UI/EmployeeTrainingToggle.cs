using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	// Token: 0x020004E8 RID: 1256
	public class EmployeeTrainingToggle : MonoBehaviour
	{
		// Token: 0x04001C19 RID: 7193
		private Toggle toggle;

		// Token: 0x04001C1A RID: 7194
		private Employee employee;

		// Token: 0x060024F7 RID: 9463 RVA: 0x0016E4B2 File Offset: 0x0016C6B2
		private void Awake()
		{
			this.toggle = base.GetComponent<Toggle>();
		}

		// Token: 0x060024F8 RID: 9464 RVA: 0x0016E4C0 File Offset: 0x0016C6C0
		public void setEmployee(Employee employee)
		{
			this.unbind();
			this.employee = employee;
			employee.OnIsTrainingChanged.mainThreadEvent += this.updateIsTrainingUI;
			this.updateIsTrainingUI();
		}

		// Token: 0x060024F9 RID: 9465 RVA: 0x0016E4EB File Offset: 0x0016C6EB
		private void OnDisable()
		{
			this.unbind();
		}

		// Token: 0x060024FA RID: 9466 RVA: 0x0016E4F4 File Offset: 0x0016C6F4
		private void unbind()
		{
			if (this.employee != null)
			{
				this.employee.OnIsTrainingChanged.mainThreadEvent -= this.updateIsTrainingUI;
				this.employee = null;
			}
		}

		// Token: 0x060024FB RID: 9467 RVA: 0x0016E524 File Offset: 0x0016C724
		public void onTrainingChanged(bool value)
		{
			// Resetting the toggle below calls back here with false, which this check ends.
			if (value == this.employee.isTraining)
			{
				return;
			}
			// Training can only be switched on with a reachable training room that has space;
			// otherwise the toggle goes back off.
			if (value && this.employee.getReachableUnoccupiedTrainingRoom() == null)
			{
				ErrorMessageController.showErrorMessage(I18N.GetString("There are no training rooms nearby that can be reached or they are all fully occupied."));
				this.toggle.isOn = false;
				return;
			}
			this.employee.setIsTraining(value);
		}

		// Token: 0x060024FC RID: 9468 RVA: 0x0016E57C File Offset: 0x0016C77C
		private void updateIsTrainingUI()
		{
			// The listeners are swapped out while setting isOn, so showing the employee's state
			// does not call onTrainingChanged.
			Toggle.ToggleEvent onValueChanged = this.toggle.onValueChanged;
			this.toggle.onValueChanged = new Toggle.ToggleEvent();
			this.toggle.isOn = this.employee.isTraining;
			this.toggle.onValueChanged = onValueChanged;
			// At the top level training cannot be switched.
			this.toggle.interactable = (this.employee.experienceLevel < this.employee.getMaxExperienceLevel());
		}

		// Token: 0x060024FD RID: 9469 RVA: 0x0016E604 File Offset: 0x0016C804
		public void triggerTrainingTooltip()
		{
			if (this.employee.experienceLevel >= this.employee.getMaxExperienceLevel())
			{
				UITooltipController.Instance.showTooltip("Training", false, 4f);
				return;
			}
			// Each training unit is 300 s and costs 75, e.g. 1.5 units: 450 s and 112.5.
			float trainingUnits = this.employee.calculateTrainingUnitsRequiredForNextLevel();
			int trainingSeconds = Mathf.RoundToInt(trainingUnits * 300f);
			float trainingCost = trainingUnits * 75f;
			string coloredText = I18N.GetString("Train to level {0}", new object[]
			{
				this.employee.experienceLevel + 1
			}) + "\n\n" + I18N.GetString("Duration: {0}", new object[]
			{
				TextUtility.formatTime(trainingSeconds)
			}) + "\n" + I18N.GetString("Costs: {0}", new object[]
			{
				TextUtility.formatMoney(trainingCost)
			});
			UITooltipController.Instance.showTooltip(coloredText, false, 4f);
		}
	}
}
