/*
 * Keeps a capped, protobuf-serialized pool of guests who left the park so they can be handed back
 * later as returning visitors. addReturningGuest copies a departing Guest's identity and stats
 * into a ReturningGuest, skips seeds already held, and trims unprotected entries once the list
 * grows past the cap. retrieveReturningGuest removes and returns a random entry.
 * firstRemovableIndex marks where the trimming scan resumes, and retrieval lowers it when entries
 * shift.
 */
using ProtoBuf;
using System.Collections.Generic;
using UnityEngine;

[ProtoContract]
public class ReturningGuests
{

    private const int maxReturningGuests = 500;

    [ProtoMember(1)]
    List<ReturningGuest> returningGuests = new List<ReturningGuest>();
    HashSet<int> returningGuestSeeds = new HashSet<int>();

    /// <summary>
    /// Entries before this index have already been scanned and found to be favorites or
    /// notification guests, so trimming starts after them.
    /// </summary>
    int firstRemovableIndex = 0;

    [ProtoContract]
    public class ReturningGuest
    {
        [ProtoMember(1)]
        public int seed;

        [ProtoMember(2)]
        public int uniqueID = -1;
        [ProtoMember(3)]
        public int visits;
        [ProtoMember(4)]
        public bool isFavorite;
        [ProtoMember(5)]
        public bool triggerExperienceNotifications;

        [ProtoMember(6)]
        public string forename;
        [ProtoMember(7)]
        public string surname;
        [ProtoMember(8)]
        public string nickname;
    }

    public void addReturningGuest(Guest guest)
    {
        if (returningGuestSeeds.Contains(guest.seed)) return;

        // Trimming starts only above 500 entries and removes unprotected entries until fewer than
        // 500 remain. With 501 entries it removes the first two unprotected ones from
        // firstRemovableIndex on, which leaves 499 before the new guest is added.
        if (returningGuests.Count > maxReturningGuests)
        {
            for (int i = firstRemovableIndex; i < returningGuests.Count; i++)
            {
                ReturningGuest r = returningGuests[i];
                if (!r.isFavorite && !r.triggerExperienceNotifications)
                {
                    returningGuests.RemoveAt(i);
                    // RemoveAt shifted the next entry into slot i, so i steps back and the
                    // following line leaves firstRemovableIndex pointing at that same slot.
                    i--;
                    if (returningGuests.Count < maxReturningGuests) break;
                }
                firstRemovableIndex = i + 1;
            }
        }

        // If every scanned entry was protected, the list can stay above the cap, and then only
        // favorites and notification guests are still added.
        if(returningGuests.Count > maxReturningGuests && !guest.isFavorite && !guest.triggerExperienceNotifications) return;

        ReturningGuest returningGuest = new ReturningGuest();
        returningGuest.seed = guest.seed;
        returningGuest.uniqueID = guest.uniqueID;
        returningGuest.visits = guest.visits;
        returningGuest.isFavorite = guest.isFavorite;
        returningGuest.triggerExperienceNotifications = guest.triggerExperienceNotifications;

        returningGuest.forename = guest.forename;
        returningGuest.surname = guest.surname;
        returningGuest.nickname = guest.nickname;

        returningGuests.Add(returningGuest);
        returningGuestSeeds.Add(returningGuest.seed);
    }

    public ReturningGuest retrieveReturningGuest()
    {
        if(returningGuests.Count <= 0) return null;

        int r = Random.Range(0, returningGuests.Count);
        // Removing slot r moves every later entry down one place, so an unscanned entry could land
        // below the old index; lowering the index to r keeps those entries in the next scan.
        firstRemovableIndex = Mathf.Min(firstRemovableIndex, r);
        ReturningGuest returningGuest = returningGuests[r];

        returningGuests.RemoveAt(r);
        returningGuestSeeds.Remove(returningGuest.seed);
        return returningGuest;
    }

    public void drawDebug()
    {
        foreach (ReturningGuest r in returningGuests)
        {
            GUILayout.Label(r.seed + " | " + r.forename + " " + r.surname);
        }
    }
}
