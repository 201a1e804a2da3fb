using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	// Token: 0x020004DF RID: 1247
	public class EmployeeExperienceLevelBar : MonoBehaviour
	{
		// Token: 0x04001C03 RID: 7171
		[SerializeField]
		private Slider experienceSlider;

		// Token: 0x04001C04 RID: 7172
		[SerializeField]
		private TextMeshProUGUI experienceLevelText;

		// Token: 0x04001C05 RID: 7173
		private Employee employee;

		// Token: 0x060024D2 RID: 9426 RVA: 0x0016DA32 File Offset: 0x0016BC32
		public void setEmployee(Employee employee)
		{
			// Unbinding first keeps exactly one subscription when the bar is reused for another
			// employee.
			this.unbind();
			this.employee = employee;
			employee.OnCompletedTasksStatChanged.mainThreadEvent += this.updateExperienceUI;
			this.updateExperienceUI();
		}

		// Token: 0x060024D3 RID: 9427 RVA: 0x0016DA5D File Offset: 0x0016BC5D
		private void OnDisable()
		{
			// While disabled the bar is not bound, so setEmployee has to be called again after
			// enabling.
			this.unbind();
		}

		// Token: 0x060024D4 RID: 9428 RVA: 0x0016DA68 File Offset: 0x0016BC68
		private void unbind()
		{
			if (this.employee != null)
			{
				this.employee.OnCompletedTasksStatChanged.mainThreadEvent -= this.updateExperienceUI;
				this.employee = null;
			}
		}

		// Token: 0x060024D5 RID: 9429 RVA: 0x0016DA98 File Offset: 0x0016BC98
		private void updateExperienceUI()
		{
			// At the top level the bar is full; below it, it shows the fraction toward the next
			// level, e.g. 2.35 gives 0.35.
			if (this.employee.experienceLevel >= this.employee.getMaxExperienceLevel())
			{
				this.experienceSlider.value = 1f;
			}
			else
			{
				float exactExperienceLevel = this.employee.calculateExperienceLevel();
				this.experienceSlider.value = exactExperienceLevel - Mathf.FloorToInt(exactExperienceLevel);
			}
			// Levels are stored from 0 but shown from 1.
			this.experienceLevelText.text = I18N.GetString("Level {0}", new object[]
			{
				this.employee.experienceLevel + 1
			});
		}
	}
}
