/*
 * Shows one job as a list row. setJob stores the job, subscribes to its state-change and removal
 * events, sets the icon and draws the row. updateEntry refreshes the text; while the job waits or
 * has no assignee, it restarts a coroutine that rewrites the state description every 60 seconds.
 * Removing the job destroys the row, OnDestroy drops both subscriptions, and clicking the state
 * moves the camera onto the assigned person.
 */
namespace Parkitect.UI
{
    using System.Collections;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    public class JobEntry : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI jobDescriptionText;
        [SerializeField] private Image jobIcon;
        [SerializeField] private GameObject jobStateIcon;
        [SerializeField] private TextMeshProUGUI jobStateText;
        [SerializeField] private Button jobEntryButton;

        private Job job;

        public void setJob(Job job)
        {
            this.job = job;

            job.OnStateChanged.mainThreadEvent += this.updateEntry;
            job.OnRemoved.mainThreadEvent += this.onJobRemoved;
            this.jobIcon.sprite = job.getIcon();
            this.updateEntry();
        }

        private void OnEnable()
        {
            // On re-enable the row is redrawn and the state-change listener is attached again.
            if (this.job != null)
            {
                updateEntry();
                this.job.OnStateChanged.mainThreadEvent += this.updateEntry;
            }
        }

        private void OnDisable()
        {
            this.job.OnStateChanged.mainThreadEvent -= this.updateEntry;
        }

        private void onJobRemoved(bool finished)
        {
            Destroy(gameObject);
        }

        private void OnDestroy()
        {
            if (this.job != null)
            {
                this.job.OnStateChanged.mainThreadEvent -= this.updateEntry;
                this.job.OnRemoved.mainThreadEvent -= this.onJobRemoved;
            }
        }

        private void updateEntry()
        {
            jobDescriptionText.text = job.getDescription();

            // Stops any earlier refresh loop on this row before deciding whether to start a new
            // one.
            StopAllCoroutines();

            // Waiting or unassigned jobs are redrawn every 60 seconds by the loop; other jobs are
            // redrawn only when their state changes.
            if (job.state == Job.State.WAITING || job.assignedTo == null)
            {
                StartCoroutine(updateCreatedAtTime());
            }
            else
            {
                jobStateText.text = job.getStateDescription();
            }

            // The state icon and button are active only with an assignee, as onClickJobState does
            // nothing without one.
            jobStateIcon.SetActive(job.assignedTo != null);
            this.jobEntryButton.interactable = job.assignedTo != null;
        }

        private IEnumerator updateCreatedAtTime()
        {
            for (;;)
            {
                jobStateText.text = job.getStateDescription();
                // WaitForSeconds follows scaled game time, so the interval stretches when time is
                // slowed or paused.
                yield return new WaitForSeconds(60f);
            }
        }

        public void onClickJobState()
        {
            if (job.assignedTo != null)
            {
                GameController.Instance.cameraController.lockOnto(job.assignedTo.gameObject);
            }
        }

    }
}
