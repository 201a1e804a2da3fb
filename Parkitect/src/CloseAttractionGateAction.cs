/*
 * Queues a main-thread close of the gate for the entrance or exit named in the data context.
 */
using BehaviourTree;

public class CloseAttractionGateAction : BehaviourTree.Node {
	private string inEntranceExit;

	public CloseAttractionGateAction(string inEntranceExit)
	{
		this.inEntranceExit = inEntranceExit;
	}
	
	protected override Node.Result run(float deltaTime, DataContext dataContext)
	{
		EntranceExit entranceExit = dataContext.get<EntranceExit>(inEntranceExit);
		
		if (entranceExit != null) {
			ExecuteOnMainThread.add<ActionCloseAttractionGate>().set(entranceExit.attractionGate);
		}
		
		// Succeeds even when no entrance or exit is found.
		return Node.Result.SUCCESS;		
	}
}
