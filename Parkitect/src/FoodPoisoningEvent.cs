using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;

public class FoodPoisoningEvent : SerializedRawObject, IRandomEvent
{
	private NotificationBarEntry entry;

	private const int showNotificationAt = 3;

	private List<ProductShop> poisonedShops = new List<ProductShop>();

	private List<ProductShop> contagiousShops = new List<ProductShop>();

	private List<ProductShop> eligibleShops = new List<ProductShop>();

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
		if (ParkInfo.ParkTime > this.nextSpread)
		{
			this.updateShops();
			if (this.contagiousShops.Count > 0)
			{
				ProductShop productShop = this.contagiousShops[UnityEngine.Random.Range(0, this.contagiousShops.Count)];
				float num = float.MaxValue;
				ProductShop productShop2 = null;
				foreach (ProductShop productShop3 in this.eligibleShops)
				{
					if (!this.poisonedShops.Contains(productShop3))
					{
						float num2 = Vector3.Distance(productShop3.transform.position, productShop.transform.position);
						if (num2 < num)
						{
							num = num2;
							productShop2 = productShop3;
						}
					}
				}
				if (productShop2 != null)
				{
					this.startServingBadFood(productShop2);
				}
			}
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
			this.startServingBadFood(eligibleShops[UnityEngine.Random.Range(0, eligibleShops.Count - 1)]);
		}
	}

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
			if (productShop != null && productShop.sellsFood && productShop.canBeCleaned && (double)productShop.dirtiness > 0.2)
			{
				this.eligibleShops.Add(productShop);
			}
		}
		return this.eligibleShops;
	}

	private void updateShops()
	{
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

	public bool canTrigger()
	{
		return (this.poisonedShops == null || this.poisonedShops.Count == 0) && this.getEligibleShops().Count > 0;
	}

	public float triggerChance()
	{
		this.updateShops();
		if (this.eligibleShops.Count <= 0)
		{
			return 0f;
		}
		float num = 0f;
		foreach (ProductShop productShop in this.eligibleShops)
		{
			num += productShop.dirtiness;
		}
		float num2 = num / (float)this.eligibleShops.Count;
		return Mathf.Pow(1f / num2, 2f) / 2f;
	}

	public void notifyStart()
	{
	}

	public string getDebugName()
	{
		return "Food poisoning";
	}
}
