/// <summary>
/// A path only employees may use: guests can't step onto it, so their pathfinding, wandering and connectivity go
/// around it; queues and attraction entrances don't connect to it. It is built in the employee path styles.
/// </summary>
public class EmployeePath : Path
{
    public override bool canBeSteppedOn(Block fromBlock, IPathfindingAgent byPerson)
    {
        // A null agent or any non-employee is refused before the base rules run, so guests can
        // never step onto this path.
        if (byPerson == null || !byPerson.isEmployee())
        {
            return false;
        }

        return base.canBeSteppedOn(fromBlock, byPerson);
    }

    public override PathStyleContainer getPathStyleContainer()
    {
        return ScriptableSingleton<AssetManager>.Instance.employeePathStyles;
    }
}
