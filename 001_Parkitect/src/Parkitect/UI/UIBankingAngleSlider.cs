using UnityEngine;

namespace Parkitect.UI
{
    public class UIBankingAngleSlider : MonoBehaviour
    {
    }
}
