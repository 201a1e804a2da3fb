using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    // The button that asks for a job (maintaining a ride, cleaning a shop): while such a job is pending it can't
    // be pressed again and its tooltip tells how the job is going; when the job is done or cancelled it can be
    // pressed again.
    [RequireComponent(typeof(Button))]
    public class JobStatusButton : MonoBehaviour
    {
        private Button button;
        private UITooltip tooltip;
        private Job job;

        private void Awake()
        {
            button = GetComponent<Button>();
            // beside the button's own tooltip
            tooltip = gameObject.AddComponent<UITooltip>();
        }

        public void setJob(Job job)
        {
            // Unsubscribes from the previous job first so its events no longer update this button.
            if (this.job != null)
            {
                this.job.OnStateChanged.mainThreadEvent -= updateUI;
                this.job.OnRemoved.mainThreadEvent -= onJobRemoved;
            }

            // A job that is no longer valid counts as no job, and the button stays pressable.
            this.job = job != null && job.isValid() ? job : null;

            if (this.job != null)
            {
                this.job.OnStateChanged.mainThreadEvent += updateUI;
                this.job.OnRemoved.mainThreadEvent += onJobRemoved;
            }

            updateUI();
        }

        private void onJobRemoved(bool finished)
        {
            setJob(null);
        }

        private void OnEnable()
        {
            // The events stay subscribed while the button is hidden, but a job that became invalid
            // meanwhile is dropped here.
            if (job != null && !job.isValid())
            {
                setJob(null);
            }
            else
            {
                updateUI();
            }
        }

        private void OnDestroy()
        {
            if (job != null)
            {
                job.OnStateChanged.mainThreadEvent -= updateUI;
                job.OnRemoved.mainThreadEvent -= onJobRemoved;
            }
        }

        private void updateUI()
        {
            // Before Awake has run, button is null and nothing is updated.
            if (button == null)
            {
                return;
            }

            button.interactable = job == null;
            tooltip.text = job != null ? job.getStateDescription() : null;
            // The tooltip shows only while a job is pending.
            tooltip.enabled = job != null;
        }
    }
}
