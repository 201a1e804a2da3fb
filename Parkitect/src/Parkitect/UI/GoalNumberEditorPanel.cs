/*
 * Edits an integer value. setObject copies the editable's minimum, maximum, value and step into
 * the input field and its integer validator, and each confirmed entry is stored back.
 */
using UnityEngine;

namespace Parkitect.UI
{
	public class GoalNumberEditorPanel : UIEntry<IEditable>
	{
		private IEditableNumber number
		{
			get
			{
				return this.getObject() as IEditableNumber;
			}
		}

		public override void setObject(IEditable editable)
		{
			base.setObject(editable);
			this.inputFieldValidator.minValue = this.number.minValue;
			this.inputFieldValidator.maxValue = this.number.maxValue;
			this.unitInputField.setValue(this.number.value);
			this.unitInputField.changeAmount = this.number.changeAmount;
		}

		private void onValueChanged(int newValue)
		{
			this.number.value = newValue;
		}

		private void Awake()
		{
			// setObject writes bounds into this validator, so Awake has to run before setObject is
			// called.
			this.inputFieldValidator = this.unitInputField.GetComponent<InputFieldValidatorInteger>();
			this.inputFieldValidator.onValueSet.AddListener(new UnityEngine.Events.UnityAction<int>(this.onValueChanged));
		}

		[SerializeField]
		private UIUnitInputField unitInputField;

		private InputFieldValidatorInteger inputFieldValidator;
	}
}
