/*
 * Counts popped balloons and completes when the count reaches the threshold, saving the count so
 * it continues across loads.
 */
using System.Collections.Generic;

internal class PopXBalloonsAchievement : AbstractAchievement
{
    private readonly int unlockValue;

    public PopXBalloonsAchievement(string name, int unlockValue) : base(name)
    {
        this.unlockValue = unlockValue;
    }

    int popCount = 0;
    
    public override void initialize()
    {
        EventManager.Instance.OnBalloonPopped += check;
    }

    private void check(Balloon balloon)
    {
        // The pop is counted before the compare, so a threshold of 10 completes on the tenth pop.
        if (++popCount >= unlockValue)
        {
            setCompleted();
        }
    }

    public override void deInitialize()
    {
        EventManager.Instance.OnBalloonPopped -= check;
    }
    
    public override void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.serialize(context, values);
        values["popCount"] = popCount;
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);
        if (values.ContainsKey("popCount"))
        {
            // The saved value is a boxed long, so it is unboxed as long first and then narrowed to
            // int.
            popCount = (int) ((long) values["popCount"]);
        }
    }
}
