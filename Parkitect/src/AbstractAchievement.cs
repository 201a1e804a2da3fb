/*
 * Base for achievements that remember whether they were unlocked: a subclass hooks into the game
 * in initialize, releases it in deInitialize, and calls setCompleted when its condition holds; the
 * completed flag survives save and load.
 */
using System.Collections.Generic;

public abstract class AbstractAchievement : SerializedRawObject, IUnlockableAchievement
{
    public AbstractAchievement(string name)
    {
        this.name = name;
    }

    public AchievementController achievementController { get; set; }

    public string name { get; private set; }
    public bool completed { get; private set; }

    protected void setCompleted()
    {
        // The flag is set before reporting, and achievementController must already be assigned or
        // this call throws.
        completed = true;
        achievementController.unlockAchievement(name);
    }

    public override void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.serialize(context, values);

        values["completed"] = completed;
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);

        // Saves without the key leave completed false.
        if (values.ContainsKey("completed"))
        {
            completed = (bool)values["completed"];
        }
    }

    public abstract void initialize();
    public abstract void deInitialize();
}
