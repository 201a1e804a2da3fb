/*
 * Defines two overview tabs that each keep a sortable list panel of park objects, one for
 * attractions and one for employees. Awake sets up each panel with an entry prefab, the tab's own
 * comparison method, a view action that pushes the current sort mode into every entry, and a
 * filter-word extractor. It also fills the sort dropdown and selects the saved index. The list is
 * rebuilt on enable and then follows add and remove events. onSortChanged casts the dropdown index
 * to the entry's Sort enum, stores it in Settings and refreshes the panel, which makes the
 * comparer read the new mode. The attractions tab can also open or close all attractions at once.
 */
using UnityEngine;
using TMPro;
using System;

namespace Parkitect.UI
{
    public class AttractionsOverviewTab : MonoBehaviour
    {
        [SerializeField] private Transform contentPanel;
        [SerializeField] private TMP_Dropdown sortDropdown;

        private UIListPanel attractionListPanel;
        private AttractionListEntry.Sort sort;

        private void Awake()
        {
            attractionListPanel = contentPanel.GetComponent<UIListPanel>();
            attractionListPanel.setEntryUIGO(UIAssetManager.Instance.attractionListEntryGO);
            attractionListPanel.setSortMethod(sortAttractions);
            attractionListPanel.setUpdateViewAction(setEntrySort);
            attractionListPanel.setFilterWordsExtractor(UIListPanelDelegates.FilterWordsCustomizableNameObject);

            // The option order must match the AttractionListEntry.Sort values, since onSortChanged
            // casts the index directly; any index not tested in sortAttractions falls back to
            // sorting by name.
            sortDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Alphabetical")));
            sortDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Profit last month")));
            sortDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Total Profit")));
            sortDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Satisfaction")));
            sortDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Excitement")));
            sortDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Intensity")));
            sortDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Nausea")));
            sortDropdown.RefreshShownValue();

            // The saved index is selected here, while the sort field itself is assigned only
            // inside onSortChanged.
            sortDropdown.value = Settings.Instance.attractionSortOrder;
        }

        private void OnEnable()
        {
            updateAttractionList();

            EventManager.Instance.OnAttractionAdded += addAttractionEntry;
            EventManager.Instance.OnAttractionRemoved += onAttractionRemoved;
        }

        private void OnDisable()
        {
            // Unsubscribing is skipped while the game is quitting.
            if(GameController.Instance.isQuittingGame)
                return;

            EventManager.Instance.OnAttractionAdded -= addAttractionEntry;
            EventManager.Instance.OnAttractionRemoved -= onAttractionRemoved;
        }
        
        private void updateAttractionList()
        {
            attractionListPanel.clear();
            foreach (Attraction a in GameController.Instance.park.getAttractions())
                addAttractionEntry(a);
        }

        private void addAttractionEntry(Attraction attraction)
        {
            attractionListPanel.addEntry(attraction);
        }

        private void onAttractionRemoved(Attraction attraction)
        {
            attractionListPanel.removeEntry(attraction);
        }

        /// <summary>
        /// Only attractions that are currently open get their state changed.
        /// </summary>
        public void closeAll()
        {
            foreach (Attraction a in GameController.Instance.park.getAttractions())
            {
                if(a.isOpened())
                    a.setState(Attraction.State.CLOSED);
            }
        }

        public void openAll()
        {
            foreach (Attraction a in GameController.Instance.park.getAttractions())
            {
                if (!a.isOpened())
                {
                    string errorMsg;
                    // Attractions that cannot open are skipped, and the error message is dropped.
                    if (a.canOpen(out errorMsg))
                        a.setState(Attraction.State.OPENED);
                }
            }
        }

        public void onSortChanged(int index)
        {
            Settings.Instance.attractionSortOrder = index;
            sort = (AttractionListEntry.Sort)index;
            // The refresh re-sorts with the new mode and reapplies setEntrySort to the entries.
            attractionListPanel.refresh();
        }

        private void setEntrySort(IUIListPanelEntry entryUI)
        {
            // The panel is built with the attraction entry prefab, so each entry passed in is
            // expected to be an AttractionListEntry.
            var attractionEntry = entryUI as AttractionListEntry;
            attractionEntry.setSort(sort);
        }

        /// <summary>
        /// A value that is not an Attraction goes after any attraction. Numeric modes compare b
        /// against a, so the order is descending; for example, profits of 50 and 120 put the 120
        /// attraction first. The default mode sorts names in ascending order.
        /// </summary>
        public int sortAttractions(object x, object y)
        {
            Attraction a = x as Attraction;
            if(a == null)
                return 1;

            Attraction b = y as Attraction;
            if (b == null)
                return -1;

            if (sort == AttractionListEntry.Sort.PROFIT_LAST_MONTH)
                return b.getProfitLastMonth().CompareTo(a.getProfitLastMonth());
            if (sort == AttractionListEntry.Sort.PROFIT_TOTAL)
                return b.getTotalProfit().CompareTo(a.getTotalProfit());
            if (sort == AttractionListEntry.Sort.SATISFACTION)
                return b.getSatisfactionRate().CompareTo(a.getSatisfactionRate());
            if (sort == AttractionListEntry.Sort.EXCITEMENT)
                return b.getExcitementRating().CompareTo(a.getExcitementRating());
            if (sort == AttractionListEntry.Sort.INTENSITY)
                return b.getIntensityRating().CompareTo(a.getIntensityRating());
            if (sort == AttractionListEntry.Sort.NAUSEA)
                return b.getNauseaRating().CompareTo(a.getNauseaRating());
            
            return a.getCustomizedName().CompareTo(b.getCustomizedName());
        }
    }

    public class EmployeeOverviewTab : MonoBehaviour
    {
        [SerializeField] private Transform contentPanel;
        [SerializeField] private TMP_Dropdown sortDropdown;

        private UIListPanel employeeListPanel;
        private EmployeeEntry.Sort sort;

        private void Awake()
        {
            employeeListPanel = contentPanel.GetComponent<UIListPanel>();
            employeeListPanel.setEntryUIGO(UIAssetManager.Instance.employeeEntryGO);
            employeeListPanel.setSortMethod(sortEmployees);
            employeeListPanel.setUpdateViewAction(setEntrySort);
            employeeListPanel.setFilterWordsExtractor(UIListPanelDelegates.FilterWordsSerializedMonoBehaviour);

            // The options follow the EmployeeEntry.Sort order, because onSortChanged casts the
            // index directly.
            sortDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Alphabetical")));
            sortDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Zone")));
            sortDropdown.RefreshShownValue();
            
            sortDropdown.value = Settings.Instance.employeeSortOrder;
        }

        private void OnEnable()
        {
            updateEmployeeList();

            EventManager.Instance.OnEmployeeAdded += addEmployeeEntry;
            EventManager.Instance.OnEmployeeRemoved += onEmployeeRemoved;

            EventManager.Instance.OnEmployeeAssignedToZone += onEmployeeAssignedToZone;
        }

        private void OnDisable()
        {
            // Unsubscribing is skipped while the game is quitting.
            if(GameController.Instance.isQuittingGame)
                return;

            EventManager.Instance.OnEmployeeAdded -= addEmployeeEntry;
            EventManager.Instance.OnEmployeeRemoved -= onEmployeeRemoved;

            EventManager.Instance.OnEmployeeAssignedToZone -= onEmployeeAssignedToZone;
        }

        private void updateEmployeeList()
        {
            employeeListPanel.clear();
            foreach (Employee e in GameController.Instance.park.getEmployees())
                addEmployeeEntry(e);
        }

        /// <summary>
        /// A zone assignment can change the order only under zone sorting, so in any other mode the
        /// panel is not refreshed.
        /// </summary>
        private void onEmployeeAssignedToZone(Employee employee, Zone zone)
        {
            if (sort == EmployeeEntry.Sort.ZONE)
                employeeListPanel.refresh();
        }

        private void addEmployeeEntry(Employee employee)
        {
            employeeListPanel.addEntry(employee);
        }

        private void onEmployeeRemoved(Employee employee)
        {
            employeeListPanel.removeEntry(employee);
        }

        public void onSortChanged(int index)
        {
            Settings.Instance.employeeSortOrder = index;
            sort = (EmployeeEntry.Sort)index;
            employeeListPanel.refresh();
        }

        private void setEntrySort(IUIListPanelEntry entryUI)
        {
            var employeeEntry = entryUI as EmployeeEntry;
            // The panel is built with the employee entry prefab, so each entry passed in is
            // expected to be an EmployeeEntry.
            employeeEntry.setSort(sort);
        }

        /// <summary>
        /// A value that is not an Employee goes after any employee. Under zone sorting, equal
        /// zones, including both null, return 0 with no tie-break. When b has a zone, its CompareTo
        /// against a's zone decides the order; when b has none and a has one, a goes first. Every
        /// other mode uses the shared people sort.
        /// </summary>
        public int sortEmployees(object x, object y)
        {
            Employee a = x as Employee;
            if (a == null)
                return 1;

            Employee b = y as Employee;
            if (b == null)
                return -1;

            if (sort == EmployeeEntry.Sort.ZONE)
            {
                if (b.assignedToZone == a.assignedToZone)
                    return 0;

                if (b.assignedToZone != null)
                    return b.assignedToZone.CompareTo(a.assignedToZone);

                return -1;
            }

            return UIListPanelDelegates.SortPeople(x, y);
        }
    }
}
