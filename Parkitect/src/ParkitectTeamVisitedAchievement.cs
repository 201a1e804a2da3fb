/*
 * Records which staff identities have entered the park as guests and completes once every ID
 * listed by the unique person manager has been seen. The seen IDs are saved and restored, so
 * progress carries across sessions.
 */
using System.Linq;
using System.Collections.Generic;

public class ParkitectTeamVisitedAchievement : AbstractAchievement
{
    private List<int> visitedParkitectStaff = new List<int>();

    public ParkitectTeamVisitedAchievement(string name) : base(name)
    {

    }

    public override void initialize()
    {
        EventManager.Instance.OnGuestEnteredPark += check;
    }

    private void check(Guest guest)
    {
        // Guests with an ID of -1 are rejected before the staff lookup, so they never reach the
        // list.
        if (guest.uniqueID != -1 && ScriptableSingleton<UniquePersonManager>.Instance.isParkitectStaff(guest.uniqueID))
        {
            // Each ID is stored only once, so repeat visits by the same person add no entries.
            if (!visitedParkitectStaff.Contains(guest.uniqueID))
            {
                visitedParkitectStaff.Add(guest.uniqueID);
            }

            bool collectedEveryPerson = true;
            // Completion is checked on each qualifying arrival and stops at the first staff ID not
            // yet seen.
            foreach (int id in ScriptableSingleton<UniquePersonManager>.Instance.getParkitectStaffIDs())
            {
                if (!visitedParkitectStaff.Contains(id))
                {
                    collectedEveryPerson = false;
                    break;
                }
            }
            
            if (collectedEveryPerson)
            {
                setCompleted();
            }
        }
    }

    public override void deInitialize()
    {
        EventManager.Instance.OnGuestEnteredPark -= check;
    }

    public override void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.serialize(context, values);
        values["visitedParkitectStaff"] = visitedParkitectStaff;
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);
        object visitedParkitectStaffObj;
        values.TryGetValue("visitedParkitectStaff", out visitedParkitectStaffObj);
        if (visitedParkitectStaffObj != null)
        {
            // Saved IDs come back as boxed longs inside a list of objects, so each one is unboxed
            // as long and then narrowed to int.
            this.visitedParkitectStaff = ((List<object>) visitedParkitectStaffObj).Select(a => (int) ((long) a)).ToList();
        }
    }
}
