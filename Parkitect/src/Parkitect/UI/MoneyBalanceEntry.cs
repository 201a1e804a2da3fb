/*
 * One row of a monthly money balance: the total for a transaction group, plus a details list of
 * its individual transactions. Each amount is coloured and given an up or down arrow compared with
 * the previous month. For most groups, the first setValues call with add true creates one detail
 * entry per transaction, keyed by its name; later calls with add false update those same entries.
 * A shared toggle object raises open and closed changes for groups. The row reacts only to its own
 * group, showing or hiding the details and the separator line.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class MoneyBalanceEntry : MonoBehaviour
    {
        public enum ArrowState
        {
            UP,
            DOWN,
            HIDE
        }

        public TextMeshProUGUI overallText;
        public Image overalImage;
        public RectTransform details;
        public RectTransform line;
        /// <summary>
        /// Subscribed in Start and unsubscribed in OnDestroy, so it must be assigned before Start
        /// runs.
        /// </summary>
        public ITransactionGroupToggle transactionGroupToggle;

        private MonthlyTransactions.Group group;
        /// <summary>
        /// Detail entries keyed by transaction name; add false looks entries up here, and a missing
        /// name makes the indexer throw.
        /// </summary>
        private Dictionary<string, MoneyBalanceDetailsEntry> texts = new Dictionary<string, MoneyBalanceDetailsEntry>();

        public void Start()
        {
            transactionGroupToggle.OnGroupToggled += OnGroupToggled;
        }

        public void OnDestroy()
        {
            transactionGroupToggle.OnGroupToggled -= OnGroupToggled;
        }
        
        private void OnGroupToggled(MonthlyTransactions.Group group, bool enabled)
        {
            // Events for other groups are ignored; the group is the one stored by the last
            // setValues call.
            if (this.group == group)
            {
                toggle(enabled);
            }
        }

        public void setValues(MonthlyTransactions.Group group, MonthlyTransactions monthlyTransactions, MonthlyTransactions lastMonthlyTransactions, bool add = true)
        {
            this.group = group;

            float totalValue = 0;
            float totalLastValue = 0;
            foreach (TransactionValue value in monthlyTransactions.getTransactionsForGroup(group))
            {
                ArrowState arrowState = ArrowState.HIDE;

                if (lastMonthlyTransactions != null)
                {
                    // With no matching transaction in last month's data the arrow stays hidden.
                    TransactionValue? lastValue = lastMonthlyTransactions.getTransactionForTransactionType(group, value.transaction);
                    if(lastValue.HasValue)
                    {
                        arrowState = getArrowState(value.value, lastValue.Value.value);
                    }
                }
                
                // OVERALL and OPERATING get no detail rows; their transactions only add to the
                // total.
                if (group != MonthlyTransactions.Group.OVERALL && group != MonthlyTransactions.Group.OPERATING)
                {
                    if (add)
                    {
                        addEntry(MonthlyTransactions.getTransactionName(value.transaction), value.value, arrowState);
                    }
                    else
                    {
                        var entry = texts[MonthlyTransactions.getTransactionName(value.transaction)];
                        updateMoneyEntry(value.value, entry.moneyText, entry.arrow, arrowState);
                    }
                }

                totalValue += value.value;
            }
            
            // Applies the open state that the shared toggle currently holds for this group.
            toggle(transactionGroupToggle.isOpen(group));

            if (lastMonthlyTransactions != null)
            {
                // The previous total is summed separately; with no previous month it stays 0.
                foreach (TransactionValue value in lastMonthlyTransactions.getTransactionsForGroup(group))
                {
                    totalLastValue += value.value;
                }
            }


            // With a previous total of 0 the threshold is 0, so any non-zero change shows an
            // arrow.
            updateMoneyEntry(totalValue, overallText, overalImage, getArrowState(totalValue, totalLastValue));
        }

        private ArrowState getArrowState(float value, float lastValue)
        {
            ArrowState arrowState = ArrowState.HIDE;
            
            float diff = (value - lastValue);
            // Changes smaller than a 25th (4%) of last month's value hide the arrow. For example,
            // from 1000 to 1030 the difference of 30 is under 40, so the arrow is hidden; a move
            // to 1050 gives UP. A negative lastValue gives a negative threshold, so any change
            // shows.
            if (Mathf.Abs(diff) < lastValue / 25)
            {
                return ArrowState.HIDE;
            }
            // An exact zero change falls through both branches and stays HIDE.
            if (diff < 0)
            {
                arrowState = ArrowState.DOWN;
            }
            else if (diff > 0)
            {
                arrowState = ArrowState.UP;
            }

            return arrowState;
        }

        private void addEntry(string label, float value, ArrowState arrowState)
        {
            MoneyBalanceDetailsEntry entry =
                Instantiate(ScriptableSingleton<UIAssetManager>.Instance.moneyBalanceDetailsEntryGO);

            updateMoneyEntry(value, entry.moneyText, entry.arrow, arrowState);
            
            // Passing false keeps the prefab's local layout values under the details container.
            entry.transform.SetParent(details, false);
            entry.tooltip.text = label;

            // A repeated label replaces the mapping; the earlier entry stays in details but is no
            // longer updated.
            texts[label] = entry;
        }

        private void updateMoneyEntry(float value, TMP_Text text, Image arrow, ArrowState arrowState)
        {
            text.text = TextUtility.formatMoney(value);
            if (arrowState == ArrowState.HIDE)
            {
                arrow.enabled = false;
            }
            else
            {
                arrow.enabled = true;
                // A DOWN arrow is the UP arrow turned 180 degrees about x.
                arrow.transform.rotation = Quaternion.Euler(new Vector3(arrowState == ArrowState.UP ? 0 : 180, 0, 0));
            }

            // Zero counts as a gain and is shown in green.
            if (value >= 0)
            {
                text.color = new Color32(0, 105, 62, 255);
            }
            else
            {
                text.color = new Color32(196, 2, 51, 255);
            }

            // Only an UP arrow is green; DOWN is red, and a hidden arrow is disabled anyway.
            if (arrowState == ArrowState.UP)
            {
                arrow.color = new Color32(0, 105, 62, 255);
            }
            else
            {
                arrow.color = new Color32(196, 2, 51, 255);
            }
        }

        public void toggle(bool enabled)
        {
            details.gameObject.SetActive(enabled);
            line.gameObject.SetActive(enabled);

            // Padding is 19 at the top and 0 at the bottom when open, and 5 and 3 when closed.
            GetComponent<VerticalLayoutGroup>().padding.top = enabled ? 19 : 5;
            GetComponent<VerticalLayoutGroup>().padding.bottom = enabled ? 0 : 3;

            // For the OPERATING and OVERALL groups the separator line stays visible even when the
            // row is collapsed.
            if (group == MonthlyTransactions.Group.OPERATING || group == MonthlyTransactions.Group.OVERALL)
            {
                line.gameObject.SetActive(true);
                line.GetComponent<LayoutElement>().minHeight = 2;
                GetComponent<VerticalLayoutGroup>().padding.bottom = enabled ? 0 : 1;
            }
        }
    }
}
