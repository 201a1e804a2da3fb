/*
 * Shared base for the supply shortage and surplus events. It totals the stock of every ingredient
 * resource used by the products the product shops sell, and trigger marks the resource with the
 * lowest total that the other supply event does not hold. The resource reference is saved through
 * custom serialize and deserialize by its reference name, and a name that no longer resolves ends
 * the event on load. isActive, based on resource, lets the manager allow only one supply event at
 * a time.
 */
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;

public abstract class SupplyEvent : SerializedRawObject, IRandomEvent
{
	public bool isActive
	{
		get
		{
			return this.resource != null;
		}
	}

	/// <summary>
	/// The affected resource; null when the event is idle.
	/// </summary>
	public Resource resource;

	[Serialized]
	private int startTime = int.MaxValue;

	[Serialized]
	private int endTime = int.MaxValue;

	protected NotificationBarEntry entry;

	/// <summary>
	/// Reused on every call, so getAvailableResources always returns this same dictionary.
	/// </summary>
	private Dictionary<Resource, float> __resources = new Dictionary<Resource, float>();

	public abstract void init();

	public abstract void stop();

	public abstract float triggerChance();

	public abstract void notifyStart();

	public abstract void tick();

	public abstract string getDebugName();

	/// <summary>
	/// A resource used by several products or shops collects stock from each, so the value is a
	/// park-wide total per ingredient.
	/// </summary>
	private Dictionary<Resource, float> getAvailableResources()
	{
		__resources.Clear();
		using (List<Shop>.Enumerator enumerator = GameController.Instance.park.shops.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				ProductShop productShop;
				if ((productShop = (enumerator.Current as ProductShop)) != null)
				{
					for (int i = 0; i < productShop.selectedProducts.Length; i++)
					{
						Product product = productShop.selectedProducts[i];
						for (int j = 0; j < product.ingredients.Length; j++)
						{
							Resource resource = product.ingredients[j].resource;
							if (!__resources.ContainsKey(resource))
							{
								__resources.Add(resource, 0f);
							}
							__resources[resource] += productShop.stock.getAmount(resource);
						}
					}
				}
			}
		}
		return __resources;
	}

	public virtual bool canTrigger()
	{
		// Needs at least one ingredient in use, this event idle and no supply event running.
		return this.getAvailableResources().Count > 0 && this.resource == null && !GameController.Instance.park.randomEventManager.isSupplyEventActive();
	}

	public virtual void trigger()
	{
		Dictionary<Resource, float> availableResources = this.getAvailableResources();
		if (availableResources.Count > 0)
		{
			Resource key = null;
			float lowestAmount = float.MaxValue;
			// Reads __resources directly, which is the same dictionary as availableResources.
			foreach (KeyValuePair<Resource, float> keyValuePair in this.__resources)
			{
				// Keeps the smallest total, skipping resources held by either supply event.
				if (keyValuePair.Value < lowestAmount && !GameController.Instance.park.randomEventManager.supplyShortageEvent.isResource(keyValuePair.Key) && !GameController.Instance.park.randomEventManager.supplySurplusEvent.isResource(keyValuePair.Key))
				{
					key = keyValuePair.Key;
					lowestAmount = keyValuePair.Value;
				}
			}
			this.resource = key;
			this.startTime = ParkInfo.ParkTime;
			// Float Range includes both ends, so the window is 300 to 1800 units, truncated to an
			// int.
			this.endTime = (int)((float)ParkInfo.ParkTime + 300f * UnityEngine.Random.Range(1f, 6f));
		}
	}

	public virtual bool mayStop()
	{
		return ParkInfo.ParkTime > this.endTime;
	}

	protected float getCompletionPercent()
	{
		return Mathf.InverseLerp(this.startTime, this.endTime, ParkInfo.ParkTime);
	}

	public virtual void end()
	{
		this.endTime = int.MaxValue;
		this.resource = null;
		if (this.entry != null)
		{
			this.entry.cancel();
		}
	}

	public virtual bool isResource(Resource resource)
	{
		return this.resource != null && this.resource == resource;
	}

	public override void serialize(SerializationContext context, Dictionary<string, object> values)
	{
		base.serialize(context, values);
		// Only an active resource is written, by its reference name, since the object itself is
		// not serialized.
		if (this.resource != null)
		{
			values.Add("resource", this.resource.getReferenceName());
		}
	}

	public override void deserialize(SerializationContext context, Dictionary<string, object> values)
	{
		base.deserialize(context, values);
		if (values.ContainsKey("resource"))
		{
			string referenceName = (string)values["resource"];
			// Looks the resource up again by the saved name, so the asset must still exist.
			this.resource = ScriptableSingleton<AssetManager>.Instance.getReferenceableScriptableObject<Resource>(referenceName);
			if (this.resource == null)
			{
				Debug.LogWarning("A resource named \"" + referenceName + "\" doesn't exist. Ending this event");
				// Ends the event so it is not left without a valid resource.
				this.end();
			}
		}
	}
}
