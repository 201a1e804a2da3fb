/*
 * Counts every guest entering the park, across saves, and completes once the running total reaches
 * the threshold.
 */
using System.Collections.Generic;

internal class GetXGuestsTotalAchievement : AbstractAchievement
{
    private readonly int unlockValue;

    public GetXGuestsTotalAchievement(string name, int unlockValue) : base(name)
    {
        this.unlockValue = unlockValue;
    }

    int totalGuests = 0;
    
    public override void initialize()
    {
        EventManager.Instance.OnGuestEnteredPark += check;
    }

    private void check(Guest guest)
    {
        // Pre-increment counts the entering guest before the compare, so a threshold of 1000 is
        // met by the thousandth arrival.
        if (++totalGuests >= unlockValue)
        {
            setCompleted();
        }
    }
    
    public override void deInitialize()
    {
        EventManager.Instance.OnGuestEnteredPark -= check;
    }
    
    public override void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.serialize(context, values);
        values["totalGuests"] = totalGuests;
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);
        if (values.ContainsKey("totalGuests"))
        {
            // The total is restored from a boxed long; a save without the key keeps the current
            // value, which is zero on a new instance.
            totalGuests = (int) ((long) values["totalGuests"]);
        }
    }
}
