using System;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Parkitect.UI
{
    // Keeps the number of the input field beside it between minValue and maxValue: an entered value (or one
    // the spinner of a UIUnitInputField sets) is parsed, clamped, written back and announced by onValueSet.
    public class InputFieldValidatorFloat : MonoBehaviour, IInputFieldValidator
    {
        [Serializable]
        public class ValueSetEvent : UnityEvent<float>
        {
        }

        public float minValue = float.MinValue;

        public float maxValue = float.MaxValue;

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
            float value;
            // Empty or unparsable text becomes 0, which the clamp then moves into range if 0 lies
            // outside it.
            if (!float.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value))
            {
                value = 0f;
            }

            value = Mathf.Clamp(value, minValue, maxValue);

            if (inputField != null)
            {
                // Written back with at most two decimals, so 3.14159 shows as "3.14". onValueSet
                // still receives the unrounded value.
                inputField.text = value.ToString("0.##", CultureInfo.InvariantCulture);
            }

            onValueSet.Invoke(value);
        }
    }
}
