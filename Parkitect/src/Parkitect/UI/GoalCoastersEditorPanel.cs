/*
 * Edits a coaster goal through three controls: a count field, a slider whose normalized position
 * is the minimum rating, and a dropdown of the goal's options. setObject fills the controls from
 * the goal, and each change handler writes its edit back.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

namespace Parkitect.UI
{
	public class GoalCoastersEditorPanel : UIEntry<IEditable>
	{
		[SerializeField]
		private UIUnitInputField coasterCountInputField;

		private InputFieldValidatorInteger inputFieldValidator;

		[SerializeField]
		private Slider ratingSlider;

		[SerializeField]
		private TextMeshProUGUI ratingValueLabel;

		[SerializeField]
		private TMP_Dropdown ratingTypeDropdown;

		private CoastersGoal coastersGoal
		{
			get
			{
				return this.getObject() as CoastersGoal;
			}
		}

		public override void setObject(IEditable editable)
		{
			base.setObject(editable);
			this.coasterCountInputField.setValue(this.coastersGoal.coasterCount);
			// The stored minimum rating is the slider's normalized 0 to 1 position, whatever range
			// the slider is set to.
			this.ratingSlider.normalizedValue = this.coastersGoal.minimumRatingValue;
			this.updateRatingUI();
			this.ratingTypeDropdown.ClearOptions();
			this.ratingTypeDropdown.AddOptions(new List<string>(this.coastersGoal.getOptions()));
			this.ratingTypeDropdown.value = this.coastersGoal.optionIndex;
		}

		private void updateRatingUI()
		{
			// Shows the rating multiplied by 100 and rounded, so 0.657 displays as 66.
			this.ratingValueLabel.text = TextUtility.formatNumber((Mathf.RoundToInt(this.coastersGoal.minimumRatingValue * 100f)));
		}

		private void onCoasterCountValueChanged(int newValue)
		{
			this.coastersGoal.coasterCount = newValue;
		}

		public void onRatingTypeValueChanged(int newIndex)
		{
			this.coastersGoal.optionIndex = newIndex;
		}

		public void onRatingValueChanged(float newValue)
		{
			// Reads normalizedValue rather than newValue, so the stored rating stays on the 0 to 1
			// scale.
			this.coastersGoal.minimumRatingValue = this.ratingSlider.normalizedValue;
			this.updateRatingUI();
		}

		private void Awake()
		{
			// The count field's validator reports each confirmed integer entry, and that entry
			// becomes the goal's coaster count.
			this.inputFieldValidator = this.coasterCountInputField.GetComponent<InputFieldValidatorInteger>();
			this.inputFieldValidator.onValueSet.AddListener(new UnityEngine.Events.UnityAction<int>(this.onCoasterCountValueChanged));
		}
	}
}
