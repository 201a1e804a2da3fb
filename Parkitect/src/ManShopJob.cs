/*
 * A staffing job for a product shop that only shopkeepers can take. It becomes irrelevant when the
 * shop is null or no longer opened. It is hidden from the job UI because exposeInUI returns false.
 * Assignment gives the job to the employee's ManShopBehaviour.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class ManShopJob : Job, ISubjectJob
{
    [SerializedReference]
    public ProductShop shop { get; private set; }
    
    public ManShopJob()
    {

    }

    public ManShopJob(ProductShop shop)
    {
        this.shop = shop;
    }

    public BuildableObject subject { get { return this.shop; } }

    public override bool hasBecomeIrrelevant()
    {
        // The null check comes before opened, so a destroyed shop never gets dereferenced.
        return base.hasBecomeIrrelevant() || this.shop == null || !this.shop.opened;
    }

    public override bool canBeAssignedTo(Employee employee)
    {
        if (!(employee is Shopkeeper))
            return false;

        // Reachability and distance use the shop's transform position, while the zone test uses
        // centerPosition.
        if (!ConnectivityMapper.Instance.canReachEmployees(employee.cachedTransform.position, this.shop.transform.position))
            return false;

        return this.isWithinProximity(employee.cachedTransform.position, this.shop.transform.position);
    }

    public override bool belongsToZone(Zone zone)
    {
        return zone.contains(this.shop.centerPosition);
    }

    public override bool canBeWorkedOn()
    {
        return true;
    }

    protected override void onAssignTo(Employee employee)
    {
        ManShopBehaviour behaviour = employee.getBehaviour<ManShopBehaviour>();
        behaviour.job = this;
        employee.changeBehaviour(behaviour);
    }

    public override string getDescription()
    {
        return I18N.GetString("Work at {0}", this.shop.getCustomizedColorizedName());
    }

    public override Sprite getIcon()
    {
        return UIAssetManager.Instance.jobIconManShop;
    }

    public override bool exposeInUI()
    {
        return false;
    }
}
