using UnityEngine;

/** something a person experienced at a place and time; kept in the person's ExperienceLog and expected by long term plans */
public abstract class Experience : SerializedRawObject
{
    [Serialized]
    public int timeStamp { get; private set; }

    [Serialized]
    public Vector3 position { get; private set; }

    /// <summary>
    /// Leaves timeStamp at 0 and position at zero until the serialized values are set.
    /// </summary>
    protected Experience()
    {
    }

    protected Experience(Vector3 position)
    {
        this.position = position;
        // Stamped with the park time at construction, not when the experience is logged.
        this.timeStamp = ParkInfo.ParkTime;
    }

    /// <summary>
    /// Whether other is the same kind of experience (subclasses also compare what it was about; time and place don't
    /// matter, so a plan's expected experience matches the one that happens).
    /// </summary>
    public virtual bool isEqualTo(Experience other)
    {
        return other != null && other.GetType() == GetType();
    }

    public abstract string getDescription();
}
