/*
 * Edits a money amount. setObject copies the editable's bounds, step and value into the unit input
 * field and its float validator, and each confirmed entry is stored back.
 */
using UnityEngine;

namespace Parkitect.UI
{
	public class GoalMoneyEditorPanel : UIEntry<IEditable>
	{
		private IEditableMoney money
		{
			get
			{
				return this.getObject() as IEditableMoney;
			}
		}

		public override void setObject(IEditable editable)
		{
			base.setObject(editable);
			this.inputFieldValidator.minValue = this.money.minValue;
			this.inputFieldValidator.maxValue = this.money.maxValue;
			this.unitInputField.changeAmount = this.money.changeAmount;
			this.unitInputField.setValue(this.money.value);
		}

		private void onValueChanged(float newValue)
		{
			this.money.value = newValue;
		}

		private void Awake()
		{
			// setObject writes bounds into this validator, so Awake has to run before setObject is
			// called.
			this.inputFieldValidator = this.unitInputField.GetComponent<InputFieldValidatorFloat>();
			this.inputFieldValidator.onValueSet.AddListener(new UnityEngine.Events.UnityAction<float>(this.onValueChanged));
		}

		[SerializeField]
		private UIUnitInputField unitInputField;

		private InputFieldValidatorFloat inputFieldValidator;
	}
}
