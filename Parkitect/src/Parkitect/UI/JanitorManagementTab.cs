/*
 * Janitor hiring tab; supplies the Janitor prefab to the shared tab logic.
 */
namespace Parkitect.UI
{
    public class JanitorManagementTab : EmployeeManagementTab<Janitor>
    {
        protected override Prefabs getEmployeePrefab()
        {
            return Prefabs.Janitor;
        }
    }
}
