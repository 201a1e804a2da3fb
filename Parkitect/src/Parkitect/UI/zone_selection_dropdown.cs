using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Parkitect.UI
{
    /// <summary>
    /// Unity Event that passes a @Zone to subscribers when a new zone is selected
    /// </summary>
    [System.Serializable]
    public class OnSelectedZoneChanged : UnityEvent<Zone>
    {
    }

    /// <summary>
    /// UI mechanism that populates a dropdown with zones available in a park.  Fires an event when the user selects 
    /// a specific zone.
    /// </summary>
    public class ZoneSelectionDropdown : MonoBehaviour
    {
        [SerializeField] private OnSelectedZoneChanged onSelectedZoneChanged;

        private TMP_Dropdown dropdown;

        private Zone selectedZone;

        private List<Zone> loadedZones = new List<Zone>();

        /// <summary>
        /// Event that triggers when the dropdown is chosen, and sets defaults.
        /// </summary>
        private void Awake()
        {
            this.dropdown = this.GetComponent<TMP_Dropdown>();

            this.loadZonesData();
            
            //add handler for zone updates
            GameController.Instance.park.OnZonesChanged += this.loadZonesData;
        }

        /// <summary>
        /// Event that triggers when the user selects a different zone via the dropdown
        /// </summary>
        /// <param name="index">Index of the dropdown option that was selected</param>
        public void onValueChanged(int index)
        {
            // Option 0 is the "no zone" entry, so option n maps to loadedZones[n - 1]. Indices
            // outside the list select no zone.
            if (index <= 0 || index > loadedZones.Count)
            {
                this.setSelectedZone(null);
            }
            else
            {
                this.setSelectedZone(loadedZones[index - 1]);
            }
        }

        /// <summary>
        /// Loads the available zone data from the currently loaded park into the UI dropdown.
        /// </summary>
        private void loadZonesData()
        {
            // Options and loadedZones are rebuilt together, so each option position stays exactly
            // one ahead of its list position.
            this.loadedZones.Clear();
            this.dropdown.options.Clear();

            TMP_Dropdown.OptionData defaultOption = new TMP_Dropdown.OptionData();
            defaultOption.text = I18N.GetString("No zone, work where needed");
            this.dropdown.options.Add(defaultOption);

            foreach (Zone zone in GameController.Instance.park.getZones())
            {
                TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData();
                option.text = zone.Name;
                this.dropdown.options.Add(option);

                this.loadedZones.Add(zone);
            }

            this.dropdown.RefreshShownValue();

            // After a rebuild, the selection is kept on the same zone wherever it now sits.
            this.updateDropdownValue();
        }

        /// <summary>
        /// Updates the dropdown's value to the corresponding value for the selected zone
        /// </summary>
        private void updateDropdownValue()
        {
            if (this.selectedZone == null)
            {
                this.dropdown.value = 0;
            }
            else
            {
                // A zone that is no longer listed shows option 0. selectedZone itself is not
                // cleared here, so no change event fires from this path.
                int index = this.loadedZones.IndexOf(this.selectedZone);
                if (index < 0)
                {
                    //if the selected zone was deleted, back to default 
                    index = 0;
                }
                else
                {
                    index++;
                }

                this.dropdown.value = index;
            }
        }

        /// <summary>
        /// Sets the @Zone that is selected in the dropdown.
        /// </summary>
        /// <param name="zone">@Zone to select, or null to not select a zone.  Will trigger an event if the zone selected is 
        /// different.</param>
        public void setSelectedZone(Zone zone)
        {
            // Selecting the same zone returns early, so the event fires only on a real change.
            // This also ends re-entry if the dropdown's value change calls back into
            // onValueChanged.
            if (zone == this.selectedZone)
            {
                return;
            }

            this.selectedZone = zone;

            // The dropdown is updated before subscribers are told, so they see a matching display.
            this.updateDropdownValue();

            this.onSelectedZoneChanged.Invoke(zone);
        }

        /// <summary>
        /// Returns the @Zone for the selection in the dropdown
        /// </summary>
        /// <returns>Zone selected in the dropdown</returns>
        public Zone getSelectedZone()
        {
            return this.selectedZone;
        }
    }
}
