/*
 * Research tab that lists one ResearchTeamEntry per research team above a hire button. When
 * research is disabled in the park settings, a notice replaces the main content and no events are
 * wired. While research is enabled, the entries are rebuilt on every teams-changed event from the
 * research controller. The first team is free; each further team costs 5000 after a confirmation
 * bubble and a funds check.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ResearchTab : MonoBehaviour
    {
        [SerializeField] RectTransform mainTabContent;
        [SerializeField] RectTransform content;
        [SerializeField] private ResearchTeamEntry researchTeamEntryGO;
        [SerializeField] private Button hireButton;
        [SerializeField] private TextMeshProUGUI disabledText;
        private ResearchController researchController;

        private void Awake()
        {
            researchController = GameController.Instance.park.scenario.research;
            disabledText.gameObject.SetActive(!GameController.Instance.park.settings.researchEnabled);
            mainTabContent.gameObject.SetActive(GameController.Instance.park.settings.researchEnabled);
        }

        void OnEnable()
        {
            if (!GameController.Instance.park.settings.researchEnabled) return;
            refreshTeams();

            researchController.onTeamsChanged += refreshTeams;
        }

        private void OnDisable()
        {
            if (!GameController.Instance.park.settings.researchEnabled) return;
            researchController.onTeamsChanged -= refreshTeams;
        }


        public void clickAddTeam()
        {
            if (researchController.teamCount > 0)
            {
                // Extra teams cost money, so the player confirms first; the free first team is
                // added at once.
                ConfirmationBubble.launch(hireButton.transform as RectTransform, () => { addTeam(); });
            }
            else
            {
                addTeam();
            }
        }

        private void addTeam()
        {
            if (researchController.teamCount > 0)
            {

                if (!GameController.Instance.park.parkInfo.mayDoPurchase(5000f))
                {
                    ErrorMessageController.showErrorMessage(GlobalStrings.NOT_ENOUGH_MONEY);
                    return;
                }

                GameController.Instance.park.parkInfo.moneyTransaction(-5000f, MonthlyTransactions.Transaction.RESEARCH);
            }
            // New teams start in the second category returned by getCategories, so at least two
            // categories must exist.
            ResearchCategory category = researchController.getCategories()[1];
            researchController.addNewTeam(category.categoryType, MathUtility.roundToNearest(195, 50));
        }

        private void refreshTeams()
        {
            //delete old teams

            foreach (ResearchTeamEntry researchTeamEntry in content.GetComponentsInChildren<ResearchTeamEntry>())
            {
                // Destroy takes effect at the end of the frame, so the old entries still exist
                // while the new ones are added and are gone by the next frame.
                Destroy(researchTeamEntry.gameObject);
            }

            //add new teams

            foreach (ResearchTeam team in researchController.getTeams())
            {
                ResearchTeamEntry researchTeamEntry = Instantiate(researchTeamEntryGO);
                researchTeamEntry.setObject(team);

                researchTeamEntry.transform.SetParent(content, false);
            }

            var hireText = hireButton.GetComponentInChildren<TextMeshProUGUI>();
            var buttonText = I18N.GetString("Hire new research team");
            if (researchController.teamCount > 0)
            {
                // The price is shown only once a team exists, matching the charge in addTeam.
                buttonText += " - "+TextUtility.formatMoney(5000f);
            }
            hireText.text = buttonText;

            if (researchController.canAddNewTeam)
            {
                hireButton.interactable = true;
            }
            else
            {
                hireButton.interactable = false;
                // When no more teams can be added the button is also hidden, and nothing here
                // shows it again.
                hireButton.gameObject.SetActive(false);
            }
        }
    }
}
