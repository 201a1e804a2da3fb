/*
 * Fills this column with one CategoryColumnGroup per MonthlyTransactions.Group value. Each group
 * is filled from the latest month's transactions and linked to the ITransactionGroupToggle on a
 * parent. Last throws if no month exists.
 */
using System.Linq;
using UnityEngine;

namespace Parkitect.UI {
    public class CategoryColumn : MonoBehaviour {

        private void Start() {
            MonthlyTransactions lastMonth = GameController.Instance.park.parkInfo.getMonthlyTransactions().Last();

            foreach(MonthlyTransactions.Group group in System.Enum.GetValues(typeof(MonthlyTransactions.Group))) {
                var categoryColumnGroup = Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.categoryColumnGroupGO, transform, false);
                categoryColumnGroup.transactionGroupToggle = GetComponentInParent<ITransactionGroupToggle>();
                categoryColumnGroup.setTransactionGroup(lastMonth, group);
            }
        }
    }

    public class CategoryColumnCategory : MonoBehaviour {
        public TMPro.TextMeshProUGUI text;
    }
}
