/*
 * Keeps the park's saved list of jobs and runs a coroutine that matches waiting jobs to employees.
 * Jobs enter through addJob, which starts them and raises OnNewJob. They leave through cancelJob
 * or onJobFinished, which call the job's onRemove before removing it. Each pass of work walks the
 * list from the end, cancels irrelevant jobs, skips those that are not waiting, on cooldown or not
 * workable, and assigns each remaining job to the first employee who passes the rejection,
 * qualification, zone and availability checks. The lookup helpers find jobs by type plus subject
 * or item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class JobAgency : SerializedRawObject
{
    [Serialized]
    private List<Job> jobs = new List<Job>();

    public Park park;
    public MainThreadEvent<Job> OnNewJob = new MainThreadEvent<Job>();

    public JobAgency()
    {

    }

    public enum RejectionReason
    {
        UNREACHABLE,
        IMPOSSIBLE
    }

    /// <summary>
    /// IMPOSSIBLE rejections back the job off by ×1.5, while UNREACHABLE ones only record the
    /// rejection. Both unassign the job through addRejectedBy.
    /// </summary>
    public void rejectJob(Employee employee, Job job, RejectionReason rejectionReason)
    {
        if (job == null)
        {
            Debug.LogWarning("The job that's supposed to be rejected is null.");
            return;
        }

        if (rejectionReason == RejectionReason.IMPOSSIBLE)
        {
            job.increaseCooldown(1.5f);
        }

        job.addRejectedBy(employee);
    }

    public void addJob(Job job)
    {
        if (this.jobs.Contains(job))
        {
            Debug.LogWarning("This job already exists in the job agencys job list!");
            return;
        }

        if (job == null)
        {
            Debug.LogWarning("The job that's supposed to be added is null.");
            return;
        }

        // onCreate resets the state to WAITING and stamps the creation time, which starts the
        // proximity radius from 10 m.
        job.onCreate();
        this.jobs.Add(job);

        this.OnNewJob.raise(job);
    }

    public void cancelJob(Job job)
    {
        if (job == null)
            Debug.LogWarning("Canceling a job that is null.");
        else
            job.onRemove(false);

        this.jobs.Remove(job);
    }

    public delegate bool JobSelector<T>(T job) where T : Job;

    /// <summary>
    /// A lazy iterator that runs from newest to oldest and is re-evaluated on each enumeration.
    /// </summary>
    public IEnumerable<T> findJobs<T>(JobSelector<T> jobSelector) where T : Job
    {
        for (var i = this.jobs.Count - 1; i >= 0; i--)
        {
            if (this.jobs[i] as T != null)
            {
                var castJob = this.jobs[i] as T;

                if (jobSelector(castJob))
                    yield return castJob;
            }
        }
    }

    #region ISubjectJob
    public void cancelJobs<T>(BuildableObject subject) where T : Job, ISubjectJob
    {
        // Cancelling while iterating works because findJobs walks the indexes downward. Removing
        // the current job only shifts later entries, which have already been visited.
        using (var iterator = this.findJobs<T>(subject).GetEnumerator())
        {
            while (iterator.MoveNext())
            {
                var job = (Job)iterator.Current;
                this.cancelJob(job);
            }
        }
    }

    /// <summary>
    /// Returns the most recently added match, or null when no job of type T has this subject.
    /// </summary>
    public T findJob<T>(BuildableObject subject) where T : Job, ISubjectJob
    {
        for (var i = this.jobs.Count - 1; i >= 0; i--)
        {
            if (this.jobs[i] as T != null)
            {
                var castJob = this.jobs[i] as T;

                if (castJob.subject == subject)
                    return castJob;
            }
        }

        return null;
    }

    public IEnumerable<T> findJobs<T>(BuildableObject subject) where T : Job, ISubjectJob
    {
        for (var i = this.jobs.Count - 1; i >= 0; i--)
        {
            if (this.jobs[i] as T != null)
            {
                var castJob = this.jobs[i] as T;

                if (castJob.subject == subject)
                    yield return castJob;
            }
        }
    }
    #endregion

    #region IItemJob
    public void cancelItemJobs<T>(SerializedMonoBehaviour item) where T : Job, IItemJob
    {
        using (var iterator = this.findItemJobs<T>(item).GetEnumerator())
        {
            while (iterator.MoveNext())
            {
                var job = (Job)iterator.Current;
                this.cancelJob(job);
            }
        }
    }

    /// <summary>
    /// Same as findJob, but it matches on item; it returns the newest match or null.
    /// </summary>
    public T findItemJob<T>(SerializedMonoBehaviour item) where T : Job, IItemJob
    {
        for (var i = this.jobs.Count - 1; i >= 0; i--)
        {
            if (this.jobs[i] as T != null)
            {
                var castJob = this.jobs[i] as T;

                if (castJob.item == item)
                    return castJob;
            }
        }

        return null;
    }

    public IEnumerable<T> findItemJobs<T>(SerializedMonoBehaviour item) where T : Job, IItemJob
    {
        for (var i = this.jobs.Count - 1; i >= 0; i--)
        {
            if (this.jobs[i] as T != null)
            {
                var castJob = this.jobs[i] as T;

                if (castJob.item == item)
                    yield return castJob;
            }
        }
    }
    #endregion

    /// <summary>
    /// Unlike cancelJob there is no null guard, and the job keeps its state instead of becoming
    /// CANCELLED.
    /// </summary>
    public void onJobFinished(Job job)
    {
        job.onRemove(true);
        this.jobs.Remove(job);
    }

    /// <summary>
    /// Runs as a coroutine. This first loop runs once at start: it calls Initialize on every stored
    /// job and drops null entries.
    /// </summary>
    public IEnumerator work()
    {
        for (var i = this.jobs.Count - 1; i >= 0; i--)
        {
            var job = this.jobs[i];

            if (job != null)
                job.Initialize();
            else
                this.jobs.RemoveAt(i);
        }

        while (true)
        {
            var employees = this.park.getEmployees();

            for (var i = this.jobs.Count - 1; i >= 0; i--)
            {
                // The inner yield lets other code run between jobs, so the list may have shrunk
                // below i by the time the loop resumes.
                if (i >= this.jobs.Count)
                    continue;

                Job job = this.jobs[i];

                if (job.hasBecomeIrrelevant())
                {
                    this.cancelJob(job);
                    continue;
                }

                // Only waiting jobs that are out of cooldown and that the job itself reports as
                // workable are offered to employees.
                if (job.state != Job.State.WAITING || job.isOnCooldown() || !job.canBeWorkedOn())
                    continue;

                bool employeesWhoCouldTheoreticallyWorkOnThisExist = false;
                bool foundSomeoneToWorkOnThis = false;

                for (int j = 0; j < employees.Count; j++)
                {
                    Employee employee = employees[j];

                    if (job.hasBeenRejectedBy(employee))
                        continue;

                    if (!job.canBeAssignedTo(employee))
                        continue;

                    // Employees with no zone may take jobs anywhere.
                    if (employee.assignedToZone != null && !job.belongsToZone(employee.assignedToZone))
                        continue;

                    // This counts the employee as a candidate even if they turn out to be busy
                    // below.
                    employeesWhoCouldTheoreticallyWorkOnThisExist = true;

                    if (!employee.canWorkOnJob())
                        continue;

                    foundSomeoneToWorkOnThis = true;
                    job.assignTo(employee);
                    break;
                }

                //this job could not theoretically be worked on by anyone, increase the cooldown a bit.
                if (!employeesWhoCouldTheoreticallyWorkOnThisExist && employees.Count > 0)
                {
                    // The ×1.25 backoff turns a 4 s step into 5, then 6.25. With no employees at
                    // all, no backoff is applied.
                    job.increaseCooldown(1.25f);
                }

                if (!foundSomeoneToWorkOnThis)
                {
                    //the job could be worked on by some employee, but they're all busy rn.
                    job.resetRejectedBy();
                    // This is also reached when nobody qualified, so in both cases the rejections
                    // are cleared and every rejecter is reconsidered on the next pass.
                    job.onCanCurrentlyNotBeWorkedOnByAnyone();
                }

                // Handles one job per frame.
                yield return null;
            }

            // Waits a second after each full pass before fetching the employees again.
            yield return new WaitForSeconds(1);
        }
    }

    public ICollection<Job> getJobList()
    {
        // A read-only view of the live list, so callers see later changes but cannot add or remove
        // jobs.
        return jobs.AsReadOnly();
    }
}
