/*
 * Shows an editable's option strings in a dropdown and stores the chosen index back on each
 * change.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;

namespace Parkitect.UI
{
	public class GoalOptionsEditorPanel : UIEntry<IEditable>
	{
		private IEditableOptions options
		{
			get
			{
				return this.getObject() as IEditableOptions;
			}
		}

		public override void setObject(IEditable listObject)
		{
			base.setObject(listObject);
			this.dropdown.ClearOptions();
			this.dropdown.AddOptions(new List<string>(this.options.getOptions()));
			// The options are rebuilt before the index is set, so the index refers to this
			// editable's own list.
			this.dropdown.value = this.options.optionIndex;
		}

		public void onValueChanged(int newIndex)
		{
			this.options.optionIndex = newIndex;
		}

		[SerializeField]
		private TMP_Dropdown dropdown;
	}
}
