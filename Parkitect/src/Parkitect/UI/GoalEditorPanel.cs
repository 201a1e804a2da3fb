/*
 * Shows one scenario goal: its name, its optional flag, the goal's own field editors, and its
 * rewards, each in a RewardEditorPanel. setObject subscribes to the goal's rewards-changed event
 * and unbind removes that subscription, so while the panel is bound the rewards list is rebuilt
 * each time the goal reports a change. New rewards are created from the prototypes the goals
 * controller lists.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

namespace Parkitect.UI
{
	public class GoalEditorPanel : UIEntry<IScenarioGoal>
	{
		public override void setObject(IScenarioGoal goal)
		{
			base.setObject(goal);
			this.nameLabel.text = goal.editorName;
			this.optionalToggle.isOn = goal.isOptional;

			List<UIEntry<IEditable>> uientries = new List<UIEntry<IEditable>>();
			// The goal creates its own editor entries, which are only reparented here.
			goal.addEditorInstances(uientries);
			foreach (UIEntry<IEditable> editableUIEntry in uientries)
			{
				editableUIEntry.transform.SetParent(this.editorContainer, false);
			}

			goal.OnRewardsChanged += this.reloadRewards;

			this.loadRewardTypes();
			this.reloadRewards();
		}

		protected override void unbind()
		{
			base.unbind();
			this.getObject().OnRewardsChanged -= this.reloadRewards;
		}

		private void loadRewardTypes()
		{
			List<string> types = new List<string>();
			foreach(IScenarioGoalReward reward in GameController.Instance.park.scenario.goals.getRewardTypes())
			{
				types.Add(reward.editorName);
			}

			this.rewardTypesDropdown.ClearOptions();
			this.rewardTypesDropdown.AddOptions(types);
		}

		private void reloadRewards()
		{
			// Destroy takes effect after the current frame, so the old children can be removed
			// while the container is being iterated.
			foreach (RectTransform transform in this.rewardsContainer)
			{
				GameObject.Destroy(transform.gameObject);
			}

			List<IScenarioGoalReward> tmp = new List<IScenarioGoalReward>(this.getObject().rewards);
			// Sorting by editor name, ignoring case, keeps the order fixed no matter how the
			// rewards were added.
			tmp.Sort((IScenarioGoalReward l, IScenarioGoalReward r) => { return String.Compare(l.editorName, r.editorName, StringComparison.OrdinalIgnoreCase); });

			foreach(IScenarioGoalReward reward in tmp)
			{
				var editorPanel = GameObject.Instantiate<RewardEditorPanel>(this.rewardEditorPanelGO);
				// goal is set before setObject so that the reward panel's delete can reach its
				// owning goal.
				editorPanel.goal = this.getObject();
				editorPanel.setObject(reward);
				editorPanel.transform.SetParent(this.rewardsContainer, false);
			}
		}

		public void delete()
		{
			GameController.Instance.park.scenario.goals.removeGoal(this.getObject());
		}

		public void optionalChanged(bool newValue)
		{
			this.getObject().isOptional = newValue;
		}

		public void addReward()
		{
			// The dropdown was filled from this same list, so its index picks a prototype. A fresh
			// instance of that prototype's runtime type is created, set up and added, and the
			// prototype itself is left unchanged.
			IScenarioGoalReward[] types = GameController.Instance.park.scenario.goals.getRewardTypes();

			if (this.rewardTypesDropdown.value >= 0 && this.rewardTypesDropdown.value < types.Length)
			{
				IScenarioGoalReward reward = Activator.CreateInstance(types[this.rewardTypesDropdown.value].GetType()) as IScenarioGoalReward;
				reward.setup();
				this.getObject().addReward(reward);
			}
		}

		[SerializeField]
		private TextMeshProUGUI nameLabel;

		[SerializeField]
		private RectTransform editorContainer;

		[SerializeField]
		private TMP_Dropdown rewardTypesDropdown;

		[SerializeField]
		private RectTransform rewardsContainer;

		[SerializeField]
		private Button addRewardButton;

		[SerializeField]
		private RewardEditorPanel rewardEditorPanelGO;

		[SerializeField]
		private Toggle optionalToggle;
	}
}
