/*
 * The base for all staff jobs. It holds the state the job agency reads and changes: a state of
 * WAITING, ACTIVE or CANCELLED, the employee working on the job, the creation time, a growing
 * retry cooldown and a list of employees who rejected it. onCreate runs when the agency adds a
 * job. assignTo hands the job over through the subclass's onAssignTo, and setBeingWorkedOnBy marks
 * it ACTIVE. A rejection or onNotBeingWorkedOnAnymore returns it to WAITING. Subclasses decide who
 * qualifies, whether the job can start and which zone it belongs to.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public abstract class Job : SerializedRawObject
{
    /// <summary>
    /// The upper bound, in seconds, for cooldownStep however many times increaseCooldown multiplies
    /// it.
    /// </summary>
    private const float maxCooldownTime = 30.0f;

    public enum State
    {
        WAITING,
        ACTIVE,
        CANCELLED
    }

    public Employee assignedTo { get; private set; }

    [Serialized]
    [DontSerializeIn(SerializationContext.Context.Scenario)]
    public int createdAtTime;

    /// <summary>
    /// A backing field, so that the property setter can raise OnStateChanged on every write.
    /// </summary>
    private State __state = State.WAITING;

    [Serialized]
    public State state
    {
        get { return this.__state; }
        // This raises the event even when the new value equals the old one.
        private set
        {
            this.__state = value;
            this.OnStateChanged.raise();
        }
    }
           
    public MainThreadEvent OnStateChanged = new MainThreadEvent();
    public MainThreadEvent<bool> OnRemoved = new MainThreadEvent<bool>();

    private float cooldownUntil;
    /// <summary>
    /// Starts at 4 s and is multiplied on each increaseCooldown. With ×1.5 it goes 4 → 6 → 9 → 13.5
    /// → 20.25 → 30.375, which is capped to 30.
    /// </summary>
    private float cooldownStep = 4f;

    private bool removed = false;

    protected Job()
    {

    }

    #region life cycle
    public virtual void Initialize()
    {

    }

    public void onCreate()
    {
        this.state = State.WAITING;
        this.createdAtTime = ParkInfo.ParkTime;
        this.Initialize();
    }

    public void onRemove(bool finished)
    {
        // The guard makes repeated removal a no-op, so OnRemoved is raised at most once.
        if (removed)
            return;

        this.removed = true;

        // A finished job keeps its current state. Only a cancellation sets CANCELLED, which also
        // makes hasBecomeIrrelevant true.
        if (!finished)
        {
            this.state = State.CANCELLED;
        }

        this.OnRemoved.raise(finished);
    }

    public bool isValid()
    {
        return !removed;
    }

    public void increaseCooldown(float multiplicator)
    {
        this.cooldownStep *= multiplicator;

        if (this.cooldownStep > maxCooldownTime)
            this.cooldownStep = maxCooldownTime;

        // The window is counted from now, so each call restarts the cooldown with the new, longer
        // step.
        this.cooldownUntil = ThreadTime.time + this.cooldownStep;
    }

    public bool isOnCooldown()
    {
        return ThreadTime.time < this.cooldownUntil;
    }
    #endregion

    #region rejections
    /// <summary>
    /// Not saved. It holds the employees the agency skips for this job until resetRejectedBy clears
    /// it.
    /// </summary>
    [NonSerialized]
    List<Employee> rejectedByEmployees = new List<Employee>();

    public void addRejectedBy(Employee employee)
    {
        if (!this.rejectedByEmployees.Contains(employee))
            this.rejectedByEmployees.Add(employee);

       // A rejection also unassigns the job and returns it to WAITING, so the agency can offer it
       // to someone else.
       this.onNotBeingWorkedOnAnymore();
    }

    /* Called if the Job is for whatever reasons not being worked on by its assigned Employee */
    public void onNotBeingWorkedOnAnymore()
    {
        this.assignedTo = null;
        this.state = State.WAITING;
    }

    public virtual void onCanCurrentlyNotBeWorkedOnByAnyone()
    {

    }

    public void resetRejectedBy()
    {
        this.rejectedByEmployees.Clear();
    }

    public bool hasBeenRejectedBy(Employee employee)
    {
        return this.rejectedByEmployees.Contains(employee);
    }
    #endregion

    public override bool canBeReferenced()
    {
        return true;
    }

    public abstract bool canBeAssignedTo(Employee employee);
    public void assignTo(Employee employee)
    {
        this.onAssignTo(employee);
    }

    public void setBeingWorkedOnBy(Employee employee)
    {
        this.assignedTo = employee;
        this.state = State.ACTIVE;
    }

    protected abstract void onAssignTo(Employee employee);

    public abstract bool canBeWorkedOn();
    
    public abstract bool belongsToZone(Zone zone);

    public virtual void drawDebugUI()
    {
        GUILayout.Label("[" + this.state + "] " + this.ToString());

        if (GUILayout.Button("Cancel"))
        {
            GameController.Instance.park.jobAgency.cancelJob(this);
        }

        GUILayout.Label(this.getDescription());
        GUILayout.Label(this.getStateDescription());
        GUILayout.Label("Rejected by: " + this.rejectedByEmployees.Count);

        if (this.isOnCooldown())
            GUILayout.Label("Cooldown: " + Mathf.RoundToInt(this.cooldownUntil - Time.time) + "s");
        else
            GUILayout.Label("No Cooldown");

        GUILayout.Space(20.0f);
    }

    public abstract string getDescription();

    public abstract Sprite getIcon();

    protected bool isWithinProximity(UnityEngine.Vector3 position, UnityEngine.Vector3 targetPosition)
    {
        var distance = (position - targetPosition).magnitude;

        var jobAgeInSeconds = ParkInfo.ParkTime - this.createdAtTime;
        // For example, a 3 s old job gets max(10, 5) = 10 m, a 30 s old job gets 50 m, and a 2
        // minute old job gets 200 m.
        var maxAllowedDistance = Mathf.Max(10, jobAgeInSeconds / 60f * 100f); //max allowed distance is at least 10m and grows by 100m every minute

        return distance <= maxAllowedDistance;  
    }

    public virtual bool hasBecomeIrrelevant()
    {
        return this.state == State.CANCELLED;
    }

    public virtual string getStateDescription()
    {
        if (this.assignedTo != null)
            return I18N.GetString("Being worked on by {0} ({1})", this.assignedTo.getName(), this.assignedTo.getJobName());

        // The wait is rounded to whole minutes; under 5 the generic text is shown. For example,
        // 290 s rounds to 5, so it reads "since 5 minutes".
        int minutes = Mathf.RoundToInt((ParkInfo.ParkTime - createdAtTime) / 60f);
        if (minutes < 5)
            return I18N.GetString("Waiting for available worker...");

        return I18N.GetString("Waiting for available worker since {0} minutes...", minutes);
    }

    public virtual bool exposeInUI()
    {
        return true;
    }
}
