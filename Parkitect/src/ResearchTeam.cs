/*
 * Runs one research team as a timed state machine driven by ResearchController.update. In
 * PRE_RESEARCH it waits 30 park seconds, picks an item from the controller's researchable list and
 * moves to IN_RESEARCH. There, progress grows each frame by the frame time over a budget-scaled
 * duration; at 1 the team reports completion and waits 90 seconds in POST_RESEARCH before
 * gathering ideas again. An empty list parks it in NO_RESEARCH until setCategory finds work. A
 * nested payment processor charges the budget monthly and adds each payment to budgetUsed, and
 * initialize must run before update or any item lookup because it sets the controller reference.
 */
using System.Collections.Generic;
using System.Linq;
using Parkitect.UI;
using UnityEngine;

public class ResearchTeam : SerializedRawObject
{
	/// <summary>
	/// FAILED shares the 90-second cleanup of POST_RESEARCH in update.
	/// </summary>
	public enum State
	{
		PRE_RESEARCH,
		IN_RESEARCH,
		POST_RESEARCH,
		NO_RESEARCH,
		FAILED
	}

	private class ResearchPaymentProcessor : PaymentProcessor
	{
		public ResearchTeam team;

		/// <summary>
		/// Teams with nothing to research are not charged; a zero budget is charged zero anyway.
		/// </summary>
		protected override float getMonthlyDueAmount()
		{
			if (team.getState() == State.NO_RESEARCH)
			{
				return 0f;
			}
			return team.getBudget();
		}

		/// <summary>
		/// Accumulated spending lowers getFailureRate.
		/// </summary>
		protected override void onPaid(float amount)
		{
			team.budgetUsed += amount;
		}

		protected override MonthlyTransactions.Transaction getTransactionType()
		{
			return MonthlyTransactions.Transaction.RESEARCH;
		}
	}

	public delegate void OnStatusUpdatedEventHandler();

	public const float BUDGET_MAX = 1500f;

	public const float BUDGET_STEP_SIZE = 50f;

	private const float TIME_PREPARE = 30f;

	private const float TIME_CLEANUP = 90f;

	private const float FAILURE_MAX = 0.05f;

	private const float FAILURE_NONE_AFTER = 7000f;

	[Serialized]
	private float budget;

	[Serialized]
	public ResearchCategoryType categoryType;

	[Serialized]
	public int teamNumber;

	[Serialized]
	private ResearchPaymentProcessor paymentProcessor;

	[Serialized]
	private float progress;

	[Serialized]
	private float lastStateUpdate;

	[Serialized]
	private State state;

	[Serialized]
	public int hiredTime;

	[Serialized]
	public float budgetUsed;

	[Serialized]
	private string researchItemName;

	[Serialized]
	private string previousResearchItemName;

	[Serialized]
	public int previousResearchCompletionTime;

	private ResearchController researchController;

	/// <summary>
	/// Resolved on each read through researchController.getItem, giving null when no name is set or
	/// the item no longer exists; only the reference name is serialized.
	/// </summary>
	public ResearchItem researchItem
	{
		get
		{
			return researchController.getItem(researchItemName);
		}
		set
		{
			researchItemName = ((value == null) ? null : value.referenceName);
		}
	}

	public ResearchItem previousResearchItem
	{
		get
		{
			return researchController.getItem(previousResearchItemName);
		}
		set
		{
			previousResearchItemName = ((value == null) ? null : value.referenceName);
		}
	}

	public ResearchCategory category => researchController.getCategory(categoryType);

	public event OnStatusUpdatedEventHandler onStatusUpdated;

	public string getName()
	{
		return I18N.GetString("Team #{0}", teamNumber);
	}

	/// <summary>
	/// Progress for display: full during cleanup, zero while gathering ideas, idle or failed.
	/// </summary>
	public float getProgress()
	{
		switch (state)
		{
		case State.IN_RESEARCH:
			return progress;
		case State.POST_RESEARCH:
			return 1f;
		default:
			return 0f;
		}
	}

	/// <summary>
	/// Splits progress evenly across the category's stages: with four stages, progress 0.6 gives
	/// index 2. Requires a current item and progress below 1.
	/// </summary>
	public int getStageIndex()
	{
		ResearchCategory researchCategory = researchController.getCategory(researchItem.category);
		return (int)(progress * (float)researchCategory.stages.Length);
	}

	/// <summary>
	/// A zero budget reports "On hold" whatever the state, matching update, which does nothing
	/// then.
	/// </summary>
	public string getStatus()
	{
		if (budget <= 0f)
		{
			return I18N.GetString("On hold");
		}
		switch (state)
		{
		case State.NO_RESEARCH:
			return I18N.GetString("Nothing left to research");
		case State.IN_RESEARCH:
		{
			ResearchCategory researchCategory = researchController.getCategory(researchItem.category);
			int stageIndex = (int)(progress * (float)researchCategory.stages.Length);
			return researchCategory.stages[stageIndex];
		}
		case State.FAILED:
			return I18N.GetString("Research failed! Cleaning up research lab");
		case State.POST_RESEARCH:
			return I18N.GetString("Cleaning up research lab");
		case State.PRE_RESEARCH:
			return I18N.GetString("Gathering ideas");
		default:
			return "?";
		}
	}

	/// <summary>
	/// A saved item name that no longer resolves is cleared and the team goes back to gathering
	/// ideas. A deserialized payment processor is reused, and its team link is set again here.
	/// </summary>
	public void initialize()
	{
		researchController = GameController.Instance.park.scenario.research;
		if (researchItemName != null && researchItem == null)
		{
			researchItemName = null;
			setState(State.PRE_RESEARCH);
		}
		if (paymentProcessor == null)
		{
			paymentProcessor = new ResearchPaymentProcessor();
		}
		paymentProcessor.team = this;
		paymentProcessor.initialize();
		if (!isDeserialized)
		{
			setState(State.PRE_RESEARCH);
		}
	}

	public void update()
	{
		// Park time measures the 30 and 90 second waits; frame time drives progress.
		float parkTime = ParkInfo.ParkTime;
		float deltaTime = Time.deltaTime;
		// A zero budget freezes the team; setBudget restarts the wait clock when the budget
		// crosses zero.
		if (state == State.NO_RESEARCH || budget <= 0f)
		{
			return;
		}
		switch (state)
		{
		case State.PRE_RESEARCH:
		{
			if (parkTime - lastStateUpdate < 30f)
			{
				break;
			}
			// With an empty list the team stops and notifies once, since NO_RESEARCH returns early
			// on later updates.
			List<ResearchItem> researchableItems = researchController.getResearchableItems(categoryType);
			if (researchableItems.Count <= 0)
			{
				setState(State.NO_RESEARCH);
				Parkitect.UI.Notification notification = new Parkitect.UI.Notification(I18N.GetString("{0} has nothing left to research in this scenario.", getName()), Parkitect.UI.Notification.Type.RESEARCH);
				notification.OnClick += delegate
				{
					ResearchWindow researchWindow = UIWindowsController.Instance.spawnWindowFromPrefab<ResearchWindow>(ScriptableSingleton<UIAssetManager>.Instance.researchWindowGo);
					researchWindow.windowFrame.openTabByTag(UITabSettings.TabTag.RESEARCH);
				};
				NotificationBar.Instance.addNotification(notification);
				break;
			}
			researchItem = determineResearch(researchableItems);
			progress = 0f;
			setState(State.IN_RESEARCH);
			break;
		}
		case State.IN_RESEARCH:
		{
			// Progress per frame is deltaTime over the scaled duration, clamped so one frame adds
			// at most 1. The stage index is taken before and after so listeners hear only of stage
			// changes.
			ResearchCategory researchCategory = researchController.getCategory(researchItem.category);
			int stageIndex = getStageIndex();
			progress += Mathf.Clamp01(deltaTime / getDuration(researchCategory));
			if (progress < 1f)
			{
				int newStageIndex = getStageIndex();
				if (newStageIndex != stageIndex && this.onStatusUpdated != null)
				{
					this.onStatusUpdated();
				}
				break;
			}
			// The controller unlocks and notifies while researchItem is still set; then the item
			// moves to previousResearchItem and progress is pinned at 1 for the cleanup display.
			researchController.handleResearchCompleted(this, researchItem);
			previousResearchItem = researchItem;
			previousResearchCompletionTime = ParkInfo.ParkTime;
			researchItem = null;
			progress = 1f;
			setState(State.POST_RESEARCH);
			break;
		}
		case State.FAILED:
		case State.POST_RESEARCH:
			// Waits 90 park seconds after entering cleanup, then resets progress for the next
			// item.
			if (parkTime - lastStateUpdate < 90f)
			{
				break;
			}
			progress = 0f;
			setState(State.PRE_RESEARCH);
			break;
		}
	}

	/// <summary>
	/// For shops, priority goes first to a toilet if none is unlocked yet. Next comes the food shop
	/// with the most negative total hunger effect if no food shop is unlocked, then the drink shop
	/// with the most negative thirst effect on the same terms. Otherwise, and for other categories,
	/// a uniformly random item is chosen. Callers pass a non-empty list.
	/// </summary>
	private ResearchItem determineResearch(List<ResearchItem> items)
	{
		if (categoryType == ResearchCategoryType.SHOPS)
		{
			System.Collections.Generic.IList<Shop> shopObjects = ScriptableSingleton<AssetManager>.Instance.getShopObjects();
			if (items.Any((ResearchItem i) => ScriptableSingleton<AssetManager>.Instance.getPrefab<SerializedMonoBehaviour>(i.referenceName) is Toilet))
			{
				Toilet toilet = null;
				bool hasUnlockedToilet = false;
				// Scanning from a random start makes the choice among toilets random. The last
				// researchable toilet seen in this rotated order is chosen, and finding any
				// unlocked toilet ends the search.
				int toiletSearchStart = Random.Range(0, shopObjects.Count);
				for (int i = 0; i < shopObjects.Count; i++)
				{
					int shopIndex = (i + toiletSearchStart) % shopObjects.Count;
					Toilet candidateToilet = shopObjects[shopIndex] as Toilet;
					if (candidateToilet == null)
					{
						continue;
					}
					string researchReferenceName = candidateToilet.getResearchReferenceName();
					if (researchController.isUnlocked(researchReferenceName))
					{
						hasUnlockedToilet = true;
						break;
					}
					if (researchController.isResearchable(researchReferenceName))
					{
						toilet = candidateToilet;
					}
				}
				if (!hasUnlockedToilet && toilet != null)
				{
					return researchController.getItem(toilet.getResearchReferenceName());
				}
			}
			ProductShop foodShop = null;
			ProductShop drinkShop = null;
			// Since both start at 0, only shops whose total effect is negative can be picked.
			float lowestHungerEffect = 0f;
			float lowestThirstEffect = 0f;
			bool hasUnlockedFoodShop = false;
			bool hasUnlockedDrinkShop = false;
			int shopSearchStart = Random.Range(0, shopObjects.Count);
			for (int j = 0; j < shopObjects.Count; j++)
			{
				int index = (j + shopSearchStart) % shopObjects.Count;
				ProductShop candidateShop = shopObjects[index] as ProductShop;
				// Only product shops that require a shopkeeper count.
				if (candidateShop == null || !candidateShop.requiresShopkeeper)
				{
					continue;
				}
				string productShopResearchName = candidateShop.getResearchReferenceName();
				if (researchController.isUnlocked(productShopResearchName))
				{
					if (candidateShop.checkCanSellProductsAffectingStat(ConsumableEffect.AffectedStat.HUNGER))
					{
						hasUnlockedFoodShop = true;
					}
					if (candidateShop.checkCanSellProductsAffectingStat(ConsumableEffect.AffectedStat.THIRST))
					{
						hasUnlockedDrinkShop = true;
					}
					// Once both food and drink are covered, no candidate could be picked, so the
					// scan stops.
					if (hasUnlockedFoodShop && hasUnlockedDrinkShop)
					{
						break;
					}
				}
				// Only shops present in the offered item list can be chosen.
				if (items.Any((ResearchItem it) => it.referenceName == productShopResearchName))
				{
					float hungerEffect = candidateShop.getTotalStatEffect(ConsumableEffect.AffectedStat.HUNGER);
					if (!hasUnlockedFoodShop && hungerEffect < lowestHungerEffect)
					{
						foodShop = candidateShop;
						lowestHungerEffect = hungerEffect;
					}
					float thirstEffect = candidateShop.getTotalStatEffect(ConsumableEffect.AffectedStat.THIRST);
					if (!hasUnlockedDrinkShop && thirstEffect < lowestThirstEffect)
					{
						drinkShop = candidateShop;
						lowestThirstEffect = thirstEffect;
					}
				}
			}
			// Food wins over drink when both were found. The unlocked flags are checked again
			// because a later shop in the scan may have set them after a candidate was chosen.
			if (!hasUnlockedFoodShop && foodShop != null)
			{
				return researchController.getItem(foodShop.getResearchReferenceName());
			}
			if (!hasUnlockedDrinkShop && drinkShop != null)
			{
				return researchController.getItem(drinkShop.getResearchReferenceName());
			}
		}
		// The integer Random.Range excludes its upper bound, so this is always a valid index.
		return items[Random.Range(0, items.Count)];
	}

	public void kill()
	{
		paymentProcessor.kill();
	}

	public float getBudget()
	{
		return budget;
	}

	/// <summary>
	/// Status listeners and the wait clock react only when the budget crosses zero: 0 to 500 or 500
	/// to 0 counts, while 500 to 1000 does not. Resetting lastStateUpdate makes a resumed team wait
	/// its full 30 or 90 seconds again.
	/// </summary>
	public void setBudget(float value)
	{
		bool onHoldChanged = !budget.Equals(value) && (budget.Equals(0f) || value.Equals(0f));
		budget = value;
		if (onHoldChanged)
		{
			lastStateUpdate = ParkInfo.ParkTime;
			if (this.onStatusUpdated != null)
			{
				this.onStatusUpdated();
			}
		}
	}

	/// <summary>
	/// Falls linearly from 0.05 with nothing spent to 0 at 7000 spent; 3500 spent gives 0.025.
	/// </summary>
	public float getFailureRate()
	{
		return 0.05f * Mathf.InverseLerp(7000f, 0f, budgetUsed);
	}

	public State getState()
	{
		return state;
	}

	/// <summary>
	/// Only real changes stamp the time and notify, so setting the current state again does
	/// nothing.
	/// </summary>
	private void setState(State newState)
	{
		if (newState != state)
		{
			state = newState;
			lastStateUpdate = ParkInfo.ParkTime;
			if (this.onStatusUpdated != null)
			{
				this.onStatusUpdated();
			}
		}
	}

	/// <summary>
	/// Scales the base duration by a cubic in budget / 1500, clamped to [0, 1]. Budget 0 keeps the
	/// full duration, 750 gives about 0.635 of it, and 1500 gives 0.48. A calm ride at 900 seconds
	/// thus takes 432 seconds at full budget.
	/// </summary>
	private float getDuration(ResearchCategory category)
	{
		float budgetFraction = budget / 1500f;
		float baseDuration = category.duration;
		float duration = baseDuration * Mathf.Clamp01(-0.43741f * Mathf.Pow(budgetFraction, 3f) + 1.07774f * Mathf.Pow(budgetFraction, 2f) - 1.16033f * budgetFraction + 1f);
		return duration;
	}

	/// <summary>
	/// A team in NO_RESEARCH resumes if the new category has work. The state is assigned directly
	/// rather than through setState, so no status event fires and the 30-second wait counts from
	/// when NO_RESEARCH began. A team mid-research keeps its current item, whose own category still
	/// sets its duration and stages.
	/// </summary>
	public void setCategory(ResearchCategoryType newCategory)
	{
		categoryType = newCategory;
		if (state == State.NO_RESEARCH)
		{
			List<ResearchItem> researchableItems = researchController.getResearchableItems(newCategory);
			if (researchableItems.Count > 0)
			{
				state = State.PRE_RESEARCH;
			}
		}
	}
}
