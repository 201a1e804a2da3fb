/*
 * Edits the stored feedback for the current scenario. When attached, it loads the entry for the
 * scenario's guid into two rating sliders and a comment field, and each slider's label follows its
 * value. When the frame closes, the slider and comment values are written back. Money and time are
 * recorded the first time a won scenario's window closes, and CampaignFeedback is saved.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class CampaignFeedbackWindow : UIWindow
    {
        [SerializeField] private Slider difficultySlider;
        [SerializeField] private TextMeshProUGUI difficultyLabel;

        [SerializeField] private Slider funSlider;
        [SerializeField] private TextMeshProUGUI funLabel;

        [SerializeField] private TMP_InputField commentInputField;

        private CampaignFeedback.ScenarioFeedback feedback;

        public override void onAttachedToWindowFrame(UIWindowFrame windowFrame)
        {
            base.onAttachedToWindowFrame(windowFrame);
            // Closing the frame is what writes the values back, so the handler is registered
            // before the fields are filled.
            windowFrame.OnClose += onWindowClose;

            feedback = CampaignFeedback.Instance.getFeedback(GameController.Instance.park.scenario.guid);

            difficultySlider.value = feedback.difficultyRating;
            funSlider.value = feedback.funRating;
            commentInputField.text = feedback.comment;

            // Setting the sliders in code may not have updated the labels, so both are set
            // explicitly.
            updateDifficultyRatingLabel();
            updateFunRatingLabel();
        }

        public void onDifficultyRatingChanged(float value)
        {
            updateDifficultyRatingLabel();
        }

        public void onFunRatingChanged(float value)
        {
            updateFunRatingLabel();
        }

        private void updateDifficultyRatingLabel()
        {
            // The slider value is truncated to an int, and 0 to 4 map to the five labels. For
            // example, 2.7 becomes 2 and shows "Medium". Any other value leaves the label as it
            // was.
            switch ((int) difficultySlider.value)
            {
                case 0:
                    difficultyLabel.text = "Very Low";
                    break;
                case 1:
                    difficultyLabel.text = "Low";
                    break;
                case 2:
                    difficultyLabel.text = "Medium";
                    break;
                case 3:
                    difficultyLabel.text = "High";
                    break;
                case 4:
                    difficultyLabel.text = "Very High";
                    break;
            }
        }

        private void updateFunRatingLabel()
        {
            switch ((int) funSlider.value)
            {
                case 0:
                    funLabel.text = "Very Low";
                    break;
                case 1:
                    funLabel.text = "Low";
                    break;
                case 2:
                    funLabel.text = "Medium";
                    break;
                case 3:
                    funLabel.text = "High";
                    break;
                case 4:
                    funLabel.text = "Very High";
                    break;
            }
        }

        protected void onWindowClose(UIWindowFrame window)
        {
            feedback.difficultyRating = (int) difficultySlider.value;
            feedback.funRating = (int) funSlider.value;
            feedback.comment = commentInputField.text;
            // Finishing data is recorded only when the scenario is won and the feedback is not yet
            // finished. Later closes therefore keep the first end money and time.
            if (GameController.Instance.park.scenario.goals.hasWonScenario && !feedback.finished)
            {
                feedback.endMoney = GameController.Instance.park.parkInfo.money;
                feedback.requiredTime = ParkInfo.ParkTime;
                // hasWonScenario is true inside this branch, so finished becomes true.
                feedback.finished = GameController.Instance.park.scenario.goals.hasWonScenario;
            }

            CampaignFeedback.Instance.save();
        }
    }
}
