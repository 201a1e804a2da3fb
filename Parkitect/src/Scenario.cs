using System;

/// <summary>
/// What makes a park a scenario: its description, goals and research. Saved in the park and in the header of
/// its savegame and scenario files; the guid tells which scenario a savegame was started from.
/// </summary>
public class Scenario : SerializedRawObject
{
    [Serialized]
    public string guid;

    [Serialized]
    public string description;

    [Serialized]
    public GoalsController goals;

    [Serialized]
    public ResearchController research;

    public Scenario()
    {
        // Every new scenario gets its own guid, and goals and research are never null after
        // construction.
        guid = Guid.NewGuid().ToString();
        goals = new GoalsController();
        research = new ResearchController();
    }
}
