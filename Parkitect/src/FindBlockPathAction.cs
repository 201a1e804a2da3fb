/*
 * Finds a block path from the person's position to a target position in the data context and
 * writes the node list under the output key. In blocking mode the search runs inline on the first
 * run. Otherwise initialize stops the person, queues a pathfinding animation on the main thread
 * and hands the search to the scheduler, whose callback clears isRunning. run waits for that
 * callback and a minimum animation time, ends the animation, waits for the animator to leave the
 * tagged state, then trims the result.
 */
using System.Collections.Generic;
using UnityEngine;
using BehaviourTree;

public class FindBlockPathAction : BehaviourTree.Node {
	/// <summary>
	/// The minimum display time of the pathfinding animation in non-blocking mode, measured from
	/// startTime with ThreadTime.
	/// </summary>
	private const float playAnimationForAtLeastSeconds = 1.5f;

	private string inTargetPosition;
	private string outPath;

	private bool blocking;
	private Person person;

	/// <summary>
	/// This one list is reused. initialize clears it, Pathfinding fills it, and the same instance
	/// is stored in the data context.
	/// </summary>
	private List<Pathfinding.PathNode> pathfindingResult = new List<Pathfinding.PathNode>();

	private Pathfinding pathfinding;
	private bool isRunning;
	private bool confirmedIsNotRunningAnymore;
	private float startTime;
	private ResultActionWaitForAnimatorNotInOrTransitioningToTaggedState waitForPathfindingAnimationEnd;

	private Block fromBlock;
	private Block toBlock;

	/// <summary>
	/// Defaults to non-blocking mode.
	/// </summary>
	public FindBlockPathAction (string inTargetPosition, string outPath) :this(inTargetPosition, outPath, false){}
	public FindBlockPathAction(string inTargetPosition, string outPath, bool blocking)
	{
		this.inTargetPosition = inTargetPosition;
		this.outPath = outPath;
		this.blocking = blocking;
	}

	public override void initialize(DataContext dataContext)
	{
		person = dataContext.person;
		pathfindingResult.Clear();

		var personPosition = dataContext.person.cachedTransform.position;
		var targetPosition = dataContext.getVector3(inTargetPosition);

		this.fromBlock = GameController.Instance.park.blockData.getBlock(personPosition);
		this.toBlock = GameController.Instance.park.blockData.getBlock(targetPosition);

		// When start and target are the same block, including when both are null, no search runs.
		// run then fails if either block is null and otherwise succeeds with the empty list.
		if (fromBlock == toBlock) {
			pathfinding = null;
			return;
		}

		pathfinding = new Pathfinding(personPosition, targetPosition, person, pathfindingResult);

		// Blocking mode does nothing more here; the search runs inside run.
		if (!blocking) {
			person.velocity = Vector3.zero;
			person.setAnimationSpeedFromWalkingSpeed(0);
			ExecuteOnMainThread.add<ActionSetAnimatorFloat>().set(person.animator, Person.animationParamWalkingSpeed, 0f);
			ExecuteOnMainThread.add<ActionSetAnimatorBool>().set(person.animator, Person.animationParamIsPathfindingRunning, true);
			ExecuteOnMainThread.add<ActionSetAnimatorTrigger>().set(person.animator, Person.animationParamTriggerStartPathfinding);
			isRunning = true;
			confirmedIsNotRunningAnymore = false;
			startTime = ThreadTime.time;
			PathfindingScheduler.Instance.add(new PathfindingSchedulerJob(pathfinding, onNonBlockingPathfindingCompleted));
		}
	}

	protected override Node.Result run(float deltaTime, DataContext dataContext)
	{
		if (pathfinding == null) {
			if (fromBlock == null || toBlock == null) {
				return Node.Result.FAILED;
			}
			
			dataContext.set(outPath, pathfindingResult);
			return Node.Result.SUCCESS;
		}

		if (blocking) {
			pathfinding.run();
		} else if (isRunning || ThreadTime.time - startTime < playAnimationForAtLeastSeconds) {
			return Node.Result.RUNNING;
		}

		// run is called repeatedly while waiting, so this flag makes the animator reset queue only
		// once.
		if (!confirmedIsNotRunningAnymore) {
			ExecuteOnMainThread.add<ActionSetAnimatorBool>().set(person.animator, Person.animationParamIsPathfindingRunning, false);
			ExecuteOnMainThread.add<ActionResetAnimatorTrigger>().set(person.animator, Person.animationParamTriggerStartPathfinding);
			if (!blocking) {
				waitForPathfindingAnimationEnd = ExecuteOnMainThread.add<ResultActionWaitForAnimatorNotInOrTransitioningToTaggedState>();
				waitForPathfindingAnimationEnd.set(person.animator, Person.animationLayerIndexBase, Person.animationTagPathfinding, 0.5f);
			}

			confirmedIsNotRunningAnymore = true;
		}

		if (waitForPathfindingAnimationEnd != null) {
			if (!waitForPathfindingAnimationEnd.hasResult) {
				return Result.RUNNING;
			}

			ExecuteOnMainThread.returnActionInstance(waitForPathfindingAnimationEnd);
		}

		// An empty result means no path was found, so the node fails.
		if (pathfindingResult.Count > 0) {
			// pop the first element which points to the current location
			pathfindingResult.RemoveAt(pathfindingResult.Count - 1);
			
			dataContext.set(outPath, pathfindingResult);
			return Node.Result.SUCCESS;
		}
		
		return Node.Result.FAILED;
	}
	
	/// <summary>
	/// The scheduler job calls this when the search ends; run polls isRunning.
	/// </summary>
	private void onNonBlockingPathfindingCompleted()
	{
		isRunning = false;
	}
}
