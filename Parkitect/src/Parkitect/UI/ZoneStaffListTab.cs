using System.Collections.Generic;
using UnityEngine;

namespace Parkitect.UI
{
    /// <summary>
    /// Listing UI for a @Zone handles proper display of employees assigned to the listing
    /// </summary>
    public class ZoneStaffListTab : ObjectInfoTab<Zone>
    {
        [SerializeField] private UIListPanel employeeListPanel;
        /// <summary>
        /// At most one pip per employee. markEmployee refuses a second one, and unmarkEmployee is
        /// the only place a pip is killed.
        /// </summary>
        private Dictionary<Employee, InfoPip> pips = new Dictionary<Employee, InfoPip>();

        private Zone zone;

        /// <summary>
        /// Sets the zone information for this tab.
        /// </summary>
        /// <param name="zone">Zone</param>
        public override void setObject(Zone zone)
        {
            base.setObject(zone);

            employeeListPanel.setEntryUIGO(ScriptableSingleton<UIAssetManager>.Instance.employeeEntryGO);

            this.zone = zone;
        }

        /// <summary>
        /// Event that occurs when the object is enabled.  We update the list and add events we need.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            // The list is rebuilt before subscribing, and updateEmployeeList clears the panel
            // first, so re-enabling does not duplicate entries. These subscriptions must stay
            // paired with the removals in OnDisable.
            updateEmployeeList();
            EventManager.Instance.OnEmployeeAssignedToZone += onEmployeeAssignedToZone;
            EventManager.Instance.OnEmployeeRemoved += onEmployeeRemoved;
        }

        /// <summary>
        /// Updates the employee list to show all employees assigned to this zone
        /// </summary>
        private void updateEmployeeList()
        {
            this.employeeListPanel.clear();
            
            var sound = false;
            foreach (var employee in GameController.Instance.park.getEmployees())
            {
                if (employee.assignedToZone != zone)
                {
                    continue;
                }

                // The |= collects results so the "in" sound plays once for the whole batch, and
                // only if at least one new pip was made.
                sound |= this.markEmployee(employee);
                this.employeeListPanel.addEntry(employee);
            }

            if (sound)
            {
                ScriptableSingleton<SoundAssetManager>.Instance.uiWorkerIconsIn.play2D(-1);
            }
        }

        /// <summary>
        /// Call when the tab is disabled so that we can clean up.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();

            bool sound = false;

            // Every park employee is passed, not just this zone's, because unmarkEmployee returns
            // false for anyone without a pip.
            foreach (Employee employee in GameController.Instance.park.getEmployees())
            {
                sound |= this.unmarkEmployee(employee);
            }
            if (sound)
            {
                ScriptableSingleton<SoundAssetManager>.Instance.uiWorkerIconsOut.play2D(-1);
            }

            EventManager.Instance.OnEmployeeAssignedToZone -= onEmployeeAssignedToZone;
            EventManager.Instance.OnEmployeeRemoved -= onEmployeeRemoved;
        }

        /// <summary>
        /// Handles when an employee is assigned to the zone.  Adds/removes them properly.
        /// </summary>
        /// <param name="employee">Employee that was assigned.</param>
        /// <param name="zone">Zone that the employee was assigned to.</param>
        private void onEmployeeAssignedToZone(Employee employee, Zone zone)
        {
            // An assignment to any other zone removes the employee here. unmarkEmployee does
            // nothing if the employee had no pip.
            if (zone == this.zone)
            {
                this.markEmployee(employee);
                employeeListPanel.addEntry(employee);
            }
            else
            {
                this.unmarkEmployee(employee);
                this.employeeListPanel.removeEntry(employee);
            }
        }

        /// <summary>
        /// Event that triggers when an employee is removed from the park.  Call so we can update properly.
        /// </summary>
        /// <param name="employee">Employee that was removed.</param>
        private void onEmployeeRemoved(Employee employee)
        {
            this.unmarkEmployee(employee);
            this.employeeListPanel.removeEntry(employee);
        }
        
        private bool markEmployee(Employee employee)
        {
            // An employee who already has a pip gets no second one, so a repeated assignment event
            // does not stack pips.
            if (employee.assignedToZone != getObject() || this.pips.ContainsKey(employee))
            {
                return false;
            }

            // The pip prefab is chosen by the employee's prefab type. The pip follows the
            // employee's transform, and clicking it opens their info window.
            InfoPip pip = UnityEngine.Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.employeeTypePips[employee.getPrefabType()]);
            pip.OnClicked += () => { employee.onOpenInfoWindow(); };
            pip.target = employee.transform;
            this.pips.Add(employee,pip);

            return true;
        }

        /// <summary>
        /// Returns true only when a pip was actually killed, so the "out" sound plays only when
        /// something disappeared.
        /// </summary>
        private bool unmarkEmployee(Employee employee)
        {
            if (!this.pips.ContainsKey(employee))
            {
                return false;
            }
            this.pips[employee].Kill();
            this.pips.Remove(employee);

            return true;
        }
    }
}
