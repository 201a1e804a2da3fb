/*
 * Counts vandal bans made by hand and completes the achievement once the count reaches the
 * configured threshold. The count is saved and restored through serialize and deserialize. The
 * handler is attached only between initialize and deInitialize.
 */
using System.Collections.Generic;

internal class BanXVandalsAchievement : AbstractAchievement
{
    private readonly int unlockValue;

    public BanXVandalsAchievement(string name, int unlockValue) : base(name)
    {
        this.unlockValue = unlockValue;
    }

    private int banCount;

    public override void initialize()
    {
        EventManager.Instance.OnVandalBanned += onVandalBanned;
    }

    private void onVandalBanned(Guest vandal, bool manually)
    {
        // Automatic bans are ignored, so only manual bans advance the counter; with a threshold of
        // 3 the third manual ban completes it.
        if (manually)
        {
            if (++banCount >= unlockValue)
            {
                setCompleted();
            }    
        }
    }

    public override void deInitialize()
    {
        EventManager.Instance.OnVandalBanned -= onVandalBanned;
    }

    public override void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.serialize(context, values);
        values["banCount"] = banCount;
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);
        if (values.ContainsKey("banCount"))
        {
            // The stored number comes back boxed as a long, so it is unboxed as long before
            // narrowing to int; unboxing it straight to int would throw.
            banCount = (int) ((long) values["banCount"]);
        }
    }
}
