/*
 * Makes an employee spend time maintaining an attraction taken from the data context, then repairs
 * it. initialize queues the maintenance animation on the main thread and sets a countdown. run
 * counts that down, then clears the maintaining flag. It then polls a main-thread wait until the
 * animator leaves the maintaining state, and only after that repairs the attraction and reports
 * success.
 */
using UnityEngine;

public class MaintainAttractionAction : BehaviourTree.Node
{
	private string inAttraction;

	private Person person;

	private Attraction attraction;

	private float remainingDuration;

	private ResultActionWaitForAnimatorNotInOrTransitioningToTaggedState waitForMaintainEnd;

	public MaintainAttractionAction(string inAttraction)
	{
		this.inAttraction = inAttraction;
	}

	public override void initialize(BehaviourTree.DataContext dataContext)
	{
		base.initialize(dataContext);
		this.person = dataContext.person;
		this.attraction = dataContext.get<Attraction>(this.inAttraction);
		ExecuteOnMainThread.add<ActionSetAnimatorTrigger>().set(this.person.animator, Mechanic.animationTriggerMaintainAttraction);
		ExecuteOnMainThread.add<ActionSetAnimatorBool>().set(this.person.animator, Mechanic.animationIsMaintainingAttraction, true);
		// Base time falls from 120 at safety 0 to 15 at safety 1, and zero experience doubles it:
		// safety 0.5 and experience 0 give 67.5 × 2 = 135 in deltaTime units.
		this.remainingDuration = Mathf.Lerp(120f, 15f, this.attraction.getSafety()) * Mathf.Lerp(2f, 1f, (this.person as Employee).getNormalizedExperienceLevel());
	}

	protected override BehaviourTree.Node.Result run(float deltaTime, BehaviourTree.DataContext dataContext)
	{
		if (this.attraction == null)
		{
			return BehaviourTree.Node.Result.FAILED;
		}
		this.remainingDuration -= deltaTime;
		if (this.remainingDuration > 0f)
		{
			return BehaviourTree.Node.Result.RUNNING;
		}
		// The wait is created only once, so later ticks poll the same queued action instead of
		// queuing another.
		if (this.waitForMaintainEnd == null)
		{
			ExecuteOnMainThread.add<ActionSetAnimatorBool>().set(this.person.animator, Mechanic.animationIsMaintainingAttraction, false);
			this.waitForMaintainEnd = ExecuteOnMainThread.add<ResultActionWaitForAnimatorNotInOrTransitioningToTaggedState>();
			this.waitForMaintainEnd.set(this.person.animator, Mechanic.animationLayerIndexOneOffAnimations, Mechanic.animationTagMaintainingAttraction, 0.5f);
		}
		if (!this.waitForMaintainEnd.hasResult)
		{
			return BehaviourTree.Node.Result.RUNNING;
		}
		// Returning the pooled instance and clearing the field lets a later maintenance start a
		// fresh wait.
		ExecuteOnMainThread.returnActionInstance(this.waitForMaintainEnd);
		this.waitForMaintainEnd = null;
		this.attraction.repair();
		Mechanic mechanic = this.person as Mechanic;
		if (mechanic != null)
		{
			mechanic.raiseRidesMaintained();
		}
		return BehaviourTree.Node.Result.SUCCESS;
	}
}
