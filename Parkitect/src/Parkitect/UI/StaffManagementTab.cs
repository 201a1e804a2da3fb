/*
 * Lists every park employee, of all types, as EmployeeEntry rows while the tab is enabled. An
 * addition appends one row through the event. Any removal destroys all rows and rebuilds them from
 * the park's current list.
 */
namespace Parkitect.UI
{
    using UnityEngine;

    public class StaffManagementTab : MonoBehaviour
    {

        [SerializeField] private Transform employeesContentPanel;

        private void OnEnable()
        {
            updateEmployeeList();
            EventManager.Instance.OnEmployeeAdded += this.addEmployeeEntry;
            EventManager.Instance.OnEmployeeRemoved += this.onEmployeeRemoved;
        }

        private void OnDisable()
        {
            if(GameController.Instance.isQuittingGame)
                return;

            EventManager.Instance.OnEmployeeAdded -= this.addEmployeeEntry;
            EventManager.Instance.OnEmployeeRemoved -= this.onEmployeeRemoved;
        }

        private void updateEmployeeList()
        {
            // Destroy is deferred to the end of the frame, so destroying children while
            // enumerating the transform does not disturb the loop.
            foreach (Transform child in this.employeesContentPanel)
            {
                Destroy(child.gameObject);
            }

            foreach (var e in GameController.Instance.park.getEmployees())
            {
                this.addEmployeeEntry(e);
            }
        }

        private void addEmployeeEntry(Employee employee)
        {
            var employeeEntry = Instantiate<EmployeeEntry>(ScriptableSingleton<UIAssetManager>.Instance.employeeEntryGO);
            // Binding before parenting means the row already shows this employee and listens for
            // zone changes when it enters the panel.
            employeeEntry.setObject(employee);
            employeeEntry.transform.SetParent(this.employeesContentPanel, false);
        }

        private void onEmployeeRemoved(Employee employee)
        {
            this.updateEmployeeList();
        }
    }
}
