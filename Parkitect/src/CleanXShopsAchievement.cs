/*
 * Counts shop cleanings and completes the achievement when the count reaches the configured
 * threshold, keeping the count in saved data.
 */
using System.Collections.Generic;

internal class CleanXShopsAchievement : AbstractAchievement
{
    private readonly int unlockValue;
    
    public CleanXShopsAchievement(string name, int unlockValue) : base(name)
    {
        this.unlockValue = unlockValue;
    }

    int cleanCount = 0;
    
    public override void initialize()
    {
        EventManager.Instance.OnShopCleaned += check;
    }

    private void check(Shop shop, bool manually)
    {
        // Every cleaning counts, whether manual or not; the counter is incremented before the
        // compare, so with a threshold of 5 the fifth cleaning completes it.
        if (++cleanCount >= unlockValue)
        {
            setCompleted();
        }
    }

    public override void deInitialize()
    {
        EventManager.Instance.OnShopCleaned -= check;
    }

    public override void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.serialize(context, values);
        values["cleanCount"] = cleanCount;
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);
        if (values.ContainsKey("cleanCount"))
        {
            // The saved count is read back as a boxed long and narrowed to int.
            cleanCount = (int) (long) values["cleanCount"];
        }
    }
}
