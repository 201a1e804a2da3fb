/*
 * Decides each tick whether a queueing person must wait, succeeding while they are blocked. It
 * also writes a speed limit into the data context under "WalkToPositionAction_speedLimit". The
 * person is compared with the one before them in the station's queue. They are blocked when that
 * person stands on a queue block farther from the entrance, or is close and nearly still; they are
 * slowed when close; and they are always blocked on the entrance block. Failing after having been
 * blocked queues an idle-animation interrupt.
 */
using UnityEngine;
using BehaviourTree;
using System.Collections.Generic;

public class IsQueueBlockedCondition : BehaviourTree.Node
{
	private const float minNextPersonDist = 1f / 3f;
	private const float maxNextPersonDistForSpeedLimit = 2f / 3f;

	private string inStationController;

	private Person person;
	private StationController stationController;
	private Block nextBlock;

	private int positionInQueue;
	/// <summary>
	/// The queue position is looked up again only when the removal ID changes or the position is
	/// still unknown (-1).
	/// </summary>
	private uint positionInQueueLastQueueRemovalModificationID;
	private bool previouslyHasBeenBlocked;

	public IsQueueBlockedCondition(string inStationController)
	{
		this.inStationController = inStationController;
	}

	public override void initialize(DataContext dataContext)
	{
		person = dataContext.person;
		stationController = dataContext.get<StationController>(inStationController);

		positionInQueue = -1;

		previouslyHasBeenBlocked = false;
	}

	protected override Node.Result run(float deltaTime, DataContext dataContext)
	{
		if (stationController.queueRemovalModificationID != positionInQueueLastQueueRemovalModificationID || positionInQueue < 0) {
			positionInQueue = stationController.getPositionInQueue(person);
			positionInQueueLastQueueRemovalModificationID = stationController.queueRemovalModificationID;
		}

		// Resets the limit to none on every tick; the checks below may lower it.
		dataContext.set("WalkToPositionAction_speedLimit", float.MaxValue);

		if (positionInQueue > 0) {
			var otherPerson = stationController.queueingPeople[positionInQueue - 1];
			var otherCompleteQueueBlock = otherPerson.currentBlock as Queue;
			var currentCompleteQueueBlock = person.currentBlock as Queue;

			if (otherCompleteQueueBlock != null && currentCompleteQueueBlock != null && otherCompleteQueueBlock.distanceToEntrance > currentCompleteQueueBlock.distanceToEntrance) {
				previouslyHasBeenBlocked = true;
				return Node.Result.SUCCESS;
			}

			var offs = otherPerson.cachedTransform.position - person.cachedTransform.position;
			var dist = offs.magnitude;
			// Blocked when within 1/3 of a unit and the other person's squared speed is below
			// 0.05, which is a speed under about 0.22.
			if (dist < minNextPersonDist && otherPerson.velocity.sqrMagnitude < 0.05f) {
				previouslyHasBeenBlocked = true;
				return Node.Result.SUCCESS;
			} else if (dist < maxNextPersonDistForSpeedLimit) {
				// At a distance of 0.5, the limit is walking speed times 0.5 / (2/3), which is
				// 0.75 of walking speed.
				dataContext.set("WalkToPositionAction_speedLimit", person.calculateWalkingSpeed() * (dist / maxNextPersonDistForSpeedLimit));
			}

			// When both people share a block, the divider is the midpoint toward the next queue
			// block nearer the entrance. If this person is horizontally closer to it than the
			// person before them, they are held to half that person's speed.
			if (otherPerson.currentBlock == person.currentBlock && currentCompleteQueueBlock != null) {
				var queueTowardsEntrance = currentCompleteQueueBlock.getNextQueueTowardsEntrance();
				if (queueTowardsEntrance != null) {
					var divider = person.currentBlock.centerPosition + (queueTowardsEntrance.centerPosition - person.currentBlock.centerPosition) / 2;
					var myXZDivOffset = person.currentPosition - divider;
					myXZDivOffset.y = 0;
					var myDistanceToDivider = myXZDivOffset.sqrMagnitude;

					var otherPersonXZDivOffset = otherPerson.currentPosition - divider;
					otherPersonXZDivOffset.y = 0;
					var otherPersonDistanceToDivider = otherPersonXZDivOffset.sqrMagnitude;
					if (myDistanceToDivider < otherPersonDistanceToDivider) {
						dataContext.set("WalkToPositionAction_speedLimit", otherPerson.velocity.magnitude * 0.5f);
					}
				}
			}
		}

		if (person.currentBlock == stationController.getEntrance()) {
			dataContext.set("WalkToPositionAction_speedLimit", 0f);
			previouslyHasBeenBlocked = true;
			return Node.Result.SUCCESS;
		}

		// The flag stays set until the next initialize, so every failing tick after the first
		// block queues the interrupt.
		if (previouslyHasBeenBlocked) {
			ExecuteOnMainThread.add<ActionInterruptIdleAnimation>().set(person);
		}

		return Node.Result.FAILED;
	}
}
