/*
 * Sends a person to a target position and plans around any stations on the way. Setup runs
 * pathfinding into person.pathfindingResult and turns each station node into an expected
 * experience: entering a queue or leaving an attraction. LongTermPlan then works through these in
 * order. Once none are left, a GoToLocationBehaviour walks the person to the target, and arrival
 * finishes the plan. An empty path, a full queue, a wrong exit or a failed walk all call
 * onPlanFailed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GoToPlan : LongTermPlan {
	/// <summary>
	/// Final destination; the first-aid and toilet plans, built with the one-argument constructor,
	/// set it in setupPreconditions.
	/// </summary>
	protected Vector3 target;

	public GoToPlan(Person person) : base(person) {
	}

	public GoToPlan(Person person, Vector3 target) : this(person) {
		this.target = target;
	}

	protected override Queue<ExpectedExperience> setupExpectedExperiences() {
		Queue<ExpectedExperience> expectedExperiences = new Queue<ExpectedExperience>();

		new Pathfinding(person.cachedTransform.position, target, person, person.pathfindingResult) {
			canUseTransportRides = true
		}.run();

		// No path means the plan fails and the empty queue is returned; Initialize sees the failed
		// flag and goes no further.
		if (person.pathfindingResult.Count <= 0) {
			onPlanFailed();
			return expectedExperiences;
		}

		// Walks the result from its last entry to its first, so expectations are queued in that
		// order.
		for (int i = person.pathfindingResult.Count - 1; i >= 0; i--) {
			Pathfinding.PathNode pathNode = person.pathfindingResult[i];

			// Only nodes that are both special and station nodes get past this check.
			if (!(pathNode is Pathfinding.SpecialPathNode) || !(pathNode is Pathfinding.StationPathNode)) {
				continue;
			}

			Pathfinding.StationPathNode stationPathNode = pathNode as Pathfinding.StationPathNode;
			if (stationPathNode.enter) {
				ExpectedExperience enterQueueExpectedExperience = new ExpectedExperience();

				// A node at x=3, z=7 gives the walk target (3.5, y, 7.5).
				Vector3 enterPosition = new Vector3(stationPathNode.x + 0.5f, stationPathNode.y,
						stationPathNode.z + 0.5f);
				enterQueueExpectedExperience.experience = new EnteredAttractionExperience(enterPosition,
						stationPathNode.stationController);
				enterQueueExpectedExperience.onStartedTakeAction = () => {
					GoToLocationBehaviour goToBehaviour = person.getBehaviour<GoToLocationBehaviour>();
					goToBehaviour.targetPosition = enterPosition;
					person.changeBehaviour(goToBehaviour);
					goToBehaviour.addOnFailedHandler(onPlanFailed);
					goToBehaviour.addOnFinishedHandler(() => {
						// Either a full queue block under the person or an attraction refusing
						// entry sets currentlyNotPossible, fails the plan and turns the person
						// around.
						Queue queue = person.currentBlock as Queue;
						if (queue != null && queue.isFull()) {
							//queue is full, u can't enter anymore
							currentlyNotPossible = true;
							onPlanFailed();
							person.instantlyChangeBehaviour<TurnAroundBehaviour>();
							return;
						}
						if (!stationPathNode.stationController.getAttraction().queueCanBeEntered()) {
							//queue is full, u can't enter anymore
							currentlyNotPossible = true;
							onPlanFailed();
							person.instantlyChangeBehaviour<TurnAroundBehaviour>();
							return;
						}

						QueueingBehaviour queueingBehaviour = person.getBehaviour<QueueingBehaviour>();
						queueingBehaviour.StationController = stationPathNode.stationController;
						person.changeBehaviour(queueingBehaviour);
						queueingBehaviour.addOnFailedHandler(onPlanFailed);
						// Advancing only once queueing has started moves the plan on to the next
						// expectation.
						advance();
					});
				};
				expectedExperiences.Enqueue(enterQueueExpectedExperience);
			} else {
				ExpectedExperience exitExpectedExperience = new ExpectedExperience();

				exitExpectedExperience.experience = new LeftAttractionExperience(Vector3.zero, stationPathNode.stationController);
				// This never advances by itself; onNewExperience does that on a matching leave
				// experience. It only fails the plan when the new behaviour is not roaming or the
				// person is off the station's exit block.
				exitExpectedExperience.OnBehaviourChanged = (oldBehaviour, newBehaviour) => {
					if (!(newBehaviour is RoamingBehaviour)) { //left too early
						onPlanFailed();
						return;
					}
					if (person.currentBlock != stationPathNode.stationController.getExit()) {
						onPlanFailed();
						return;
					}
				};
				expectedExperiences.Enqueue(exitExpectedExperience);
			}
		}

		return expectedExperiences;
	}

	protected override void onNoExpectedExperiencesLeft() {
		GoToLocationBehaviour goToBehaviour = person.getBehaviour<GoToLocationBehaviour>();
		goToBehaviour.targetPosition = target;
		person.changeBehaviour(goToBehaviour);
		goToBehaviour.addOnFinishedHandler(onReachedFinalDestination);
		goToBehaviour.addOnFailedHandler(onPlanFailed);
		goToBehaviour.addOnChangeAwayFromBehaviourHandler(onChangeAwayFromGoToBehaviour);
	}

	public override string getDescription() {
		return I18N.GetString("Heading somewhere..."); //i18n
	}

	public override PersonStatus getStatus() {
		var status = base.getStatus();
		status.buttons = new PersonStatusButton[] {
			new PersonStatusButton(ScriptableSingleton<UIAssetManager>.Instance.statusbarPanToButtonGO, () => {
							panToTarget();
						})
		};
		return status;
	}

	void panToTarget() {
		GameController.Instance.cameraController.panTo(target, false);
	}

	protected virtual void onReachedFinalDestination() {
		onPlanFinished();
	}

	/// <summary>
	/// Switching away mid-walk drops the plan without onPlanFailed, so no forced roaming and no
	/// subclass cooldowns follow.
	/// </summary>
	protected void onChangeAwayFromGoToBehaviour() {
		person.startLongTermPlan(null);
	}
}
