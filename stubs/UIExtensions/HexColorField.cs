// Stand-in for the colour picker's HexColorField of Unity UI Extensions: only the hex parsing
// that the game's PredefinedPicker calls.
using System.Globalization;

namespace UnityEngine.UI.Extensions.ColorPicker
{
    public class HexColorField : MonoBehaviour
    {
        /// <summary>Parses "#RGB", "#RGBA", "#RRGGBB" or "#RRGGBBAA" (the '#' is optional).</summary>
        public static bool HexToColor(string hex, out Color32 color)
        {
            color = new Color32(0, 0, 0, 255);
            if (hex == null)
            {
                return false;
            }
            hex = hex.Trim().TrimStart('#');
            if (hex.Length == 3 || hex.Length == 4)
            {
                string expanded = "";
                foreach (char c in hex)
                {
                    expanded += new string(c, 2);
                }
                hex = expanded;
            }
            uint value;
            if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
            {
                return false;
            }
            if (hex.Length == 6)
            {
                value = (value << 8) | 0xFF;
            }
            color = new Color32((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
            return true;
        }
    }
}
