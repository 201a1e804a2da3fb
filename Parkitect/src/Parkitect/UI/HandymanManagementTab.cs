/*
 * Handyman hiring tab; supplies the Handyman prefab to the shared tab logic.
 */
namespace Parkitect.UI
{
    public class HandymanManagementTab : EmployeeManagementTab<Handyman>
    {
        protected override Prefabs getEmployeePrefab()
        {
            return Prefabs.Handyman;
        }
    }
}
