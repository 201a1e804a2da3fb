/// <summary>
/// Pairs a Pathfinding search with a callback: completed() advances the search one isFinished step
/// and reports whether it ended, and triggerOnCompleted() invokes the handler when one was given.
/// </summary>
public class PathfindingSchedulerJob {

	public delegate void OnCompletedHandler();

	public Pathfinding pathfinding { get; private set; }
	private OnCompletedHandler onCompletedHandler;
	
	public PathfindingSchedulerJob(Pathfinding pathfinding, OnCompletedHandler onCompletedHandler) {
		this.pathfinding = pathfinding;
		this.onCompletedHandler = onCompletedHandler;
	}

	public bool completed() {
		if (!pathfinding.isFinished()) {
			return false;
		}
		return true;
	}

	public void triggerOnCompleted() {
		if (onCompletedHandler != null) {
			onCompletedHandler();
		}
	}
}
