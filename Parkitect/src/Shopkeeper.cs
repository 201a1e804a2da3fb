/*
 * Shop employee tied to a ProductShop that counts products sold and has no experience levels.
 */
using System;

public class Shopkeeper : Employee
{
	[NonSerialized, Serialized]
	public ProductShop productShop;

	[Serialized, DontSerializeIn(SerializationContext.Context.Scenario)]
	public int productsSold {get; private set;}

	public override void Initialize()
	{
		base.Initialize();

		// Starts at happiness 0.4 and no tiredness once the base setup has run.
		Happiness = 0.4f;
		Tiredness = 0.0f;
	}

	protected override void tick()
	{
		base.tick();

		// Set after the base tick, so tiredness reads 0.2 after every tick whatever the base tick
		// did.
		Tiredness = 0.2f;
	}

	protected override void setupRequiredBehaviours()
	{
		//Nothing
	}

	public override bool shouldAvoidSteppingOnto(Block fromBlock, Block toBlock)
	{
		// Stepping from outside a queue onto a queue is avoided, while queue-to-queue moves fall
		// through to the base rule.
		if (toBlock is Queue && !(fromBlock is Queue))
			return true;

		return base.shouldAvoidSteppingOnto(fromBlock,toBlock);
	}

	protected override System.Collections.Generic.Dictionary<Block, float> getLastVisitedBlockTimes()
	{
		return GameController.Instance.park.lastVisitedBlockTimesShopkeeper;
	}

	public void raiseProductsSold()
	{
		productsSold++;
		raiseOnCompletedTasksStatChanged();
	}

	public override string getCompletedTasksString()
	{
		string completedTasks = I18N.GetString("Products sold: {0}", TextUtility.formatNumber(productsSold));

		return completedTasks;
	}

	/// <summary>
	/// Experience, training needs and maximum level are all zero.
	/// </summary>
	public override float calculateExperienceLevel()
	{
		return 0.0f;
	}

	public override float calculateTrainingUnitsRequiredForNextLevel()
	{
		return 0.0f;
	}

	public override int getMaxExperienceLevel()
	{
		return 0;
	}

	public override string getJobName()
	{
		return I18N.GetString("Shopkeeper");
	}
}
