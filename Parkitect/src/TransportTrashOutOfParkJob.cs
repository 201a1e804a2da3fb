/*
 * A job to carry a trash bag out of the park, for janitors with their trash-bin emptying task
 * enabled. The reachability, distance and zone checks all use the bag's pickup position, fetched
 * fresh on each call. The job becomes irrelevant once the bag is null and is otherwise always
 * workable. Assignment switches the janitor to TransportTrashOutOfParkBehaviour.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class TransportTrashOutOfParkJob : Job, IItemJob
{
    [SerializedReference]
    public TrashBag trashBag { get; private set; }

    public TransportTrashOutOfParkJob()
    {

    }

    public TransportTrashOutOfParkJob(TrashBag trashBag)
    {
        this.trashBag = trashBag;
    }

    /// <summary>
    /// Exposing the bag as the item lets the agency's findItemJob and cancelItemJobs locate this
    /// job by its bag.
    /// </summary>
    public SerializedMonoBehaviour item { get { return this.trashBag; } }

    public override bool hasBecomeIrrelevant()
    {
        return base.hasBecomeIrrelevant() || this.trashBag == null;
    }

    public override bool canBeAssignedTo(Employee employee)
    {
        if (!(employee is Janitor) || !(employee as Janitor).taskEmptyTrashBins)
            return false;

        if (!ConnectivityMapper.Instance.canReachEmployees(employee.cachedTransform.position, this.trashBag.getPickupPosition()))
            return false;

        return this.isWithinProximity(employee.cachedTransform.position, this.trashBag.getPickupPosition());
    }

    public override bool belongsToZone(Zone zone)
    {
        return zone.contains(this.trashBag.getPickupPosition());
    }

    public override bool canBeWorkedOn()
    {
        return true;
    }

    protected override void onAssignTo(Employee employee)
    {
        TransportTrashOutOfParkBehaviour behaviour = employee.getBehaviour<TransportTrashOutOfParkBehaviour>();
        behaviour.job = this;
        employee.changeBehaviour(behaviour);
    }

    public override string getDescription()
    {
        return I18N.GetString("Transport trash out of park");
    }

    public override Sprite getIcon()
    {
        return UIAssetManager.Instance.jobIconTrash;
    }
}
