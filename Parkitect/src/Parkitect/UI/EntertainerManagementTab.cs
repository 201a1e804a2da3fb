/*
 * Entertainer hiring tab; supplies the Entertainer prefab to the shared tab logic.
 */
namespace Parkitect.UI
{
    public class EntertainerManagementTab : EmployeeManagementTab<Entertainer>
    {
        protected override Prefabs getEmployeePrefab()
        {
            return Prefabs.Entertainer;
        }
    }
}
