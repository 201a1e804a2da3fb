/*
 * Builds the goals tab from the scenario's goals controller: one ParkGoalPanel per goal, placed in
 * the required or the optional panel, plus an overall status line and slider. refresh destroys and
 * rebuilds every panel. Update then calls updateStatus on a timer, every 0.25 s in the scenario
 * editor and every second otherwise; in the editor it also rebuilds when the goal count changes.
 * updateStatus checks the goals first, so each panel and the summary read fresh completion state.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class ParkGoalsTab : MonoBehaviour
	{
		[SerializeField] private ParkGoalPanel goalPanelGO;

		[SerializeField] private RectTransform goalsPanel;
		[SerializeField] private RectTransform optionalGoalsPanel;
		[SerializeField] private TextMeshProUGUI optionalGoalsText;
		[SerializeField] private TextMeshProUGUI statusText;
		[SerializeField] private TextMeshProUGUI timeRestraintText;
		[SerializeField] private Slider statusSlider;
		[SerializeField] private PaletteGradient sliderColorPaletteGradient;
		[SerializeField] private RectTransform infoContainer;
		[SerializeField] private RectTransform parkGoalsContainer;
		[SerializeField] private RectTransform optionalGoalsContainer;

		private GoalsController goalsController;
		/// <summary>
		/// Seconds since the last status update; the interval is subtracted rather than reset, so
		/// leftover time carries over.
		/// </summary>
		private float timeSinceUpdate;
		private bool hasOptionalGoals;
		private bool hasParkGoals;
		/// <summary>
		/// Goal count at the last rebuild; the editor compares it to notice goals being added or
		/// removed.
		/// </summary>
		private int goalCount;
		private List<ParkGoalPanel> parkGoalPanels = new List<ParkGoalPanel>();

		private void Awake()
		{
			goalsController = GameController.Instance.park.scenario.goals;
		}

		private void OnEnable()
		{
			refresh();
			timeSinceUpdate = 0;
		}

		private void refresh()
		{
			foreach(ParkGoalPanel goalPanel in parkGoalPanels)
			{
			    Destroy(goalPanel.gameObject);
			}
			parkGoalPanels.Clear();
			hasOptionalGoals = false;
			hasParkGoals = false;
			// With goals disabled no panels are built, so both containers are hidden and the
			// status reports that there are no goals.
			if (GameController.Instance.park.settings.goalsEnabled)
			{
				foreach (var goal in goalsController.getGoals())
				{
					ParkGoalPanel panel = Instantiate(goalPanelGO);
					panel.setObject(goal);
					panel.transform.SetParent(goal.isOptional ? optionalGoalsPanel : goalsPanel, false);
					hasOptionalGoals |= goal.isOptional;
					hasParkGoals |= !goal.isOptional;
					parkGoalPanels.Add(panel);
				}
			}

			hasParkGoals &= GameController.Instance.park.settings.goalsEnabled;
			hasOptionalGoals &= GameController.Instance.park.settings.goalsEnabled;

			parkGoalsContainer.gameObject.SetActive(hasParkGoals);
			optionalGoalsContainer.gameObject.SetActive(hasOptionalGoals);
			goalCount = goalsController.goalCount;

			updateStatus();
		}

		private void Update()
		{

			if (GameController.Instance.isInScenarioEditor)
			{
				if (goalsController.goalCount != goalCount)
				{
					refresh();
				}else if (timeSinceUpdate >= 0.25f)
				{
					updateStatus();
					timeSinceUpdate -= 0.25f;
				}
			}
			else
			{
				if (timeSinceUpdate >= 1)
				{
					updateStatus();
					timeSinceUpdate -= 1;
				}
			}
			// Time is added after the check, so after enabling the first timed update comes one
			// full interval later; OnEnable has already refreshed.
			timeSinceUpdate += Time.deltaTime;
		}

		private void updateStatus()
		{
			goalsController.checkGoals();
			foreach (var panel in parkGoalPanels)
			{
				panel.updateInfo();
			}

			// The "no goals" message shows whenever there are no required goals, even if optional
			// goals exist.
			if (!hasParkGoals)
			{
				statusText.text = I18N.GetString("There are no goals. Have fun!");
				timeRestraintText.gameObject.SetActive(false);
				statusSlider.gameObject.SetActive(false);
			}
			else if (goalsController.hasWonScenario)
			{
				statusText.text = I18N.GetString("You have completed all goals!");
				timeRestraintText.gameObject.SetActive(false);
				statusSlider.gameObject.SetActive(true);
				statusSlider.value = 1f;
				statusSlider.fillRect.GetComponent<Image>().color = sliderColorPaletteGradient.gradient.Evaluate(1);
		    }
			else
			{
				// The plural form is chosen by goalCount, while the numbers shown are the
				// completed and total park goals.
				statusText.text = I18N.GetPluralString("Completed {0} out of {1} goal.", "Completed {0} out of {1} goals.", goalsController.goalCount, goalsController.getCompletedParkGoalCount(), goalsController.getParkGoalCount());
				statusSlider.gameObject.SetActive(true);
				statusSlider.value = goalsController.getProgress();
				statusSlider.fillRect.GetComponent<Image>().color = sliderColorPaletteGradient.gradient.Evaluate(statusSlider.value);

				// A positive timeRestraint shows the extra hold-goals text; zero or below hides
				// it.
				if (goalsController.timeRestraint <= 0)
				{
					timeRestraintText.gameObject.SetActive(false);
				}
				else
				{
					timeRestraintText.gameObject.SetActive(true);
					timeRestraintText.text = GlobalStrings.getHoldGoalsToWinString();
				}
			}
		}
	}
}
