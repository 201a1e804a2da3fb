/*
 * Moves a resource delivery to the building it is addressed to, and only handymen can take it. The
 * constructor, and after loading an after-deserialization handler, both write this job back into
 * the delivery's deliveryJob, so the two objects point at each other. Reachability and distance
 * are measured from the employee to the pickup spot. canBeWorkedOn also requires that the pickup
 * spot can reach the destination.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class DeliveryJob : Job, ISubjectJob, IItemJob
{
    [SerializedReference]
    public ResourceDelivery resourceDelivery { get; private set; }

    public DeliveryJob()
    {

    }

    public DeliveryJob(ResourceDelivery resourceDelivery)
    {
        this.resourceDelivery = resourceDelivery;
        this.resourceDelivery.deliveryJob = this;
    }

    public BuildableObject subject { get { return this.resourceDelivery.deliverTo; } }
    public SerializedMonoBehaviour item { get { return this.resourceDelivery; } }

    public override bool hasBecomeIrrelevant()
    {
        // The short-circuit order matters: deliverTo is only dereferenced after the delivery and
        // the destination have been null-checked. A destination that is no longer opened also ends
        // the job.
        return base.hasBecomeIrrelevant() || this.resourceDelivery == null || this.resourceDelivery.deliverTo == null || !this.resourceDelivery.deliverTo.opened;
    }

    public override bool canBeAssignedTo(Employee employee)
    {
        if (!(employee is Handyman))
            return false;

        if (!ConnectivityMapper.Instance.canReachEmployees(employee.cachedTransform.position, resourceDelivery.getPickupPosition()))
            return false;

        return isWithinProximity(employee.cachedTransform.position, resourceDelivery.getPickupPosition());
    }

    public override bool canBeWorkedOn()
    {
        // Unlike the shop jobs, this can keep the job out of the agency's matching pass while the
        // crate and the destination are not connected.
        return ConnectivityMapper.Instance.canReachEmployees(resourceDelivery.getPickupPosition(), resourceDelivery.deliverTo.centerPosition);
    }

    public override bool belongsToZone(Zone zone)
    {
        // Either end counts, so a zoned handyman qualifies if the destination or the delivery's
        // current position lies inside their zone.
        return zone.contains(this.resourceDelivery.deliverTo.centerPosition) || zone.contains(resourceDelivery.transform.position);
    }

    protected override void onAssignTo(Employee employee)
    {
        DeliverResourcesBehaviour behaviour = employee.getBehaviour<DeliverResourcesBehaviour>();
        behaviour.job = this;
        employee.changeBehaviour(behaviour);
    }

    public override string getDescription()
    {
        return I18N.GetString("Deliver {0} to {1}", resourceDelivery.resource.getColorizedName(), resourceDelivery.deliverTo.getCustomizedColorizedName());
    }

    public override Sprite getIcon()
    {
        return UIAssetManager.Instance.jobIconDeliveries;
    }

    public override void drawDebugUI()
    {
        if (GUILayout.Button("Jump to crate"))
        {
            GameController.Instance.cameraController.focusOn(this.resourceDelivery.getPickupPosition());
        }

        base.drawDebugUI();
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);
        // Relinking is deferred to the after-deserialization handler instead of being done here.
        // The null check skips the relink when no delivery was loaded.
        Deserializer.Instance.addAfterDeserializationHandler(() => { if (resourceDelivery != null) resourceDelivery.deliveryJob = this; });
    }
}
