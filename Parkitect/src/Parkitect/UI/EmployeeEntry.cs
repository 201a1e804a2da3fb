/*
 * Binds one employee to a staff list row. setObject, built on PersonEntry's version, stores the
 * employee, shows its zone in the dropdown, shows or hides the training toggle and experience bar,
 * and subscribes to zone-change events; unbind removes that subscription. setAssignedZone writes a
 * dropdown choice back to the employee, whose zone-change event then refreshes the dropdown. fire
 * asks for confirmation before killing the employee.
 */
using Parkitect.UI.Extensions;
namespace Parkitect.UI
{
    using UnityEngine;
    using UnityEngine.UI;

    public class EmployeeEntry : PersonEntry<Employee>
    {

        [SerializeField] private ZoneSelectionDropdown zoneSelectionDropdown;
        [SerializeField] private EmployeeExperienceLevelBar employeeExperienceLevelBar;
        [SerializeField] private EmployeeTrainingToggle employeeTrainingToggle;

        private Sort sort;

        public override void setObject(Employee employee)
        {
            base.setObject(employee);
            this.updateAssignedZoneUI();

            // With a maximum experience level of 0 or less, the toggle and bar are hidden and
            // never given this employee.
            if (employee.getMaxExperienceLevel() <= 0)
            {
                this.employeeTrainingToggle.gameObject.SetActive(false);
                this.employeeExperienceLevelBar.gameObject.SetActive(false);
            }
            else
            {
                this.employeeTrainingToggle.gameObject.SetActive(true);
                this.employeeTrainingToggle.setEmployee(employee);

                this.employeeExperienceLevelBar.gameObject.SetActive(true);
                this.employeeExperienceLevelBar.setEmployee(employee);
            }

            // Subscribes after base.setObject so getObject already returns this employee; unbind
            // must run before the row is bound to another employee, or this handler stays on the
            // old one.
            this.getObject().OnAssignedToZoneChanged.mainThreadEvent += this.updateAssignedZoneUI;
        }

        protected override void unbind()
        {
            base.unbind();
            this.getObject().OnAssignedToZoneChanged.mainThreadEvent -= this.updateAssignedZoneUI;
        }

        public void fire(RectTransform buttonRectTransform)
        {
            // The kill runs only inside the confirm callback, and the employee is read through
            // getObject when the player confirms, not when the button is clicked.
            ConfirmationBubble.launch(buttonRectTransform, (() =>
            {
                this.getObject().Kill();
            }));
        }

        private void updateAssignedZoneUI()
        {
            // The dropdown reference may be unset; rows without one skip the refresh.
            if (this.zoneSelectionDropdown != null)
            {
                this.zoneSelectionDropdown.setSelectedZone(this.getObject().assignedToZone);
            }
        }

        public void setAssignedZone(Zone zone)
        {
            this.getObject().setAssignedToZone(zone);
        }

        public void setSort(Sort sort)
        {
            if (this.sort == sort) return;
            this.sort = sort;
        }

        public enum Sort
        {
            ALPHABETICAL,
            ZONE
        }

    }
}
