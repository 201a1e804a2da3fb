/*
 * Moves a mechanic to vandalized attachments on the current path and repairs them, using a
 * two-state machine in tick. In NONE, tick picks a vandalized attachment on the current path and
 * walks to within 0.3 of it. It then plays the repair animation, queues a main-thread wait, and
 * enters REPAIRING until the wait reports that the animation has ended. The repair itself happens
 * in OnFixEvent, raised by the mechanic's fix animation event, which repairs the attachment and
 * clears the target. With no target left, tick switches to roaming.
 */
using UnityEngine;

public class RepairVandalizedPathAttachmentBehaviour : PersonBehaviour, OnReachNewBlockListener, WalkToInterestCalculator
{
	private PathAttachment nextAttachmentToFix;

	private RepairVandalizedPathAttachmentBehaviour.State state;

	private ResultActionWaitForAnimatorNotInOrTransitioningToState waitForRepairEnd;

	public RepairVandalizedPathAttachmentBehaviour()
	{
	}

	public override void tick(float deltaTime)
	{
		base.tick(deltaTime);
		if (this.state == RepairVandalizedPathAttachmentBehaviour.State.REPAIRING)
		{
			// A null wait counts as finished, so REPAIRING ends at once in that case.
			if (this.waitForRepairEnd != null && !this.waitForRepairEnd.hasResult)
			{
				return;
			}
			ExecuteOnMainThread.returnActionInstance(this.waitForRepairEnd);
			this.waitForRepairEnd = null;
			this.state = RepairVandalizedPathAttachmentBehaviour.State.NONE;
		}
		if (this.nextAttachmentToFix == null && this.person.currentBlock is Path)
		{
			Path path = (Path)this.person.currentBlock;
			this.nextAttachmentToFix = path.getVandalizedAttachment();
		}
		// If the fix event did not clear the target, the same attachment is approached again and
		// the animation replays.
		if (this.nextAttachmentToFix != null)
		{
			if (!this.person.walkedToOnCurrentBlock(this.nextAttachmentToFix.cachedTransform.position, 0.3f))
			{
				return;
			}
			this.person.setAnimationSpeedFromWalkingSpeed(0f);
			ExecuteOnMainThread.add<ActionAnimatorPlay>().set(this.person.animator, Mechanic.animationRepairingPathAttachment);
			this.waitForRepairEnd = ExecuteOnMainThread.add<ResultActionWaitForAnimatorNotInOrTransitioningToState>();
			this.waitForRepairEnd.set(this.person.animator, Mechanic.animationLayerIndexOneOffAnimations, Mechanic.animationRepairingPathAttachment, 0.5f);
			this.state = RepairVandalizedPathAttachmentBehaviour.State.REPAIRING;
		}
		else
		{
			this.person.instantlyChangeBehaviour<RoamingBehaviour>();
			return;
		}
	}

	/// <summary>
	/// Clearing the target here lets the next tick look for another vandalized attachment on the
	/// same path.
	/// </summary>
	private void OnFixEvent()
	{
		if (this.nextAttachmentToFix == null)
		{
			return;
		}
		this.nextAttachmentToFix.repair();
		Mechanic mechanic = this.person as Mechanic;
		if (mechanic != null)
		{
			mechanic.raisePathAttachmentsRepaired();
		}
		this.nextAttachmentToFix = null;
	}

	public override void onChangeToThisBehaviour(PersonBehaviour fromBehaviour, bool isDeserialized)
	{
		base.onChangeToThisBehaviour(fromBehaviour, isDeserialized);
		// The state is reset on every change into this behaviour; the fix handler added here is
		// removed in onChangeAwayFromThisBehaviour.
		this.state = RepairVandalizedPathAttachmentBehaviour.State.NONE;
		(this.person as Mechanic).OnFixAnimationEvent += new Person.AnimationEventHandler(this.OnFixEvent);
	}

	public override void onChangeAwayFromThisBehaviour()
	{
		base.onChangeAwayFromThisBehaviour();
		this.nextAttachmentToFix = null;
		(this.person as Mechanic).OnFixAnimationEvent -= new Person.AnimationEventHandler(this.OnFixEvent);
	}

	public float calculateInterest(Block block, Person person)
	{
		// Scores 1 only for a path with a vandalized attachment when the mechanic has the
		// repair-vandalism task on; otherwise it scores 0.
		if (!(block is Path) || !(person as Mechanic).taskRepairVandalism)
		{
			return 0f;
		}
		Path path = (Path)block;
		if (path.getVandalizedAttachment() != null)
		{
			return 1f;
		}
		return 0f;
	}

	public bool enforceTriggerOnReachNewBlock(Person person)
	{
		return false;
	}

	public void onReachNewBlock(Person person)
	{
		if (person.currentBlock is Path)
		{
			Mechanic mechanic = person as Mechanic;
			if (mechanic.taskRepairVandalism)
			{
				Path path = (Path)person.currentBlock;
				if (!(path.getVandalizedAttachment() == null))
				{
					person.instantlyChangeBehaviour<RepairVandalizedPathAttachmentBehaviour>();
				}
			}
		}
	}

	public override string getDescription()
	{
		return I18N.GetString("Repairing");
	}

	private enum State
	{
		NONE,
		REPAIRING
	}
}
