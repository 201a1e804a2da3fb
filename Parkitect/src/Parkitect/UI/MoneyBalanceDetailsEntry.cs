/*
 * Holds the text, tooltip and arrow references for one money balance detail row; other code sets
 * them.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class MoneyBalanceDetailsEntry : MonoBehaviour
    {
        [SerializeField] public TextMeshProUGUI moneyText;
        [SerializeField] public UITooltip tooltip;
        [SerializeField] public Image arrow;
    }
}
