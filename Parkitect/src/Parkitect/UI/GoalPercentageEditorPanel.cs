/*
 * Edits a percentage with a slider, writing the slider value back and showing it as a whole-number
 * percentage label.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Parkitect.UI
{
	public class GoalPercentageEditorPanel : UIEntry<IEditable>
	{
		private IEditablePercentage percentage
		{
			get
			{
				return this.getObject() as IEditablePercentage;
			}
		}

		public override void setObject(IEditable editable)
		{
			base.setObject(editable);
			// The editable's value is passed to the slider unchanged, so the two share one scale.
			this.slider.value = this.percentage.value;
			this.valueLabel.text = TextUtility.formatPercentage(this.percentage.value, 0);
		}

		public void onValueChanged(float newValue)
		{
			this.percentage.value = newValue;
			this.valueLabel.text = TextUtility.formatPercentage(newValue, 0);
		}

		[SerializeField]
		private Slider slider;

		[SerializeField]
		private TextMeshProUGUI valueLabel;
	}
}
