/*
 * Mechanic hiring tab; supplies the Mechanic prefab to the shared tab logic.
 */
namespace Parkitect.UI
{
    public class MechanicManagementTab : EmployeeManagementTab<Mechanic>
    {
        protected override Prefabs getEmployeePrefab()
        {
            return Prefabs.Mechanic;
        }
    }
}
