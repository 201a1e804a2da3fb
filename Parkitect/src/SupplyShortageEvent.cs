/*
 * Supply event that raises prices of a resource: trigger runs the base setup, then picks a price
 * factor between 1.1 and 1.5. The ongoing notification appears only when the inherited resource is
 * set, both on start and when re-shown on load.
 */
using System;
using Parkitect.UI;
using UnityEngine;

public class SupplyShortageEvent : SupplyEvent
{
    [Serialized] public float increase = 1f;

    private string message = I18N.GetString("There is a supply shortage of {0}, increasing prices by {1}%");

    public override void trigger()
    {
        base.trigger();

        // The shown percent is factor * 100 - 100, e.g. 1.25 shows 25.
        increase = 1f + UnityEngine.Random.Range(0.1f, 0.5f);
    }

    public override float triggerChance()
    {
        // Fixed weight, the same at any park time.
        return 1.5f;
    }

    public override void notifyStart()
    {
        showNotification();
    }

    public override void init()
    {
        // Re-shown with silent set on every init, provided a resource is present.
        showNotification(true);
    }

    public override void stop()
    {
    }

    void showNotification(bool silent = false)
    {
        if (resource != null)
        {
            Notification notification = new Notification(I18N.GetString(message, resource.getColorizedName(), TextUtility.formatNumber(increase * 100 - 100)), Notification.Type.DEFAULT);
            notification.getCompletionPercent = getCompletionPercent;
            entry = NotificationBar.Instance.addOngoingNotification(notification, silent);
        }
    }

    public override void tick()
    {
    }

    public override string getDebugName()
    {
        return "Supply shortage";
    }
}
