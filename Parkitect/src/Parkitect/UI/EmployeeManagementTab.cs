/*
 * Drives one hiring tab for a single employee type T. It lists the park's employees of that type,
 * shows wage and headcount, lets the player pick a costume and its colors, and hires new ones.
 * Awake resolves the list panel and the template prefab that every later method reads, and Unity
 * runs it before OnEnable and Start. While enabled, the tab listens for employee add and remove
 * events and places a clickable InfoPip over each matching employee, tracked in pips so no
 * employee gets two; disabling removes the pips and the listeners.
 */
namespace Parkitect.UI
{
    using System;
    using System.Collections.Generic;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// hire casts the spawned person to T, so getEmployeePrefab must name a prefab that produces a
    /// T.
    /// </summary>
    public abstract class EmployeeManagementTab<T> : MonoBehaviour where T : Employee
    {

        [SerializeField] private Transform contentPanel;
        [SerializeField] private TMP_Dropdown costumeSelectionDropdown;
        [SerializeField] private ColorPickerButton colorPickerButton;
        [SerializeField] private TMP_Text wageText;
        [SerializeField] private Button hireButton;
        [SerializeField] private TMP_Text currentlyEmployedText;

        private UIListPanel employeeListPanel;
        /// <summary>
        /// Holds one pip per marked employee; markEmployee and unmarkEmployee test key presence,
        /// which stops duplicate pips and double kills.
        /// </summary>
        private Dictionary<Employee, InfoPip> pips = new Dictionary<Employee, InfoPip>();

        /// <summary>
        /// Static, so the last costume choice per concrete employee type is shared by all tabs and
        /// survives closing the tab; Start reads it with the indexer, which throws
        /// KeyNotFoundException for a type missing here.
        /// </summary>
        private static readonly Dictionary<Type, int> selectedCostumes = new Dictionary<Type, int>()
        {
            {typeof(Janitor), 0 },
            {typeof(Handyman), 0 },
            {typeof(Mechanic), 0 },
            {typeof(Security), 0 },
            {typeof(Entertainer), 0 }
        };

        /// <summary>
        /// Template prefab, not a spawned employee; only its wage, costumes and runtime type are
        /// read.
        /// </summary>
        private Employee employeeGO;

        /// <summary>
        /// Kept so the tooltip can be destroyed once the park has a spawn point.
        /// </summary>
        private UITooltip needSpawnTooltip;

        protected abstract Prefabs getEmployeePrefab();

        private void Awake()
        {
            this.employeeListPanel = this.contentPanel.GetComponent<UIListPanel>();
            this.employeeListPanel.setEntryUIGO(ScriptableSingleton<UIAssetManager>.Instance.employeeEntryGO);
            this.employeeGO = ScriptableSingleton<AssetManager>.Instance.getPrefab<Employee>(this.getEmployeePrefab());
        }

        private void Start()
        {
            
            this.wageText.text = I18N.GetString("{0}/month", TextUtility.formatPrice(this.employeeGO.wage));

            // With several costumes the options are rebuilt in costume order, so the dropdown
            // value equals the costume index that hire and the color handlers use; with one, the
            // dropdown is hidden and costume 0 is shown.
            if (this.employeeGO.costumes.Length > 1)
            {
                this.costumeSelectionDropdown.gameObject.SetActive(true);
                this.costumeSelectionDropdown.ClearOptions();

                for (var i = 0; i < this.employeeGO.costumes.Length; i++)
                {
                    var option = new TMP_Dropdown.OptionData(I18N.GetString(this.employeeGO.costumes[i].costumeName));
                    option.image = this.employeeGO.costumes[i].customeSprite;
                    this.costumeSelectionDropdown.options.Add(option);
                }

                // Restores this type's last choice; a stored 2 selects the third costume and loads
                // its palette.
                this.costumeSelectionDropdown.value = selectedCostumes[this.employeeGO.GetType()];
                this.updateColorPickerForCostume(this.employeeGO.costumes[this.costumeSelectionDropdown.value]);

                this.costumeSelectionDropdown.RefreshShownValue();
            }
            else
            {
                this.costumeSelectionDropdown.gameObject.SetActive(false);
                this.updateColorPickerForCostume(this.employeeGO.costumes[0]);
            }

            this.colorPickerButton.OnColorChanged += this.onEmployeeColorsChanged;
        }

        private void OnEnable()
        {
            // The sound plays only if at least one new pip was created.
            if(markEmployees())
                ScriptableSingleton<SoundAssetManager>.Instance.uiWorkerIconsIn.play2D();

            updateEmployeeList();
            updateEmployeeCountUI();

            // Hiring needs a spawn point. Without one the button is disabled and a tooltip
            // explains why; on a later enable with a spawn, that tooltip component is destroyed.
            if (GameController.Instance.park.getSpawns().Count > 0)
            {
                this.hireButton.interactable = true;

                if (this.needSpawnTooltip != null)
                {
                    Destroy(this.needSpawnTooltip);
                    this.needSpawnTooltip = null;
                }
            }
            else
            {
                this.hireButton.interactable = false;
                this.needSpawnTooltip = this.hireButton.gameObject.AddComponent<UITooltip>();
                this.needSpawnTooltip.text = I18N.GetString("You need at least 1 spawn point before you can hire an employee.");
            }

            EventManager.Instance.OnEmployeeAdded += this.onEmployeeAdded;
            EventManager.Instance.OnEmployeeRemoved += this.onEmployeeRemoved;
        }

        private void OnDisable()
        {
            if(GameController.Instance.isQuittingGame)
                return;

            if(unmarkEmployees())
                ScriptableSingleton<SoundAssetManager>.Instance.uiWorkerIconsOut.play2D();

            EventManager.Instance.OnEmployeeAdded -= this.onEmployeeAdded;
            EventManager.Instance.OnEmployeeRemoved -= this.onEmployeeRemoved;
        }

        private void updateEmployeeList()
        {
            this.employeeListPanel.clear();
            var employees = GameController.Instance.park.getEmployees();

            // Walks the park list from last to first, so employees [A, B, C] are added as C, B, A.
            for (var i = employees.Count - 1; i >= 0; i--)
            {
                this.addEmployeeEntry(employees[i]);
            }
        }

        private void addEmployeeEntry(Employee employee)
        {
            // Other employee types are skipped; matching ones also get a pip, which markEmployee
            // deduplicates.
            if(! (employee is T)) return;
            this.employeeListPanel.addEntry(employee);
            this.markEmployee(employee);
        }

        private void onEmployeeAdded(Employee employee)
        {
            // A new employee triggers a full list rebuild, not a single append.
            this.updateEmployeeList();
            this.updateEmployeeCountUI();
        }

        private void onEmployeeRemoved(Employee employee)
        {
            // Removal is handled per employee, with no rebuild.
            this.unmarkEmployee(employee);
            this.employeeListPanel.removeEntry(employee);
            this.updateEmployeeCountUI();
        }

        private void updateEmployeeCountUI()
        {
            var count = 0;

            var employees = GameController.Instance.park.getEmployees();
            for (var i = employees.Count - 1; i >= 0; i--)
            {
                if (employees[i] is T)
                {
                    count++;
                }
            }

            // Total wage is template wage times headcount; 3 employees at wage 500 give 1500
            // before formatting.
            this.currentlyEmployedText.text = I18N.GetString("Currently employed: {0}, {1}/month", count, TextUtility.formatPrice(this.employeeGO.wage * count));
        }

        /// <summary>
        /// Copies the whole current palette, saves it in the park under the selected costume's
        /// reference name, then refreshes every T wearing that costume so existing staff take the
        /// new colors.
        /// </summary>
        private void onEmployeeColorsChanged(int index)
        {
            var colors = new Color[this.colorPickerButton.length];
            this.colorPickerButton.copyColorsTo(colors);

            GameController.Instance.park.employeeCostumeNameColorAssoc[this.employeeGO.costumes[this.costumeSelectionDropdown.value].getReferenceName()] = colors;

            foreach (var employee in GameController.Instance.park.getEmployees())
            {
                if (employee is T && employee.costume == this.employeeGO.costumes[this.costumeSelectionDropdown.value])
                {
                    employee.updateCustomColors();
                }
            }
        }

        private void updateColorPickerForCostume(EmployeeCostume costume)
        {
            if (costume.customColors.Length > 0)
            {
                // Cloned so saved overrides never write into the costume asset's own array.
                var defaultColors = (Color[])costume.customColors.Clone();

                var referenceName = costume.getReferenceName();
                if (GameController.Instance.park.employeeCostumeNameColorAssoc.ContainsKey(referenceName))
                {
                    var alteredColors = GameController.Instance.park.employeeCostumeNameColorAssoc[referenceName];
                    // Saved colors replace defaults slot by slot. Extra saved entries are ignored
                    // and missing ones keep defaults: 3 defaults and 2 saved give saved[0],
                    // saved[1], default[2].
                    for (var j = 0; j < alteredColors.Length; j++)
                    {
                        if (j >= defaultColors.Length) break;
                        defaultColors[j] = alteredColors[j];
                    }
                }

                this.colorPickerButton.setPalette(defaultColors);
            }
            else
            {
                this.colorPickerButton.gameObject.SetActive(false);
            }
        }

        public void onCostumeChanged(int index)
        {
            // Setting through the indexer adds the key if it is absent.
            selectedCostumes[this.employeeGO.GetType()] = index;
            this.updateColorPickerForCostume(this.employeeGO.costumes[index]);
        }

        public void hire()
        {
            // Spawned uninitialized so the chosen costume is applied before Initialize runs.
            var employee = (T)GameController.Instance.park.spawnUnInitializedPerson(this.getEmployeePrefab());

            employee.applyCostume(this.employeeGO.costumes[this.costumeSelectionDropdown.value]);

            employee.Initialize();
            EventManager.Instance.RaiseOnEmployeeHired(employee);
            PersonPickUpTool.Instance.pickUpPerson(employee);

            ScriptableSingleton<SoundAssetManager>.Instance.uiHire.play2D();
        }

        private bool markEmployees()
        {
            var anyoneChanged = false;
            foreach (var e in GameController.Instance.park.getEmployees())
            {
                // Uses |= rather than || so every employee is visited even after one has changed.
                anyoneChanged |= this.markEmployee(e);
            }

            return anyoneChanged;
        }

        private bool unmarkEmployees()
        {
            var anyoneChanged = false;
            foreach (var e in GameController.Instance.park.getEmployees())
            {
                anyoneChanged |= this.unmarkEmployee(e);
            }

            return anyoneChanged;
        }

        private bool markEmployee(Employee employee)
        {
            if (! (employee is T) || this.pips.ContainsKey(employee))
            {
                return false;
            }

            var pip = Instantiate<InfoPip>(ScriptableSingleton<AssetManager>.Instance.employeeTypePips[employee.getPrefabType()]);

            // The lambda captures this employee, so each pip opens its own employee's info window.
            pip.OnClicked += (() =>
            {
                employee.onOpenInfoWindow();
            });

            pip.target = employee.transform;

            this.pips.Add(employee, pip);

            return true;
        }

        private bool unmarkEmployee(Employee employee)
        {
            if (! (employee is T) || !this.pips.ContainsKey(employee))
            {
                return false;
            }

            // Kills the pip before dropping its key; returning true lets unmarkEmployees report a
            // change for the exit sound.
            this.pips[employee].Kill();
            this.pips.Remove(employee);
            return true;
        }
    }
}
