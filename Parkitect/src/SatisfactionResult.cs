/*
 * Builds a ten-bucket histogram of overall guest satisfaction, taken as the mean of the price,
 * cleanliness and experience ratings, from a guest sample. Each guest's value is randomly widened,
 * and bucket values are percentages of sampled guests.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SatisfactionResult : GraphResult
{
	[Serialized]
	public List<Vector2> satisfactionRatings = new List<Vector2>();

	public override void calculate(float reach)
	{
		Dictionary<int, float> guestPercentageByRating = new Dictionary<int, float>();
		for (int i = 0; i < 10; i++)
		{
			guestPercentageByRating.Add(i, 0f);
		}
		List<Guest> population = getPopulation(reach);
		int count = population.Count;
		foreach (Guest guest in population)
		{
			// Example: ratings 0.6, 0.9 and 0.3 average to 0.6, placing the guest's range around
			// 60 before noise and skew.
			float satisfaction = (guest.getPriceSatisfactionRating() + guest.getCleanlinessRating() + guest.getExperiencesRating()) / 3f;
			// The low end takes only downward noise and the high end only upward, so the range
			// always covers the bucket of the value plus skew.
			int lowestBucket = Mathf.Clamp(Mathf.FloorToInt((satisfaction * 100f - base.spread / 2f + UnityEngine.Random.Range(0f - base.fuzzyRange, 0f) + base.skew) / 10f), 0, 9);
			int highestBucket = Mathf.Clamp(Mathf.FloorToInt((satisfaction * 100f + base.spread / 2f + UnityEngine.Random.Range(0f, base.fuzzyRange) + base.skew) / 10f), 0, 9);
			for (int j = lowestBucket; j <= highestBucket; j++)
			{
				// With an empty sample this loop never runs and the buckets stay 0.
				guestPercentageByRating[j] += 1f / (highestBucket - lowestBucket + 1) / count * 100f;
			}
		}
		satisfactionRatings = guestPercentageByRating.Select((KeyValuePair<int, float> c) => new Vector2(c.Key, c.Value)).ToList();
	}

	public override string getGraphTitle()
	{
		return I18N.GetString("Guest Satisfaction Rate");
	}

	public override string getYAxisTitle()
	{
		return I18N.GetString("Guest %");
	}

	public override string getXAxisTitle()
	{
		return I18N.GetString("Guest Satisfaction Rate");
	}

	public override List<Vector2> getResults()
	{
		return satisfactionRatings;
	}
}
