/// <summary>
/// Looks up an entrance/exit in the data context and queues a main-thread action to open its
/// attraction gate, succeeding at once without waiting for it.
/// </summary>
public class OpenAttractionGateAction : BehaviourTree.Node
{
	private string inEntranceExit;

	public OpenAttractionGateAction(string inEntranceExit)
	{
		this.inEntranceExit = inEntranceExit;
	}

	protected override BehaviourTree.Node.Result run(float deltaTime, BehaviourTree.DataContext dataContext)
	{
		ExecuteOnMainThread.add<ActionOpenAttractionGate>().set(dataContext.get<EntranceExit>(this.inEntranceExit).attractionGate);
		return BehaviourTree.Node.Result.SUCCESS;
	}
}
