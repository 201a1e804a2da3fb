using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	// Token: 0x020004EE RID: 1262
	public class TasksMechanicPanel : ObjectInfoTab<Employee>
	{
		// Token: 0x04001C27 RID: 7207
		[SerializeField]
		private Toggle maintainRidesToggle;

		// Token: 0x04001C28 RID: 7208
		[SerializeField]
		private Toggle repairRidesToggle;

		// Token: 0x04001C29 RID: 7209
		[SerializeField]
		private Toggle repairVandalismToggle;

		// Token: 0x06002512 RID: 9490 RVA: 0x0016EA98 File Offset: 0x0016CC98
		public override void setObject(Employee employee)
		{
			base.setObject(employee);
			// This panel is for Mechanics only. For any other employee the as cast yields null,
			// and reading the task flags would throw.
			Mechanic mechanic = employee as Mechanic;
			// Setting isOn can fire the change handlers below, which write the same value back.
			this.maintainRidesToggle.isOn = mechanic.taskMaintainRides;
			this.repairRidesToggle.isOn = mechanic.taskRepairRides;
			this.repairVandalismToggle.isOn = mechanic.taskRepairVandalism;
		}

		// Token: 0x06002513 RID: 9491 RVA: 0x0016EAE8 File Offset: 0x0016CCE8
		public void onMaintainRidesChanged(bool enabled)
		{
			(base.getObject() as Mechanic).taskMaintainRides = enabled;
		}

		// Token: 0x06002514 RID: 9492 RVA: 0x0016EAFB File Offset: 0x0016CCFB
		public void onRepairRidesChanged(bool enabled)
		{
			(base.getObject() as Mechanic).taskRepairRides = enabled;
		}

		// Token: 0x06002515 RID: 9493 RVA: 0x0016EB0E File Offset: 0x0016CD0E
		public void onRepairVandalismChanged(bool enabled)
		{
			(base.getObject() as Mechanic).taskRepairVandalism = enabled;
		}
	}
}
