/*
 * A loop that pops the next block from a path, checks that it is the current block or connected to
 * it, turns it into a walk position and walks there. Values pass between the steps through fixed
 * data-context keys.
 */
using UnityEngine;
using BehaviourTree;

public class FollowBlockPathAction : BehaviourTree.Loop
{
	private string inPath;

	public FollowBlockPathAction(string inPath) : base(
		new PopBlockFromBlockPathAction(inPath, "FollowBlockPathAction_walkToBlock"),
		new IsBlockConnectedToCurrentBlockAction("FollowBlockPathAction_walkToBlock"),
		new TurnBlockIntoWalkToPositionAction("FollowBlockPathAction_walkToBlock", "FollowBlockPathAction_walkToPosition"),
		new WalkToPositionAction("FollowBlockPathAction_walkToPosition", false))
	{
		this.inPath = inPath;
	}

	protected override Node.Result getLoopResult(Node.Result currentNodeResult)
	{
		// A failure from the pop step ends the loop with success; a failure from any other step
		// fails the loop. Any other result keeps it running.
		if (currentNodeResult == Node.Result.FAILED) {
			if (!(actionSequence[currentAction] is PopBlockFromBlockPathAction)) {
				return Node.Result.FAILED;
			}
			return Node.Result.SUCCESS;
		}

		return Node.Result.RUNNING;
	}
}
