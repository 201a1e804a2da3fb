/*
 * Builds a ten-bucket histogram of guests' price satisfaction ratings from a guest sample. Each
 * rating is widened by a random amount below and above, and that guest's share is split evenly
 * across the buckets covered; each bucket holds a percentage of sampled guests.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PriceResult : GraphResult
{
	[Serialized]
	public List<Vector2> priceRatings = new List<Vector2>();

	public override void calculate(float reach)
	{
		Dictionary<int, float> guestPercentByBucket = new Dictionary<int, float>();
		for (int i = 0; i < 10; i++)
		{
			guestPercentByBucket.Add(i, 0f);
		}
		List<Guest> population = getPopulation(reach);
		int count = population.Count;
		foreach (Guest guest in population)
		{
			float priceSatisfactionRating = guest.getPriceSatisfactionRating();
			// Example: rating 0.95, skew 1 and zero noise give floor(95/10) = 9 and floor(97/10) =
			// 9, so the whole share lands in bucket 9. Anything past the ends is clamped to 0 or
			// 9.
			int firstBucket = Mathf.Clamp(Mathf.FloorToInt((priceSatisfactionRating * 100f - base.spread / 2f + UnityEngine.Random.Range(0f - base.fuzzyRange, 0f) + base.skew) / 10f), 0, 9);
			int lastBucket = Mathf.Clamp(Mathf.FloorToInt((priceSatisfactionRating * 100f + base.spread / 2f + UnityEngine.Random.Range(0f, base.fuzzyRange) + base.skew) / 10f), 0, 9);
			for (int j = firstBucket; j <= lastBucket; j++)
			{
				// The guest's 100/count is split over lastBucket - firstBucket + 1 buckets.
				guestPercentByBucket[j] += 1f / (lastBucket - firstBucket + 1) / count * 100f;
			}
		}
		priceRatings = guestPercentByBucket.Select((KeyValuePair<int, float> c) => new Vector2(c.Key, c.Value)).ToList();
	}

	public override string getGraphTitle()
	{
		return I18N.GetString("Price Rating");
	}

	public override string getYAxisTitle()
	{
		return I18N.GetString("Guest %");
	}

	public override string getXAxisTitle()
	{
		return I18N.GetString("Price Rating");
	}

	public override List<Vector2> getResults()
	{
		return priceRatings;
	}
}
