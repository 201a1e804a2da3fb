/*
 * Turns a hex color string into a color and raises onValueChanged; a string that HexToColor
 * rejects raises nothing.
 */
using UnityEngine;
using UnityEngine.UI.Extensions.ColorPicker;

namespace Parkitect.UI
{
    public class PredefinedPicker : MonoBehaviour
    {
        public PredefinedPickEvent onValueChanged = new PredefinedPickEvent();

        public void pickColor(string hexString)
        {
            Color32 uiColor;
            if( HexColorField.HexToColor(hexString, out uiColor))
            {
                onValueChanged.Invoke(uiColor);
            }
        }
    }
}
