/*
 * Random event that turns some guests into vandals and ends once few enough remain or a time limit
 * passes. trigger flags random guests and stores a threshold and a deadline; ban and leave events
 * shrink the vandal list and refresh the count in the notification. The list is not serialized, so
 * init rebuilds it from guests still flagged as vandals and subscribes to those events, and stop
 * unsubscribes. end clears the flag on the remaining vandals and announces that they have left.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Parkitect.UI;
using UnityEngine;

public class VandalismWaveEvent : SerializedRawObject, IRandomEvent
{
    [Serialized] private bool active = false;
    [Serialized] private int maxEndTime = int.MaxValue;
    [Serialized] private int stopAtVandalsLeft = 0;

    private NotificationBarEntry entry;

    /// <summary>
    /// In memory only; rebuilt in init from guest flags.
    /// </summary>
    private List<Guest> vandals = new List<Guest>();

    private string message = I18N.GetString("A group of vandals is roaming the park");
    private string secondary = I18N.GetString("Consider hiring more Security staff");

    public void init()
    {
        EventManager.Instance.OnVandalBanned += onGuestBanned;
        EventManager.Instance.OnGuestLeftPark += onGuestLeft;

        // Banned guests are left out so they never count as remaining.
        foreach (Guest guest in GameController.Instance.park.getGuests().Where(guest => guest.isVandal && !guest.isBanned))
        {
            vandals.Add(guest);
        }

        if (vandals.Count > 0)
        {
            showNotification(true);
        }
    }

    public void stop()
    {
        EventManager.Instance.OnVandalBanned -= onGuestBanned;
        EventManager.Instance.OnGuestLeftPark -= onGuestLeft;
    }

    void onGuestBanned(Guest guest, bool manually)
    {
        // Only guests in the list change the shown count.
        if (vandals.Remove(guest))
        {
            updateVandalCountText();
        }
    }

    void onGuestLeft(Guest guest)
    {
        if (vandals.Remove(guest))
        {
            updateVandalCountText();
        }
    }

    public bool canTrigger()
    {
        // Needs at least one guest and park time above 900.
        return !active && GameController.Instance.park.getGuestCount() > 0 && ParkInfo.ParkTime > 900;
    }

    public float triggerChance()
    {
        // how many security ppl in park
        float securityCountInPark = 0;
        foreach (Employee e in GameController.Instance.park.getEmployees())
        {
            if (e is Security)
            {
                securityCountInPark++;
            }
        }
        if (securityCountInPark == 0)
        {
            // With no security staff the weight is at its cap, 2.
            return 2;
        }

        // based on amount of guests
        float value = GameController.Instance.park.getGuestCount() / (securityCountInPark * 80 * 2.5f);

        // The weight is guests per 200 per security member, raised to 1.3 and capped at 2; e.g.
        // 100 guests with one security member gives 0.5, and 0.5^1.3 is about 0.41, while 400
        // guests give 2, which reaches the cap.
        return Mathf.Min(2, Mathf.Pow(value, 1.3f));
    }

    public void trigger()
    {
        ReadOnlyCollection<Guest> guests = GameController.Instance.park.getGuests();
        int countGuests = guests.Count;

        // Integer Random.Range excludes its upper bound and at least 2 are made; e.g. 100 guests
        // give bounds 6 and 11, so 6 to 10 vandals.
        int vandalsCount = Mathf.Max(2, UnityEngine.Random.Range(System.Math.Min(Mathf.RoundToInt(countGuests * 0.05f + 1), 8), System.Math.Min(Mathf.RoundToInt(countGuests * 0.1f + 1), 15)));

        // The event may stop when this many or fewer remain, e.g. 10 vandals give 2.
        stopAtVandalsLeft = Mathf.Max(1, vandalsCount / 5);

        for (int i = 0; i < vandalsCount; i++)
        {
            Guest guest = guests[UnityEngine.Random.Range(0, countGuests - 1)];

            guest.setIsVandal(true);

            // The same guest can be picked twice, so the list may hold fewer entries than
            // vandalsCount.
            if (!vandals.Contains(guest))
            {
                vandals.Add(guest);
            }
        }

        Debug.Log("Created " + vandalsCount + " vandals");

        active = true;
        // Deadline 1200 park time after triggering, used when vandals stay above the threshold.
        maxEndTime = ParkInfo.ParkTime + 1200;
    }

    public bool mayStop()
    {
        return active && (vandals.Count <= stopAtVandalsLeft || ParkInfo.ParkTime > maxEndTime);
    }

    public void end()
    {
        active = false;

        if (entry != null)
        {
            entry.cancel();
            entry = null;
        }

        // Only guests still in the list lose the flag; banned or departed vandals were removed
        // earlier.
        foreach (Guest guest in vandals)
        {
            guest.setIsVandal(false);
        }
        vandals.Clear();

        maxEndTime = int.MaxValue;

        NotificationBar.Instance.addNotification(new Notification(I18N.GetString("All the vandals have left the park"), Notification.Type.DEFAULT), false);
    }

    public void notifyStart()
    {
        showNotification();
    }

    void showNotification(bool silent = false)
    {
        entry = NotificationBar.Instance.addOngoingNotification(new Notification(message, secondary, Notification.Type.DEFAULT), silent);

        // The count is filled in at once so the entry never shows without it.
        updateVandalCountText();
    }

    void updateVandalCountText()
    {
        if (entry != null)
        {
            // The count line uses the plural form for vandals.Count and is followed by the
            // secondary hint.
            entry.setAdditionalText(
                I18N.GetPluralString("There is one vandal remaining.", "There are {0} vandals remaining.", vandals.Count)
                + "\n" + secondary);
        }
    }

    public void tick()
    {
    }

    public string getDebugName()
    {
        return "Vandalism wave";
    }
}
