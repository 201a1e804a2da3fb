using System.Text;
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
	// Token: 0x020004E0 RID: 1248
	public class EmployeeInfoTab : PersonInfoTab<Employee>
	{
		// Token: 0x04001C06 RID: 7174
		[SerializeField]
		private RectTransform employeeSettingsContent;

		// Token: 0x04001C07 RID: 7175
		[SerializeField]
		private TMP_Dropdown costumeSelectionDropdown;

		// Token: 0x04001C08 RID: 7176
		[SerializeField]
		private ZoneSelectionDropdown zoneSelectionDropdown;

		// Token: 0x04001C09 RID: 7177
		[SerializeField]
		private TextMeshProUGUI zoneContentText;

		// Token: 0x04001C0A RID: 7178
		[SerializeField]
		private TextMeshProUGUI infoText;

		// Token: 0x04001C0B RID: 7179
		[SerializeField]
		private EmployeeExperienceLevelBar employeeExperienceLevelBar;

		// Token: 0x04001C0C RID: 7180
		[SerializeField]
		private EmployeeTrainingToggle trainingToggle;

		// Token: 0x060024D7 RID: 9431 RVA: 0x0016DB44 File Offset: 0x0016BD44
		public override void setObject(Employee employee)
		{
			base.setObject(employee);
			// An employee type without a settings panel returns null and nothing is added. Passing
			// false to SetParent makes the panel take its layout from employeeSettingsContent
			// instead of keeping its world position.
			RectTransform settingsUIPanel = employee.getSettingsUIPanel();
			if (settingsUIPanel != null)
			{
				settingsUIPanel.transform.SetParent(this.employeeSettingsContent, false);
			}
			this.costumeSelectionDropdown.gameObject.SetActive(false);
			// A maximum level of zero or less means this employee has no experience levels, so the
			// training toggle and the level bar are both hidden.
			if (employee.getMaxExperienceLevel() <= 0)
			{
				this.trainingToggle.gameObject.SetActive(false);
				this.employeeExperienceLevelBar.gameObject.SetActive(false);
			}
			else
			{
				this.trainingToggle.gameObject.SetActive(true);
				this.trainingToggle.setEmployee(employee);
				this.employeeExperienceLevelBar.gameObject.SetActive(true);
				this.employeeExperienceLevelBar.setEmployee(employee);
			}
			// Fill in both texts once before subscribing. Later changes arrive through the events
			// below.
			this.updateAssignedZoneUI();
			this.updateInfoTextUI();
			// These two subscriptions are removed in onWindowClose, and the pairs must stay
			// matched.
			employee.OnCompletedTasksStatChanged.mainThreadEvent += this.updateInfoTextUI;
			employee.OnAssignedToZoneChanged.mainThreadEvent += this.updateAssignedZoneUI;
		}

		// Token: 0x060024D8 RID: 9432 RVA: 0x0016DC31 File Offset: 0x0016BE31
		public void setAssignedZone(Zone zone)
		{
			base.getObject().setAssignedToZone(zone);
		}

		// Token: 0x060024D9 RID: 9433 RVA: 0x0016DC44 File Offset: 0x0016BE44
		protected override void onWindowClose(UIWindowFrame window)
		{
			base.onWindowClose(window);
			base.getObject().OnCompletedTasksStatChanged.mainThreadEvent -= this.updateInfoTextUI;
			base.getObject().OnAssignedToZoneChanged.mainThreadEvent -= this.updateAssignedZoneUI;
		}

		// Token: 0x060024DA RID: 9434 RVA: 0x0016DC94 File Offset: 0x0016BE94
		private void updateZoneContentsTextUI()
		{
			Zone assignedToZone = base.getObject().assignedToZone;
			// The text starts hidden, so no zone, or an employee that is neither Mechanic nor
			// Handyman, leaves it hidden.
			this.zoneContentText.gameObject.SetActive(false);
			if (assignedToZone == null)
			{
				return;
			}
			StringBuilder stringBuilder = new StringBuilder();
			if (base.getObject() is Mechanic)
			{
				// Mechanics list the attractions whose exit lies in the zone, handymen list the
				// zone's shops, and names are joined with ", ".
				foreach (Attraction attraction in assignedToZone.getAttractionsWithExitInZone())
				{
					if (stringBuilder.Length > 0)
					{
						stringBuilder.Append(", ");
					}
					stringBuilder.Append(attraction.getCustomizedColorizedName());
				}
				this.zoneContentText.gameObject.SetActive(true);
			}
			else if (base.getObject() is Handyman)
			{
				foreach (ProductShop productShop in assignedToZone.getProductShopsInZone())
				{
					if (stringBuilder.Length > 0)
					{
						stringBuilder.Append(", ");
					}
					stringBuilder.Append(productShop.getCustomizedColorizedName());
				}
				this.zoneContentText.gameObject.SetActive(true);
			}
			// An empty list shows the localized "nothing" instead of a blank.
			if (stringBuilder.Length == 0)
			{
				stringBuilder.Append(I18N.GetString("nothing"));
			}
			this.zoneContentText.text = I18N.GetString("Zone contains: {0}", new object[]
			{
				stringBuilder
			});
		}

		// Token: 0x060024DB RID: 9435 RVA: 0x0016DE40 File Offset: 0x0016C040
		private void updateInfoTextUI()
		{
			string text = I18N.GetString("Hired: {0}", new object[]
			{
				TextUtility.formatDate(base.getObject().spawnedAtTime)
			});
			// The hired date is on the first line and the completed tasks are on the second.
			text = text + "\n" + base.getObject().getCompletedTasksString();
			this.infoText.text = text;
		}

		// Token: 0x060024DC RID: 9436 RVA: 0x0016DEA0 File Offset: 0x0016C0A0
		private void updateAssignedZoneUI()
		{
			// Sync the dropdown first; the contents text then reads the same assigned zone.
			this.zoneSelectionDropdown.setSelectedZone(base.getObject().assignedToZone);
			this.updateZoneContentsTextUI();
		}

		// Token: 0x060024DD RID: 9437 RVA: 0x0016DEC0 File Offset: 0x0016C0C0
		public void fire(RectTransform buttonRectTransform)
		{
			// Kill is not called directly; it is handed to the confirmation bubble as its
			// callback.
			ConfirmationBubble.launch(buttonRectTransform, delegate()
			{
				base.getObject().Kill();
			});
		}

		// Token: 0x060024DE RID: 9438 RVA: 0x0016DEE4 File Offset: 0x0016C0E4
		public void onCostumeChanged(int index)
		{
			// index must be a valid position in this employee's costumes list.
			EmployeeCostume costume = base.getObject().costumes[index];
			base.getObject().applyCostume(costume);
		}
	}
}
