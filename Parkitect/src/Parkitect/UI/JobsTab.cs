/*
 * Rebuilds the job list each time the tab is enabled. It destroys the old rows, adds a JobEntry
 * for each job the agency exposes, then listens for new jobs so later ones are appended. Each row
 * destroys itself when its job is removed.
 */
namespace Parkitect.UI
{
    using UnityEngine;

    public class JobsTab : MonoBehaviour
    {

        [SerializeField] private Transform jobsContentPanel;

        private void OnEnable()
        {
            foreach (Transform child in this.jobsContentPanel)
            {
                Destroy(child.gameObject);
            }

            foreach (var job in GameController.Instance.park.jobAgency.getJobList())
            {
                this.addJobEntry(job);
            }

            GameController.Instance.park.jobAgency.OnNewJob.mainThreadEvent += this.addJobEntry;
        }

        private void OnDisable()
        {
            if (GameController.Instance.isQuittingGame)
                return;

            GameController.Instance.park.jobAgency.OnNewJob.mainThreadEvent -= this.addJobEntry;
        }

        private void addJobEntry(Job job)
        {
            if (!job.exposeInUI())
            {
                return;
            }

            var jobEntry = Instantiate<JobEntry>(ScriptableSingleton<UIAssetManager>.Instance.jobEntryGO);
            jobEntry.setJob(job);
            // Passing false keeps the prefab's local layout values instead of its world position.
            jobEntry.transform.SetParent(this.jobsContentPanel, false);
        }

    }
}
