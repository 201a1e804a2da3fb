/*
 * A size-editing window pairs a slider with a text field, both limited to a minimum and maximum.
 * launch gets the window instance and runs setup, which wires both controls to setCurrentValue.
 * setCurrentValue is the one place the value changes: it updates both controls and raises
 * onSizeChanged.
 */
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class SizeChangerWindow : UIItemEntrySettingsWindowSingleton<SizeChangerWindow>
    {
        public delegate void OnSizeChangedHandler(float newSize);

        public event OnSizeChangedHandler onSizeChanged;

        public Slider sizeSlider;

        public InputField sizeInputField;

        public static SizeChangerWindow launch(float minSize, float maxSize, float currentSize)
        {
            var window = getInstance(ScriptableSingleton<UIAssetManager>.Instance.sizeChangerWindowGO);
            window.setup(minSize, maxSize, currentSize);
            return window;
        }

        private void setup(float minSize, float maxSize, float currentSize)
        {
            sizeSlider.onValueChanged.AddListener(delegate(float value) { setCurrentValue(value); });

            // Parses typed text with the invariant culture. A failed parse sets value to 0,
            // because TryParse overwrites its out argument, and the clamp then pulls it into
            // range. For example, with a range of 0.5 to 3, typing 10 gives 3.
            sizeInputField.onEndEdit.AddListener(delegate(string stringValue)
            {
                float value = minSize;
                float.TryParse(stringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

                value = Mathf.Clamp(value, minSize, maxSize);

                setCurrentValue(value);
            });

            // The slider bounds are set before the first value so the initial size is not clamped
            // to the slider's old range.
            sizeSlider.minValue = minSize;
            sizeSlider.maxValue = maxSize;
            setCurrentValue(currentSize);
        }


        /// <summary>
        /// Starts at 0, so launching with a current size of exactly 0 hits the equality check and
        /// leaves the controls unchanged.
        /// </summary>
        private float currentValue = 0f;

        public void setCurrentValue(float currentValue)
        {
            // This check stops the loop that setting sizeSlider.value would start, because the
            // slider's value-changed listener calls back here with the same value.
            if (this.currentValue == currentValue)
            {
                return;
            }

            this.currentValue = currentValue;

            // The text field shows two decimals with a dot separator whatever the locale, so 1.5
            // is shown as "1.50".
            sizeInputField.text = currentValue.ToString("F2", CultureInfo.InvariantCulture);
            sizeSlider.value = currentValue;
            if (onSizeChanged != null)
            {
                onSizeChanged(currentValue);
            }
        }
    }
}
