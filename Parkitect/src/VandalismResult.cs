/*
 * Builds a ten-bucket histogram of each sampled guest's running average of vandalism encountered.
 * Each value is widened randomly below and above, and the guest's percentage is split evenly
 * across the buckets covered.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class VandalismResult : GraphResult
{
	[Serialized]
	public List<Vector2> vandalismRatings = new List<Vector2>();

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
			float vandalismRunningAverage = guest.vandalismRunningAverage;
			// Example: average 0.05, skew 0, noise -15 and +15 give a low end of
			// floor((5-1-15)/10) = -2, clamped to 0, and a high end of floor((5+1+15)/10) = 2, so
			// buckets 0 to 2 each get a third.
			int lowestBucket = Mathf.Clamp(Mathf.FloorToInt((vandalismRunningAverage * 100f - base.spread / 2f + UnityEngine.Random.Range(0f - base.fuzzyRange, 0f) + base.skew) / 10f), 0, 9);
			int highestBucket = Mathf.Clamp(Mathf.FloorToInt((vandalismRunningAverage * 100f + base.spread / 2f + UnityEngine.Random.Range(0f, base.fuzzyRange) + base.skew) / 10f), 0, 9);
			for (int j = lowestBucket; j <= highestBucket; j++)
			{
				// The shares of all sampled guests total 100 percent.
				guestPercentByBucket[j] += 1f / (highestBucket - lowestBucket + 1) / count * 100f;
			}
		}
		vandalismRatings = guestPercentByBucket.Select((KeyValuePair<int, float> c) => new Vector2(c.Key, c.Value)).ToList();
	}

	public override string getGraphTitle()
	{
		return I18N.GetString("Vandalism Encountered");
	}

	public override string getYAxisTitle()
	{
		return I18N.GetString("Guest %");
	}

	public override string getXAxisTitle()
	{
		return I18N.GetString("Vandalism Encountered");
	}

	public override List<Vector2> getResults()
	{
		return vandalismRatings;
	}
}
