using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	// Token: 0x020004E2 RID: 1250
	public class EmployeeInfoWindow : PersonInfoWindow<Employee>
	{
	}
}
