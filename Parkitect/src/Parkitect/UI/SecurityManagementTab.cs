/*
 * Security hiring tab; supplies the Security prefab to the shared tab logic.
 */
namespace Parkitect.UI
{
    public class SecurityManagementTab : EmployeeManagementTab<Security>
    {
        protected override Prefabs getEmployeePrefab()
        {
            return Prefabs.Security;
        }
    }
}
