/// <summary>
/// Stores a fixed value in the data context, e.g. to mark that an earlier part of the tree has been done.
/// </summary>
public class SetDataContextValueAction : BehaviourTree.Node
{
    private string outKey;

    private object value;

    public SetDataContextValueAction(string outKey, object value)
    {
        this.outKey = outKey;
        this.value = value;
    }

    /// <summary>
    /// Always reports success, so it never stops a sequence; every run stores the value given to
    /// the constructor under outKey.
    /// </summary>
    protected override BehaviourTree.Node.Result run(float deltaTime, BehaviourTree.DataContext dataContext)
    {
        dataContext.set(outKey, value);
        return BehaviourTree.Node.Result.SUCCESS;
    }
}
