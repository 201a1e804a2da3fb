/*
 * Moves a janitor to trash bins on the current path block and empties them one at a time. Each
 * tick, if no bin is pending, it reserves one from the current path and walks to within 0.3 of it.
 * It then queues the empty action and clears the target so the next tick looks for another bin; if
 * there is no bin, it switches to roaming. As a listener and interest calculator, it scores paths
 * with a bin to empty as 1 and switches janitors into this behaviour when they reach such a path.
 */
using UnityEngine;

public class EmptyTrashBinBehaviour : PersonBehaviour, OnReachNewBlockListener, WalkToInterestCalculator
{
	private TrashBin nextBinToEmpty;

	public EmptyTrashBinBehaviour()
	{
	}

	public override void tick(float deltaTime)
	{
		base.tick(deltaTime);
		if (this.nextBinToEmpty == null && this.person.currentBlock is Path)
		{
			Path path = (Path)this.person.currentBlock;
			this.nextBinToEmpty = path.getTrashBinForEmptying();
			if (this.nextBinToEmpty != null)
			{
				this.nextBinToEmpty.reservedForEmptying = true;
			}
		}
		if (this.nextBinToEmpty != null)
		{
			if (!this.person.walkedToOnCurrentBlock(this.nextBinToEmpty.cachedTransform.position, 0.3f))
			{
				// Until the janitor is within 0.3 of the bin, nothing else happens this tick.
				return;
			}
		}
		else
		{
			this.person.instantlyChangeBehaviour<RoamingBehaviour>();
			return;
		}
		ExecuteOnMainThread.add<ActionEmptyTrashBin>().set(this.person as Janitor, this.nextBinToEmpty);
		this.nextBinToEmpty = null;
	}

	public override void onChangeAwayFromThisBehaviour()
	{
		base.onChangeAwayFromThisBehaviour();
		if (this.nextBinToEmpty != null)
		{
			// Clears the reservation made in tick if the behaviour ends before that bin was
			// emptied.
			this.nextBinToEmpty.reservedForEmptying = false;
		}
		this.nextBinToEmpty = null;
	}

	public float calculateInterest(Block block, Person person)
	{
		Janitor janitor = person as Janitor;
		if (!(block is Path) || !janitor.taskEmptyTrashBins || janitor.isTooTiredToWork())
		{
			return 0f;
		}
		Path path = (Path)block;
		if (path.getTrashBinForEmptying() != null)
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
			Janitor janitor = person as Janitor;
			if (janitor.taskEmptyTrashBins)
			{
				Path path = (Path)person.currentBlock;
				if (!(path.getTrashBinForEmptying() == null))
				{
					person.instantlyChangeBehaviour<EmptyTrashBinBehaviour>();
				}
			}
		}
	}

	public override string getDescription()
	{
		return I18N.GetString("Emptying trash bin");
	}
}
