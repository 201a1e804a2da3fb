/*
 * A person behaviour that walks to a zone. It finds a reachable block in the zone, turns it into a
 * target position, plans a blocking block path, then follows the path while checking whether the
 * person is already in the zone. The zone enters the data context in Initialize. A missing zone
 * fails at once, and any failure starts a cooldown of 60.
 */
using System;
using UnityEngine;
using System.Runtime.CompilerServices;

public class WalkToZoneBehaviour : TreeBehaviour {
	[NonSerialized][SerializedReference]
	public Zone targetZone;

	protected override BehaviourTree.Node setupTree()
	{
		// The Parallel succeeds as soon as either the zone check or the path following succeeds.
		// Entering the zone partway along the path therefore ends the walk early.
		return
			new BehaviourTree.Sequence(
				new FindReachableBlockInZoneAction("targetZone", "targetBlock"),
				new TurnBlockIntoWalkToPositionAction("targetBlock", "targetPosition"),
				new FindBlockPathAction("targetPosition", "path", true),
				new BehaviourTree.Parallel(
					BehaviourTree.Parallel.Fail.IfAllNodesFail,
					BehaviourTree.Parallel.Succeed.IfOneNodeSucceeds,
					new IsInZoneCondition("targetZone"),
					new FollowBlockPathAction("path")
				)
			);
	}

	public override void onChangeToThisBehaviour(PersonBehaviour fromBehaviour, bool isDeserialized)
	{
		// A null zone fails without running the base setup, so the tree never starts.
		if (targetZone == null) {
			onFailed();
		} else {
			base.onChangeToThisBehaviour(fromBehaviour, isDeserialized);
		}
	}

	protected override void Initialize(bool isDeserialized)
	{
		base.Initialize(isDeserialized);
		dataContext.set("targetZone", targetZone);
	}

	protected override void onFailed()
	{
		base.onFailed();
		person.setCooldownOn(Person.COOLDOWN_GO_TO_ZONE, 60);
	}

	public override string getDescription()
	{
		return I18N.GetString("Heading for zone \"{0}\"", new object[] { targetZone.Name});
	}
}
