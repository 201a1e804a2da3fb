using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class ParkGoalPanel : UIEntry<IScenarioGoal>
	{

		[SerializeField] private Sprite todoSprite;
		[SerializeField] private Sprite doneSprite;
		[SerializeField] private TextMeshProUGUI label;
		[SerializeField] private TextMeshProUGUI progressLabel;
		[SerializeField] private RectTransform progressDisplay;
		[SerializeField] private Image image;
		[SerializeField] private Slider progressSlider;
		[SerializeField] private PaletteGradient sliderColorPaletteGradient;
		[SerializeField] private RectTransform rewardsPanel;
		[SerializeField] private TextMeshProUGUI rewardsHeading;
		private bool hasDisabledRewards;
		[SerializeField] private Color disabledRewardColor = Color.white*0.6f;
		

		public override void setObject(IScenarioGoal goal)
		{
			base.setObject(goal);

			updateRewards();
			updateInfo();
		}

		private void updateRewards()
		{
			var rewards = getObject().rewards;

			foreach (var reward in rewards)
			{
				// Each reward supplies its own entry prefab, so text and terrain rewards can use
				// different entry types.
				ParkGoalRewardEntry cell = reward.getDisplayGO();

				ParkGoalRewardEntry inst_cell = Instantiate(cell);
				inst_cell.setObject(reward);
				inst_cell.transform.SetParent(rewardsPanel, false);
			}

			// The heading is hidden only when there are no rewards, and nothing here shows it
			// again.
			if (rewards.Count == 0)
			{
				rewardsHeading.gameObject.SetActive(false);
			}
		}

		public void updateInfo()
		{
			label.text = getObject().description;

			if (!hasDisabledRewards && getObject().hasReceivedRewards)
			{
				hasDisabledRewards = true;
				rewardsHeading.color = disabledRewardColor;
				foreach (ParkGoalRewardEntry rewardText in rewardsPanel.GetComponentsInChildren<ParkGoalRewardEntry>())
				{
					rewardText.setRewardColor(disabledRewardColor);
				}
			}

			// Optional goals count as done once rewarded; required goals count as done only when
			// the whole scenario is won. Either case pins the slider to full and hides the
			// progress text.
			if (getObject().isOptional && getObject().hasReceivedRewards
				|| !getObject().isOptional && GameController.Instance.park.scenario.goals.hasWonScenario)
			{
				image.sprite = doneSprite;
				progressSlider.value = 1;
				(progressSlider.fillRect.GetComponent<Image>()).color = sliderColorPaletteGradient.gradient.Evaluate(1);
				
				progressDisplay.gameObject.SetActive(false);
				return;
			}

			image.sprite = getObject().isCompleted ? doneSprite : todoSprite;

			progressSlider.value = getObject().progress;
			(progressSlider.fillRect.GetComponent<Image>()).color = sliderColorPaletteGradient.gradient.Evaluate(progressSlider.value);

			string goalProgressText = getObject().progressText;
			// Progress text appears only for incomplete goals whose text is not empty.
			progressDisplay.gameObject.SetActive(!getObject().isCompleted && !string.IsNullOrEmpty(goalProgressText));
			progressLabel.text = goalProgressText;
		}
	}
}
