using System;
using Parkitect.UI;
using UnityEngine;

/// <summary>
/// Random event during which shops receive no new supplies. trigger picks a length of 1 to 2 months
/// and stores start and end park times; endTime equal to int.MaxValue marks it inactive. While
/// active, an ongoing notification shows progress through that span; once park time passes endTime,
/// end cancels the notification, resets endTime and asks each product shop to check its ingredient
/// orders.
/// </summary>
public class SupplyProblemsEvent : SerializedRawObject, IRandomEvent
{
    /// <summary>
    /// Serialized with the times so the duration text can be rebuilt after loading.
    /// </summary>
    [Serialized] private float months = 0;
    [Serialized] private int startTime = int.MaxValue;
    [Serialized] private int endTime = int.MaxValue;

    private NotificationBarEntry entry;

    private string message = I18N.GetString("There are problems with the supplier of shop goods");
    private string additionalText = I18N.GetString("Shops will not receive any new supplies. The problems will last for approximately {0}");

    public bool isActive
    {
        get
        {
            return endTime != int.MaxValue;
        }
    }

    public float triggerChance()
    {
        // Never chosen before park time 900; after that a fixed weight of 0.5.
        if (ParkInfo.ParkTime < 900)
        {
            return 0;
        }

        return 0.5f;
    }

    public void end()
    {
        if (entry != null)
        {
            entry.cancel();
        }

        // Resetting marks the event inactive for isActive and canTrigger.
        endTime = int.MaxValue;

        // check all shops if they can take another order.
        for (int i = 0; i < GameController.Instance.park.shops.Count; i++)
        {
            ProductShop shop = GameController.Instance.park.shops[i] as ProductShop;
            if (shop != null)
            {
                shop.checkOrderIngredients();
            }
        }
    }

    public void notifyStart()
    {
        showNotification();
    }

    public void init()
    {
        // After loading, an event still in progress gets its notification back with silent set.
        if (endTime != int.MaxValue)
        {
            showNotification(true);
        }
    }

    public void stop()
    {
    }

    void showNotification(bool silent = false)
    {
        // The duration uses the same product as trigger, rounded, e.g. months 1.5 gives 450.
        Notification notification = new Notification(message, I18N.GetString(additionalText, TextUtility.formatTimespan(Mathf.RoundToInt(10 * 30 * months))), Notification.Type.DEFAULT);
        notification.getCompletionPercent = getCompletionPercent;
        entry = NotificationBar.Instance.addOngoingNotification(notification, silent);
    }

    public bool canTrigger()
    {
        // Also blocked while the random event manager reports a supply event active.
        return endTime == int.MaxValue && !GameController.Instance.park.randomEventManager.isSupplyEventActive();
    }

    public void trigger()
    {
        months = UnityEngine.Random.Range(1f, 2f);
        startTime = ParkInfo.ParkTime;
        // E.g. months 1.25 at park time 1000 gives endTime 1000 + 375 = 1375.
        endTime = ParkInfo.ParkTime + (int)(10 * 30 * months);
    }

    public bool mayStop()
    {
        return ParkInfo.ParkTime > endTime;
    }

    private float getCompletionPercent()
    {
        // Gives 0 at start and 1 at end, clamped; halfway gives 0.5.
        return Mathf.InverseLerp(startTime, endTime, ParkInfo.ParkTime);
    }

    public void tick()
    {
    }

    public string getDebugName()
    {
        return "Supply problems";
    }
}
