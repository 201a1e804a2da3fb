/*
 * Row for one research team: status, name, hire date, current and last completed research, a
 * progress slider, a research aim dropdown and a budget slider. setObject records the team's
 * category index, fills every field and subscribes to the team's status event, which unbind
 * removes; only progress is polled, each frame in Update. Awake fills the dropdown from the
 * research categories, so its indices are the category indices that changeAim and researchIndex
 * use.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ResearchTeamEntry : UIEntry<ResearchTeam>
    {
        [SerializeField] private TextMeshProUGUI statusLabel;
        [SerializeField] private TextMeshProUGUI budgetLabel;
        [SerializeField] private TextMeshProUGUI currentResearchLabel;
        [SerializeField] private TextMeshProUGUI nameLabel;
        [SerializeField] private Slider progressSlider;
        [SerializeField] private Slider budgetSlider;
        [SerializeField] private TMP_Dropdown researchAimDropdown;
        [SerializeField] private TextMeshProUGUI hiredSinceLabel;
        [SerializeField] private TextMeshProUGUI lastCompleted;
        [SerializeField] private Button fireButton;
        /// <summary>
        /// Dropdown index of the team's category, applied again each time the fields are refreshed.
        /// </summary>
        int researchIndex;

        private void Awake()
        {
            var options = new System.Collections.Generic.List<string>();

            foreach (ResearchCategory category in GameController.Instance.park.scenario.research.getCategories())
            {
                options.Add(category.name);
            }
            researchAimDropdown.AddOptions(options);

            // The slider works in budget steps of 50, so 0 to 30 steps cover budgets from 0 to
            // 1500.
            budgetSlider.maxValue = 30;
            budgetSlider.minValue = 0;

            // The fire button starts hidden, and nothing here shows it.
            fireButton.gameObject.SetActive(false);
        }

        override public void setObject(ResearchTeam team)
        {
            base.setObject(team);

            researchIndex = GameController.Instance.park.scenario.research.getCategories().IndexOf(team.category);

            updateFields();

            team.onStatusUpdated += updateFields;
        }

        protected override void unbind()
        {
            base.unbind();

            getObject().onStatusUpdated -= updateFields;
        }

        private void Update()
        {
            updateProgress();
        }

        public void changeAim(int index)
        {
            ResearchCategory category = GameController.Instance.park.scenario.research.getCategories()[index];
            getObject().setCategory(category.categoryType);

            researchIndex = index;
        }

        public void budgetChanged(float budgetStep)
        {
            // Ignored while no team is bound, since the slider can report changes before
            // setObject.
            if (getObject() == null) return;
            // Step 4 sets a budget of 200; a budget of 0 or less shows "Paused".
            getObject().setBudget(budgetStep * 50);
            if (getObject().getBudget() <= 0)
            {
                budgetLabel.text = I18N.GetString("Paused");
            }
            else
            {
                budgetLabel.text = TextUtility.formatMoney(getObject().getBudget());
            }
        }

        public void fire()
        {
            ConfirmationBubble.launch(fireButton.transform as RectTransform, removeTeam);
        }

        private void removeTeam()
        {
            GameController.Instance.park.scenario.research.removeTeam(getObject());
        }

        private void updateProgress()
        {
            progressSlider.value = getObject().getProgress();
        }

        private void updateFields()
        {
            currentResearchLabel.text =
                getObject().researchItem == null || getObject().getStageIndex() == 0
                    ? "-"
                    : getObject().researchItem.name;

            lastCompleted.text = getObject().previousResearchItem == null
                ? "-"
                : getObject().previousResearchItem.name + " (" +
                  TextUtility.formatDate(getObject().previousResearchCompletionTime) + ")";

            hiredSinceLabel.text = TextUtility.formatDate(getObject().hiredTime);

            researchAimDropdown.value = researchIndex;

            statusLabel.text = getObject().getStatus();

            nameLabel.text = getObject().getName();

            budgetLabel.text = TextUtility.formatMoney(getObject().getBudget());

            // Converted back to steps: a budget of 250 puts the slider at step 5.
            budgetSlider.value = getObject().getBudget() / 50;
        }
    }
}
