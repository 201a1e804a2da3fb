using Parkitect.Tutorial;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    // Leads the player through a tutorial sequence: it shows the description of the active step and goes on to
    // the next step when the step is finished (steps that wait for the player go on with the next button); the
    // window closes after the last step.
    public class TutorialWindow : UIWindow
    {
        [SerializeField] private TextMeshProUGUI descriptionText;
        [SerializeField] private Button nextButton;

        private TutorialSequence tutorialSequence;

        public void setTutorialSequence(TutorialSequence tutorialSequence)
        {
            this.tutorialSequence = tutorialSequence;
            windowFrame.setTitle(I18N.GetString(tutorialSequence.name));
            // the first step is entered the same way as every later one; a sequence with no step
            // closes the window at once
            goToNextStep();
        }

        private void Update()
        {
            if (tutorialSequence == null)
            {
                return;
            }

            TutorialStep step = tutorialSequence.getActiveStep();
            // a finished step that waits for the player stays until the next button is pressed
            if (step != null && step.isFinished() && step.canContinueAutomatically())
            {
                goToNextStep();
            }
        }

        // a tutorial left early takes back what its active step set up
        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (tutorialSequence != null && tutorialSequence.getActiveStep() != null)
            {
                tutorialSequence.getActiveStep().onFinish();
            }
        }

        public void next()
        {
            TutorialStep step = tutorialSequence != null ? tutorialSequence.getActiveStep() : null;
            // the button does nothing while the active step is not finished
            if (step != null && step.isFinished())
            {
                goToNextStep();
            }
        }

        private void goToNextStep()
        {
            if (!tutorialSequence.goToNextStep())
            {
                // cleared before closing, so Update stops and OnDestroy leaves the ended sequence
                // alone
                tutorialSequence = null;
                windowFrame.close();
                return;
            }

            TutorialStep step = tutorialSequence.getActiveStep();
            descriptionText.text = string.IsNullOrEmpty(step.description) ? string.Empty : I18N.GetString(step.description);
            nextButton.gameObject.SetActive(!step.canContinueAutomatically());
        }
    }
}
