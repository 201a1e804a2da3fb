using System;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Parkitect.UI
{
    // Keeps the whole number of the input field beside it between minValue and maxValue: an entered value (or one
    // the spinner of a UIUnitInputField sets) is parsed, clamped, written back and announced by onValueSet.
    public class InputFieldValidatorInteger : MonoBehaviour, IInputFieldValidator
    {
        [Serializable]
        public class ValueSetEvent : UnityEvent<int>
        {
        }

        public int minValue = int.MinValue;

        public int maxValue = int.MaxValue;

        public ValueSetEvent onValueSet = new ValueSetEvent();

        private TMP_InputField inputField;

        private void Awake()
        {
            inputField = GetComponent<TMP_InputField>();
            if (inputField != null)
            {
                inputField.onEndEdit.AddListener(validate);
            }
        }

        public void validate(string text)
        {
            // the spinner may hand over a fraction
            float number;
            // Empty or unparsable text becomes 0, which the clamp moves into range if needed.
            if (!float.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out number))
            {
                number = 0f;
            }

            // RoundToInt rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
            int value = Mathf.RoundToInt(number);
            // The clamp comes after rounding, so the written text and onValueSet get the same
            // whole number within range.
            value = Mathf.Clamp(value, minValue, maxValue);

            if (inputField != null)
            {
                inputField.text = value.ToString(CultureInfo.InvariantCulture);
            }

            onValueSet.Invoke(value);
        }
    }
}
