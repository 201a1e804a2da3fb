/*
 * Base for employee behaviours that work on a Job. On entry, a missing, irrelevant or unworkable
 * job fails at once. Otherwise the behaviour subscribes to the job's removal and marks the
 * employee as its worker. Leaving undoes both. Finishing reports the job to the job agency, and
 * failing rejects it as impossible.
 */
using UnityEngine;

public abstract class ExecuteJobBehaviour : TreeBehaviour {
    [System.NonSerialized]
    [SerializedReference]
    public Job job;

    public override void onChangeToThisBehaviour(PersonBehaviour fromBehaviour, bool isDeserialized) {
        if (job == null || job.hasBecomeIrrelevant() || !job.canBeWorkedOn()) {
            // On failure the base entry is skipped entirely.
            onFailed();
        } else {
            base.onChangeToThisBehaviour(fromBehaviour, isDeserialized);

            job.OnRemoved.immediateEvent += onJobRemoved;
            job.setBeingWorkedOnBy(person as Employee);
        }
    }

    public override void onChangeAwayFromThisBehaviour() {
        base.onChangeAwayFromThisBehaviour();
        if (job != null) {
            job.OnRemoved.immediateEvent -= onJobRemoved;
            job.onNotBeingWorkedOnAnymore();
        }
    }

    private void onJobRemoved(bool finished) {
        // Removal without completion counts as a failure.
        if (!finished) {
            onFailed();
        }
    }

    protected override void onFinished() {
        base.onFinished();
        gameController.park.jobAgency.onJobFinished(job);
    }

    protected override void onFailed() {
        base.onFailed();
        gameController.park.jobAgency.rejectJob((Employee)person, job, JobAgency.RejectionReason.IMPOSSIBLE);
    }
}
