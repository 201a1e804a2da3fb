/*
 * Builds a ten-bucket histogram of the intensity range guests accept, from a guest sample. Each
 * guest spans from their minimum to their maximum intensity, widened by random noise, and shares
 * their percentage evenly across the buckets in that span.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class IntensityDistributionResult : GraphResult
{
	[Serialized]
	public List<Vector2> intensityPreference = new List<Vector2>();

	public IntensityDistributionResult()
	{
		// The constructor runs after the base field initializers, so these narrower values replace
		// the defaults of 2 and 15.
		base.spread = 0.5f;
		base.fuzzyRange = 5f;
	}

	public override void calculate(float reach)
	{
		Dictionary<int, float> dictionary = new Dictionary<int, float>();
		for (int i = 0; i < 10; i++)
		{
			dictionary.Add(i, 0f);
		}
		List<Guest> population = getPopulation(reach);
		int count = population.Count;
		foreach (Guest guest in population)
		{
			// Rounds instead of flooring: MinIntensity 0.3 and MaxIntensity 0.7, with skew 0 and
			// the widest noise, give round(2.475) = 2 and round(7.525) = 8, so buckets 2 to 8
			// share the guest. If the low bucket ends above the high one, the guest adds nothing.
			int minBucket = Mathf.Clamp(Mathf.RoundToInt((guest.MinIntensity * 100f - base.spread / 2f + UnityEngine.Random.Range(0f - base.fuzzyRange, 0f) + base.skew) / 10f), 0, 9);
			int maxBucket = Mathf.Clamp(Mathf.RoundToInt((guest.MaxIntensity * 100f + base.spread / 2f + UnityEngine.Random.Range(0f, base.fuzzyRange) + base.skew) / 10f), 0, 9);
			for (int j = minBucket; j <= maxBucket; j++)
			{
				dictionary[j] += 1f / (maxBucket - minBucket + 1) / count * 100f;
			}
		}
		intensityPreference = dictionary.Select((KeyValuePair<int, float> c) => new Vector2(c.Key, c.Value)).ToList();
	}

	public override string getGraphTitle()
	{
		return I18N.GetString("Guest Intensity Preference");
	}

	public override string getYAxisTitle()
	{
		return I18N.GetString("Guest %");
	}

	public override string getXAxisTitle()
	{
		return I18N.GetString("Guest Intensity Preference");
	}

	public override List<Vector2> getResults()
	{
		return intensityPreference;
	}

	public override string formatXAxisLabel(int value)
	{
		// Labels show the bare number with no percent sign.
		return value.ToString();
	}
}
