/*
 * Shows one reward's name and reparents the reward's own editor entries into this panel. delete
 * removes the reward from the goal held in goal, so goal must be set before it is used.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;

namespace Parkitect.UI
{
	public class RewardEditorPanel : UIEntry<IScenarioGoalReward>
	{
		public override void setObject(IScenarioGoalReward reward)
		{
			base.setObject(reward);
			this.nameLabel.text = reward.editorName;

			List<UIEntry<IEditable>> uientries = new List<UIEntry<IEditable>>();
			reward.addEditorInstances(uientries);
			foreach (UIEntry<IEditable> editableUIEntry in uientries)
			{
				editableUIEntry.transform.SetParent(this.editorContainer, false);
			}
		}

		public void delete()
		{
			this.goal.removeReward(this.getObject());
		}

		[SerializeField]
		private TextMeshProUGUI nameLabel;

		[SerializeField]
		private RectTransform editorContainer;

		/// <summary>
		/// GoalEditorPanel sets this before calling setObject.
		/// </summary>
		public IScenarioGoal goal;
	}
}
