/*
 * Builds a hunger histogram of ten buckets, ten points wide each, from a guest sample. Each guest
 * is spread over a randomly widened range, and each bucket holds a percentage of the sampled
 * guests.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HungerResult : GraphResult
{
	[Serialized]
	public List<Vector2> guestsHunger = new List<Vector2>();

	public override void calculate(float reach)
	{
		Dictionary<int, float> guestPercentPerBucket = new Dictionary<int, float>();
		for (int i = 0; i < 10; i++)
		{
			guestPercentPerBucket.Add(i, 0f);
		}
		List<Guest> population = getPopulation(reach);
		int count = population.Count;
		foreach (Guest guest in population)
		{
			float hunger = guest.Hunger;
			// Example with spread 2, fuzzyRange 15, skew 0 and hunger 0.5: at the widest draws the
			// low end is floor(34/10) = 3 and the high end floor(66/10) = 6, so buckets 3 to 6
			// each get a quarter of this guest's share.
			int minBucket = Mathf.Clamp(Mathf.FloorToInt((hunger * 100f - base.spread / 2f + UnityEngine.Random.Range(0f - base.fuzzyRange, 0f) + base.skew) / 10f), 0, 9);
			int maxBucket = Mathf.Clamp(Mathf.FloorToInt((hunger * 100f + base.spread / 2f + UnityEngine.Random.Range(0f, base.fuzzyRange) + base.skew) / 10f), 0, 9);
			for (int j = minBucket; j <= maxBucket; j++)
			{
				// Each guest adds 100/count in total, so the buckets sum to 100; an empty sample
				// leaves all buckets at 0 and never divides.
				guestPercentPerBucket[j] += 1f / (maxBucket - minBucket + 1) / count * 100f;
			}
		}
		guestsHunger = guestPercentPerBucket.Select((KeyValuePair<int, float> c) => new Vector2(c.Key, c.Value)).ToList();
	}

	public override string getGraphTitle()
	{
		return I18N.GetString("Guest Hunger");
	}

	public override string getYAxisTitle()
	{
		return I18N.GetString("Guest %");
	}

	public override string getXAxisTitle()
	{
		return I18N.GetString("Guest Hunger");
	}

	public override List<Vector2> getResults()
	{
		return guestsHunger;
	}
}
