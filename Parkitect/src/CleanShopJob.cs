/*
 * A cleaning job for a shop that only janitors with their shop-cleaning task enabled can take. The
 * job agency asks it whether an employee qualifies. On assignment it gives itself to that
 * employee's CleanShopBehaviour and switches the employee to it. It drops out of matching once its
 * shop is null or the base job has been cancelled.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class CleanShopJob : Job, ISubjectJob
{
    public bool manually;

    [SerializedReference]
    public Shop shop { get; private set; }

    public CleanShopJob()
    {

    }

    public CleanShopJob(Shop shop, bool manually)
    {
        this.shop = shop;
        this.manually = manually;
    }

    public BuildableObject subject { get { return shop; } }

    public override bool hasBecomeIrrelevant()
    {
        return base.hasBecomeIrrelevant() || shop == null;
    }

    public override bool canBeAssignedTo(Employee employee)
    {
        // The checks run from cheapest to most costly: employee type and task flag, then path
        // reachability to the shop centre, then the distance limit that widens as the job ages.
        if(!(employee is Janitor) || !(employee as Janitor).taskCleanShops)
            return false;

        if (!ConnectivityMapper.Instance.canReachEmployees(employee.cachedTransform.position, this.shop.centerPosition))
            return false;

        return this.isWithinProximity(employee.cachedTransform.position, this.shop.centerPosition);
    }

    public override bool canBeWorkedOn()
    {
        return true;
    }

    public override bool belongsToZone(Zone zone)
    {
        return zone.contains(this.shop.centerPosition);

    }

    protected override void onAssignTo(Employee employee)
    {
        CleanShopBehaviour behaviour = employee.getBehaviour<CleanShopBehaviour>();
        // The job is attached to the behaviour before the switch, so the behaviour already carries
        // it when it becomes the employee's current behaviour.
        behaviour.job = this;
        employee.changeBehaviour(behaviour);
    }

    public override string getDescription()
    {
        return I18N.GetString("Cleaning {0}", this.shop.getCustomizedColorizedName());
    }

    public override Sprite getIcon()
    {
        return UIAssetManager.Instance.jobIconCleaning;
    }

    public override bool exposeInUI()
    {
        return true;
    }
}
