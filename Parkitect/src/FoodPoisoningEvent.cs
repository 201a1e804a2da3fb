/*
 * Simulates food poisoning that starts at one dirty food shop and spreads to nearby ones until the
 * shops are cleaned. The poisoned state lives on each shop's servesPoisonedFood flag, and
 * updateShops rebuilds the poisoned and contagious lists from the eligible shops, so init after a
 * load and the clean callback both recover the state from the shops. tick spreads the poisoning at
 * each nextSpread time, and an ongoing notification appears once three shops are poisoned. mayStop
 * ends the event when no eligible shop is still poisoned.
 */
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;

public class FoodPoisoningEvent : SerializedRawObject, IRandomEvent
{
	/// <summary>
	/// Ongoing notification, created once three or more shops are poisoned.
	/// </summary>
	private NotificationBarEntry entry;

	private const int showNotificationAt = 3;

	/// <summary>
	/// Eligible shops with servesPoisonedFood set; rebuilt by updateShops.
	/// </summary>
	private List<ProductShop> poisonedShops = new List<ProductShop>();

	/// <summary>
	/// Poisoned shops not being cleaned; only these can spread the poisoning.
	/// </summary>
	private List<ProductShop> contagiousShops = new List<ProductShop>();

	/// <summary>
	/// A single list reused by getEligibleShops, which clears and refills it, so its return value
	/// is this same instance.
	/// </summary>
	private List<ProductShop> eligibleShops = new List<ProductShop>();

	/// <summary>
	/// Park time of the next spread; int.MaxValue keeps tick idle until startServingBadFood sets
	/// it.
	/// </summary>
	private int nextSpread = int.MaxValue;

	public void init()
	{
		this.updateShops();
		if (this.poisonedShops.Count >= 3)
		{
			this.showNotification(true);
		}
	}

	public void tick()
	{
		// If no shop is contagious or no clean candidate exists, nextSpread stays unchanged, so
		// the check repeats every tick until a spread succeeds.
		if (ParkInfo.ParkTime > this.nextSpread)
		{
			this.updateShops();
			if (this.contagiousShops.Count > 0)
			{
				ProductShop sourceShop = this.contagiousShops[UnityEngine.Random.Range(0, this.contagiousShops.Count)];
				float shortestDistance = float.MaxValue;
				ProductShop nearestShop = null;
				// Picks the eligible shop closest to the chosen source that is not yet poisoned.
				foreach (ProductShop candidateShop in this.eligibleShops)
				{
					if (!this.poisonedShops.Contains(candidateShop))
					{
						float distance = Vector3.Distance(candidateShop.transform.position, sourceShop.transform.position);
						if (distance < shortestDistance)
						{
							shortestDistance = distance;
							nearestShop = candidateShop;
						}
					}
				}
				if (nearestShop != null)
				{
					this.startServingBadFood(nearestShop);
				}
			}
			// The null check keeps the notification from being added more than once.
			if (this.entry == null && this.poisonedShops.Count >= 3)
			{
				this.showNotification(false);
			}
		}
	}

	private void showNotification(bool silent = false)
	{
		this.entry = NotificationBar.Instance.addOngoingNotification(new Notification(I18N.GetString("Guests are reporting they are getting sick from food"), Notification.Type.DEFAULT, default(Vector3?)), silent);
	}

	/// <summary>
	/// Clears the flag on every poisoned shop, after which updateShops leaves both lists empty.
	/// </summary>
	public void stop()
	{
		foreach (ProductShop productShop in this.poisonedShops)
		{
			productShop.servesPoisonedFood = false;
		}
		this.updateShops();
	}

	public void trigger()
	{
		List<ProductShop> eligibleShops = this.getEligibleShops();
		if (eligibleShops.Count > 0)
		{
			this.startServingBadFood(eligibleShops[UnityEngine.Random.Range(0, eligibleShops.Count)]);
		}
	}

	/// <summary>
	/// Subscribes to the shop's clean event so the lists refresh when cleaning happens, and sets
	/// the next spread 150 to 449 time units ahead.
	/// </summary>
	private void startServingBadFood(ProductShop shop)
	{
		this.poisonedShops.Add(shop);
		shop.OnShopCleaned.mainThreadEvent += this.OnShopCleaned;
		Debug.Log(string.Format("{0} starts serving poisoned food", shop.name));
		shop.servesPoisonedFood = true;
		this.nextSpread = ParkInfo.ParkTime + UnityEngine.Random.Range(150, 450);
	}

	private void OnShopCleaned()
	{
		this.updateShops();
	}

	private List<ProductShop> getEligibleShops()
	{
		this.eligibleShops.Clear();
		for (int i = 0; i < GameController.Instance.park.shops.Count; i++)
		{
			Shop shop = GameController.Instance.park.shops[i];
			ProductShop productShop = shop as ProductShop;
			// Only food shops that can be cleaned and have dirtiness above 0.2 qualify, so a
			// poisoned shop cleaned to 0.2 or less drops out of poisonedShops.
			if (productShop != null && productShop.sellsFood && productShop.canBeCleaned && productShop.dirtiness > 0.2)
			{
				this.eligibleShops.Add(productShop);
			}
		}
		return this.eligibleShops;
	}

	private void updateShops()
	{
		// Both lists are rebuilt from scratch against the current eligible shops.
		this.poisonedShops.Clear();
		this.contagiousShops.Clear();
		foreach (ProductShop productShop in this.getEligibleShops())
		{
			if (productShop.servesPoisonedFood)
			{
				this.poisonedShops.Add(productShop);
				if (!productShop.isBeingCleaned())
				{
					this.contagiousShops.Add(productShop);
				}
			}
		}
	}

	public bool mayStop()
	{
		return this.poisonedShops.Count == 0;
	}

	/// <summary>
	/// Unsubscribes the clean handlers of the shops still listed before clearing the list.
	/// </summary>
	public void end()
	{
		foreach (ProductShop productShop in this.poisonedShops)
		{
			productShop.OnShopCleaned.mainThreadEvent -= this.OnShopCleaned;
		}
		this.poisonedShops.Clear();
		if (this.entry != null)
		{
			this.entry.cancel();
		}
	}

	/// <summary>
	/// Only one outbreak at a time, and it needs at least one eligible shop.
	/// </summary>
	public bool canTrigger()
	{
		return (this.poisonedShops == null || this.poisonedShops.Count == 0) && this.getEligibleShops().Count > 0;
	}

	public float triggerChance()
	{
		// Refreshes eligibleShops so the average uses current dirtiness.
		this.updateShops();
		if (this.eligibleShops.Count <= 0)
		{
			return 0f;
		}
		float totalDirtiness = 0f;
		foreach (ProductShop productShop in this.eligibleShops)
		{
			totalDirtiness += productShop.dirtiness;
		}
		float averageDirtiness = totalDirtiness / this.eligibleShops.Count;
		// Every eligible shop has dirtiness above 0.2, so the divisor is positive; an average of
		// 0.5 gives (1/0.5)² / 2 = 2, and 0.8 gives about 0.78.
		return Mathf.Pow(1f / averageDirtiness, 2f) / 2f;
	}

	public void notifyStart()
	{
	}

	public string getDebugName()
	{
		return "Food poisoning";
	}
}
