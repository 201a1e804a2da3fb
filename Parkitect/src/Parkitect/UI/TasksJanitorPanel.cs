using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	// Token: 0x020004ED RID: 1261
	public class TasksJanitorPanel : ObjectInfoTab<Employee>
	{
		// Token: 0x04001C24 RID: 7204
		[SerializeField]
		private Toggle sweepPathsToggle;

		// Token: 0x04001C25 RID: 7205
		[SerializeField]
		private Toggle emptyTrashBinsToggle;

		// Token: 0x04001C26 RID: 7206
		[SerializeField]
		private Toggle cleanShopsToggle;

		// Token: 0x0600250D RID: 9485 RVA: 0x0016EA08 File Offset: 0x0016CC08
		public override void setObject(Employee employee)
		{
			base.setObject(employee);
			// This panel is for Janitors only. For any other employee the as cast yields null, and
			// reading the task flags would throw.
			Janitor janitor = employee as Janitor;
			// Setting isOn can fire the change handlers below, which write the same value back.
			this.sweepPathsToggle.isOn = janitor.taskSweepPaths;
			this.emptyTrashBinsToggle.isOn = janitor.taskEmptyTrashBins;
			this.cleanShopsToggle.isOn = janitor.taskCleanShops;
		}

		// Token: 0x0600250E RID: 9486 RVA: 0x0016EA58 File Offset: 0x0016CC58
		public void onSweepPathsChanged(bool enabled)
		{
			(base.getObject() as Janitor).taskSweepPaths = enabled;
		}

		// Token: 0x0600250F RID: 9487 RVA: 0x0016EA6B File Offset: 0x0016CC6B
		public void onEmptyTrashBinsChanged(bool enabled)
		{
			(base.getObject() as Janitor).taskEmptyTrashBins = enabled;
		}

		// Token: 0x06002510 RID: 9488 RVA: 0x0016EA7E File Offset: 0x0016CC7E
		public void onCleanShopsChanged(bool enabled)
		{
			(base.getObject() as Janitor).taskCleanShops = enabled;
		}
	}
}
