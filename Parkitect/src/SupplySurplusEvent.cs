using System;
using Parkitect.UI;
using UnityEngine;

/// <summary>
/// Supply event that lowers prices of a resource: trigger runs the base setup, then picks a price
/// factor between 0.5 and 0.9. The ongoing notification appears only when the inherited resource is
/// set, both on start and when re-shown on load.
/// </summary>
public class SupplySurplusEvent : SupplyEvent
{
    [Serialized] public float decrease = 1;

    private string message = I18N.GetString("There is a supply surplus of {0}, decreasing prices by {1}%");

    public override void trigger()
    {
        base.trigger();

        // The shown percent is 100 - factor * 100, e.g. 0.7 shows 30.
        decrease = 1 - UnityEngine.Random.Range(0.1f, 0.5f);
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
            Notification notification = new Notification(I18N.GetString(message, resource.getColorizedName(), TextUtility.formatNumber(decrease * -100 + 100)), Notification.Type.DEFAULT);
            notification.getCompletionPercent = getCompletionPercent;
            entry = NotificationBar.Instance.addOngoingNotification(notification, silent);
        }
    }

    public override void tick()
    {
    }

    public override string getDebugName()
    {
        return "Supply surplus";
    }
}
