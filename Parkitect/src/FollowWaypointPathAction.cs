/*
 * Builds a LoopUntilFail that pops a position from a waypoint path and walks to it within
 * goalRange, optionally avoiding other people.
 */
using UnityEngine;
using BehaviourTree;

public class FollowWaypointPathAction : BehaviourTree.LoopUntilFail {
	private string inPath;

	public FollowWaypointPathAction(string inPath, float goalRange, bool avoidPeople = true) : base(
		new PopPositionFromWaypointPath(inPath, "FollowWaypointPathAction_walkToPosition"),
		new WalkToPositionAction("FollowWaypointPathAction_walkToPosition", goalRange, false).setAvoidPeople(avoidPeople))
	{
		this.inPath = inPath;
	}
}
