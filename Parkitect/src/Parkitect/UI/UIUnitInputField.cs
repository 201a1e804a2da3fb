/*
 * A numeric text field that parses its text in invariant culture and lets subclasses convert the
 * displayed number into stored units. It steps the value up or down by changeAmount, either when
 * scrolled while focused or when a spinner calls it. Each step snaps to a multiple of
 * changeAmount. The result then goes to any IInputFieldValidator components on the same object, or
 * through setValue when there are none. Awake must run before anything else, since every method
 * reads inputField.
 */
using System;
using System.Globalization;
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;

namespace Parkitect.UI
{
	public class UIUnitInputField : MonoBehaviour, IScrollHandler
	{
		public TextMeshProUGUI unitText;
		public bool allowNegativeValues = false;
		public float changeAmount = 1.0f;

		protected virtual void Awake()
        {
            this.inputField = this.GetComponent<TMP_InputField>();
		}

		public virtual void setValue(float value)
		{
			inputField.text = value.ToString("N2", CultureInfo.InvariantCulture);
        }

		public virtual void setValue(int value)
		{
			inputField.text = value.ToString(CultureInfo.InvariantCulture);
		}

		public virtual float getValue()
		{
            // The value is clamped to zero after unit conversion unless allowNegativeValues is
            // set.
            float val = convertToUnits(getDisplayedValue());

            if (!allowNegativeValues)
                val = Mathf.Max(0f, val);

            return val;
        }

		public float getDisplayedValue()
		{
            float val = 0;
            // A failed parse leaves val at 0, so empty or unreadable text reads as zero.
            float.TryParse(inputField.text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out val);
            return val;
        }

		public virtual float convertToUnits(float value)
		{
			return value;
		}

		public void raiseValue()
		{
            if (this.changeAmount == 0)
                return;
           
            // Snaps down to a multiple, then adds one step. With changeAmount 0.5 and text 1.3,
            // floor(2.6) is 2, giving 1.0 + 0.5 = 1.5; text 1.5 gives 2.0.
            float dVal = (float)Math.Floor((decimal)getDisplayedValue() / (decimal)changeAmount) * changeAmount + changeAmount;

            bool foundEqualValidator = false;
            // Validators get the unconverted step result, and when at least one exists, setValue
            // is not called here.
            foreach (IInputFieldValidator validator in GetComponents<IInputFieldValidator>())
            {
                validator.validate(dVal.ToString(CultureInfo.InvariantCulture));
                foundEqualValidator = true;
            }

            if (!foundEqualValidator)
                setValue(convertToUnits(dVal));

            ScriptableSingleton<SoundAssetManager>.Instance.uiSpinnerRaise.play2D(-1f);
		}

		public void lowerValue()
		{
            if (this.changeAmount == 0)
                return;

            // Mirror of raiseValue: with step 0.5 and text 1.3, ceil(2.6) is 3, giving 1.5 - 0.5 =
            // 1.0.
            float dVal = (float)Math.Ceiling((decimal)getDisplayedValue() / (decimal)changeAmount) * changeAmount - changeAmount;
            if (!allowNegativeValues)
                dVal = Mathf.Max(0f, dVal);

            bool foundEqualValidator = false;
            foreach (IInputFieldValidator validator in GetComponents<IInputFieldValidator>())
            {
                validator.validate(dVal.ToString(CultureInfo.InvariantCulture));
                foundEqualValidator = true;
            }

            if (!foundEqualValidator)
                setValue(convertToUnits(dVal));

            ScriptableSingleton<SoundAssetManager>.Instance.uiSpinnerLower.play2D(-1f);
        }

		public void OnScroll(PointerEventData eventData) {
			// While unfocused, the scroll is handed to the parent hierarchy so an enclosing scroll
			// handler still receives it.
			if (!inputField.isFocused) {
				ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, eventData, ExecuteEvents.scrollHandler);
				return;
			}

			// A zero vertical delta falls into the lower branch.
			if (eventData.scrollDelta.y > 0) {
				raiseValue();
			} else {
				lowerValue();
			}
		}

        public TMP_InputField inputField { get; private set; }
    }
}
