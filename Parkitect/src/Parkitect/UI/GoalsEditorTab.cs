/*
 * Lists the scenario's goals, each in a GoalEditorPanel sorted by name. It also offers one
 * dropdown to add a goal of any registered type and another to set the overall time limit. The
 * list is rebuilt on the goals controller's onGoalsChanged, which this tab subscribes to in Awake
 * and leaves in OnDestroy.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using TMPro;

namespace Parkitect.UI
{
	public class GoalsEditorTab : MonoBehaviour
	{
		private void Awake()
		{
			this.timespansDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("None")));
			// timespans runs parallel to the dropdown options. Index 0 is None with 0; 1, 2, 3, 6
			// and 9 months give 300, 600, 900, 1800 and 2700; one year gives 3600, twelve times
			// the month amount.
			this.timespans.Add(0);

			this.addTimeSpanMonths(1, 2, 3, 6, 9);
			this.addTimeSpanYears(1);

			this.loadGoalTypes();
			this.reloadGoals();

			GameController.Instance.park.scenario.goals.onGoalsChanged += new GoalsController.OnGoalsChangedHandler(this.reloadGoals);
		}

		private void addTimeSpanMonths(params int[] months)
		{
			timespansDropdown.AddOptions(months.Select(m => TextUtility.formatTimespan(300 * m, true)).ToList());
			timespans.AddRange(months.Select(m => 300 * m));
		}

		private void addTimeSpanYears(params int[] years)
		{
			timespansDropdown.AddOptions(years.Select(y => TextUtility.formatTimespan(3600 * y, true)).ToList());
			timespans.AddRange(years.Select(y => 3600 * y));
		}

		private void OnDestroy()
		{
			// A new delegate for the same method and target compares equal to the one added in
			// Awake, so this removes that handler.
			GameController.Instance.park.scenario.goals.onGoalsChanged -= new GoalsController.OnGoalsChangedHandler(this.reloadGoals);
		}

		private void loadGoalTypes()
		{
			List<string> types = new List<string>();
			foreach(IScenarioGoal goal in GameController.Instance.park.scenario.goals.getGoalTypes())
			{
				types.Add(goal.editorName);
			}

			this.goalTypesDropdown.ClearOptions();
			this.goalTypesDropdown.AddOptions(types);
		}

		public void timespanSelected(int index)
		{
			GameController.Instance.park.scenario.goals.timeRestraint = this.timespans[index];
		}

		private void reloadGoals()
		{
			// Maps the stored restraint back to its option; a restraint of 900 selects index 3.
			int selectedIndex = this.timespans.IndexOf(GameController.Instance.park.scenario.goals.timeRestraint);
			this.timespansDropdown.value = selectedIndex;

			foreach(RectTransform transform in this.goalsContainer)
			{
				GameObject.Destroy(transform.gameObject);
			}

			List<IScenarioGoal> tmp = new List<IScenarioGoal>(GameController.Instance.park.scenario.goals.getGoals());
			tmp.Sort((IScenarioGoal l, IScenarioGoal r) => { return String.Compare(l.editorName, r.editorName, StringComparison.OrdinalIgnoreCase); });

			foreach(IScenarioGoal goal in tmp)
			{
				var editorPanel = GameObject.Instantiate<GoalEditorPanel>(this.goalEditorPanelGO);
				editorPanel.setObject(goal);
				editorPanel.transform.SetParent(this.goalsContainer, false);
			}
		}

		public void addGoal()
		{
			IScenarioGoal[] types = GameController.Instance.park.scenario.goals.getGoalTypes();

			if (this.goalTypesDropdown.value >= 0 && this.goalTypesDropdown.value < types.Length)
			{
				// Adds a fresh instance of the selected prototype's runtime type, leaving the
				// prototype unchanged.
				IScenarioGoal goal = Activator.CreateInstance(types[this.goalTypesDropdown.value].GetType()) as IScenarioGoal;
				GameController.Instance.park.scenario.goals.addGoal(goal);
			}
		}

		[SerializeField]
		private RectTransform goalsContainer;

		[SerializeField]
		private TMP_Dropdown goalTypesDropdown;

		[SerializeField]
		private GoalEditorPanel goalEditorPanelGO;

		[SerializeField]
		private TMP_Dropdown timespansDropdown;

		private List<int> timespans = new List<int>();
	}
}
