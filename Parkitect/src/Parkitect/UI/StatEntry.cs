/*
 * Fills one stats row: a label, this park's value and a global value, shown as whole numbers,
 * two-decimal numbers or money.
 */
namespace Parkitect.UI
{
    using TMPro;
    using UnityEngine;

    public class StatEntry : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI key;
        [SerializeField] private TextMeshProUGUI yours;
        [SerializeField] private TextMeshProUGUI global;

        public void setValues(string key, int value, long globalValue)
        {
            this.key.text = key;
            this.yours.text = TextUtility.formatNumber(value);
            // A global value of zero leaves the global field untouched, so it keeps whatever text
            // it already held.
            if(globalValue != 0)
                this.global.text = TextUtility.formatNumber(globalValue);
        }

        public void setValues(string key, float value, double globalValue, bool formatMoney = false)
        {

            this.key.text = key;
            // The money flag applies to both values: when false, each is formatted with 2
            // decimals.
            this.yours.text = formatMoney ? TextUtility.formatMoney(value) : TextUtility.formatNumber(value,2);
            if (globalValue != 0)
                this.global.text = formatMoney ? TextUtility.formatMoney(globalValue) : TextUtility.formatNumber(globalValue, 2);
        }

    }
}
