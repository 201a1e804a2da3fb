/*
 * A velocity field whose serialized mode picks between two behaviours. In one mode, the user's
 * velocity unit comes from TextUtility for the label, the formatting and the conversion of
 * displayed numbers. In the other, fixed m/s² values are shown and read without any conversion.
 * Only the float setValue is overridden, so int values keep the base formatting.
 */
using System.Globalization;
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
    public class UIVelocityInputField : UIUnitInputField
    {
        public enum Mode
        {
            USER_VELOCITY,
            MS_SQUARED,
        }

        [SerializeField] private Mode mode;

        protected override void Awake()
        {
            base.Awake();

            switch (mode)
            {
                case Mode.USER_VELOCITY:
                    this.unitText.text = TextUtility.getVelocityUnit();
                    break;
                case Mode.MS_SQUARED:
                    this.unitText.text = "m/s²";
                    break;
            }
        }

        public override void setValue(float value)
        {
            switch (mode)
            {
                case Mode.USER_VELOCITY:
                    this.inputField.text = TextUtility.formatVelocityValue(value, 2);
                    break;
                case Mode.MS_SQUARED:
                    // The "#.00" format drops the leading zero, so 0.5 shows as ".50" and 0 as
                    // ".00".
                    this.inputField.text = value.ToString("#.00", CultureInfo.InvariantCulture);
                    break;
            }
        }

        public override float convertToUnits(float value)
        {
            switch (mode)
            {
                case Mode.USER_VELOCITY:
                    // getValue and both step methods pass displayed numbers through here before
                    // using or storing them.
                    return TextUtility.convertFromDisplayVelocity(value);
                case Mode.MS_SQUARED:
                    return value;
                default:
                    return value;
            }
        }
    }
}
