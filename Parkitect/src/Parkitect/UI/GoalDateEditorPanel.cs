/*
 * Edits a date value through a month dropdown and a year field, and combines the two into one
 * number whenever either changes.
 */
using UnityEngine;
using TMPro;

namespace Parkitect.UI
{
	public class GoalDateEditorPanel : UIEntry<IEditable>
	{
		private IEditableDate date
		{
			get
			{
				return this.getObject() as IEditableDate;
			}
		}

		public override void setObject(IEditable editable)
		{
			base.setObject(editable);

			// Listeners are removed before the controls are filled and added back afterward.
			// Loading the date therefore does not write it back, and rebinding the panel does not
			// stack handlers.
			this.inputFieldValidator = this.yearInputField.GetComponent<InputFieldValidatorInteger>();
			this.inputFieldValidator.onValueSet.RemoveAllListeners();
			this.monthDropdown.onValueChanged.RemoveAllListeners();

			this.monthDropdown.ClearOptions();
			for (int i = 1; i <= 12; i++)
			{
				this.monthDropdown.options.Add(new TMP_Dropdown.OptionData(Calendar.getMonthName(i)));
			}
			// The options are built from months 1 to 12, so subtracting 1 turns the month into a
			// dropdown index.
			this.monthDropdown.value = Calendar.getMonth(this.date.value) - 1;
			this.monthDropdown.RefreshShownValue();
			this.yearInputField.setValue(Calendar.getYear(this.date.value));

			this.inputFieldValidator.onValueSet.AddListener(new UnityEngine.Events.UnityAction<int>(this.onValueChanged));
			this.monthDropdown.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<int>(this.onValueChanged));
		}

		private void onValueChanged(int newValue)
		{
			int month = this.monthDropdown.value;
			int year = (int)this.yearInputField.getValue();

			// Counts 300 for each zero-based month index and 12 × 300 for each year after the
			// first. Month index 2 in year 3 gives 600 + 7200 = 7800.
			this.date.value = month * 300 + (year - 1) * 12 * 300;
		}

		[SerializeField]
		private TMP_Dropdown monthDropdown;

		[SerializeField]
		private UIUnitInputField yearInputField;

		private InputFieldValidatorInteger inputFieldValidator;
	}
}
