/*
 * Shows one transaction group as a header above a collapsible list of its category names.
 * transactionGroupToggle must be assigned before setTransactionGroup, which reads the group's open
 * state from it, and toggleCategories reports state back to it. The OVERALL and OPERATING groups
 * get neither category rows nor a toggle.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {
    public class CategoryColumnGroup : MonoBehaviour {

        [SerializeField]
        private TMP_Text headerText;

        [SerializeField]
        private Toggle toggle;

        [SerializeField]
        private Image toggleArrow;

        [SerializeField]
        private RectTransform categories;

        public ITransactionGroupToggle transactionGroupToggle;

        private MonthlyTransactions.Group group;

        public void setTransactionGroup(MonthlyTransactions transactions, MonthlyTransactions.Group group) {
            this.group = group;
            headerText.text = MonthlyTransactions.getGroupName(group);

            if(group != MonthlyTransactions.Group.OVERALL && group != MonthlyTransactions.Group.OPERATING) {
                foreach(TransactionValue transaction in transactions.getTransactionsForGroup(group)) {
                    var categoryColumnCategory = Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.categoryColumnCategoryGO, categories.transform, false);
                    categoryColumnCategory.text.text = MonthlyTransactions.getTransactionName(transaction.transaction);
                }
            }

            // Applies the stored open state, and through toggleCategories writes the same value
            // back to transactionGroupToggle.
            toggleCategories(transactionGroupToggle.isOpen(group));

            if(this.group == MonthlyTransactions.Group.OVERALL || this.group == MonthlyTransactions.Group.OPERATING) {
                toggle.gameObject.SetActive(false);
            }


            if(group == MonthlyTransactions.Group.OPERATING) {
                var tag = gameObject.AddComponent<UITag>();

                tag.tagString = "FinanceColumnOperating";
            }

            // When the owner turns toggles off, every group loses its toggle, but the open state
            // applied above still decides whether categories show.
            if (!transactionGroupToggle.showToggles) {
                toggle.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Shows or hides the category rows and turns the arrow 90 degrees when collapsed. It sets
        /// the bottom padding to 16 when open and 4 when closed, and records the state on
        /// transactionGroupToggle if one is set.
        /// </summary>
        public void toggleCategories(bool enabled) {
            toggle.isOn = enabled;

            Vector3 toggleArrowRotation = Vector3.zero;
            if (!enabled) {
                toggleArrowRotation = new Vector3(0f, 0f, 90f);
            }

            toggleArrow.transform.eulerAngles = toggleArrowRotation;
            categories.gameObject.SetActive(enabled);

            GetComponent<VerticalLayoutGroup>().padding.bottom = enabled ? 16 : 4;

            if (transactionGroupToggle != null) {
                transactionGroupToggle.toggleGroup(group, enabled);
            }
        }
    }
}
