/*
 * A repair job for a broken attraction that only mechanics with the repair task enabled can take.
 * On Initialize, unless the ride broke by crashing, it adds an ongoing notification-bar entry and
 * subscribes to its own events. State changes refresh the entry's extra text with the state
 * description. Removal cancels the entry and clears it.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable()]
public class RepairAttractionJob : AttractionJob
{
    private Parkitect.UI.NotificationBarEntry notificationBarEntry;

    public RepairAttractionJob() : base(null)
    {
    }

    public RepairAttractionJob(Attraction attraction) : base(attraction) { }

    public override void Initialize()
    {
        base.Initialize();

        // With a null attraction, as after the parameterless constructor, no entry is made and no
        // handlers are attached.
        if (this.attraction != null && !this.attraction.isBroken(Attraction.BreakReason.CRASHED)) // we don't want to have the notification when the ride is crashed
        {
            this.notificationBarEntry = Parkitect.UI.NotificationBar.Instance.addOngoingNotification(new Parkitect.UI.Notification(I18N.GetString("{0} is broken.", this.attraction.getCustomizedColorizedName()), this.attraction.getBreakReason(), Parkitect.UI.Notification.Type.BROKEN_RIDE, attraction.getCameraFocusPoint()), this.isDeserialized);
            this.OnStateChanged.mainThreadEvent += this.updateNotificationState;
            this.OnRemoved.mainThreadEvent += this.onJobRemoved;
        }
    }

    private void updateNotificationState()
    {
        // This runs on every state change, so the text follows assignment, return to waiting and
        // cancellation.
        if (this.notificationBarEntry != null)
            this.notificationBarEntry.setAdditionalText(this.getStateDescription());
    }

    private void onJobRemoved(bool finished)
    {
        if (this.notificationBarEntry != null)
        {
            // The reference is cleared after cancelling, so a later call does nothing.
            this.notificationBarEntry.cancel();
            this.notificationBarEntry = null;
        }
    }

    public override bool canBeAssignedTo(Employee employee)
    {
        if (!(employee is Mechanic) || !(employee as Mechanic).taskRepairRides)
            return false;

        return base.canBeAssignedTo(employee);
    }

    protected override void onAssignTo(Employee employee)
    {
        RepairAttractionBehaviour behaviour = employee.getBehaviour<RepairAttractionBehaviour>();
        behaviour.job = this;
        employee.changeBehaviour(behaviour);
    }

    public override string getDescription()
    {
        return I18N.GetString("Repair {0}", attraction.getCustomizedColorizedName());
    }

    public override Sprite getIcon()
    {
        return UIAssetManager.Instance.jobIconMaintenance;
    }
}
