using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PriceResult : GraphResult
{
	[Serialized]
	public List<Vector2> priceRatings = new List<Vector2>();

	public override void calculate(float reach)
	{
		Dictionary<int, float> dictionary = new Dictionary<int, float>();
		for (int i = 0; i < 10; i++)
		{
			dictionary.Add(i, 0f);
		}
		List<Guest> population = getPopulation(reach);
		int count = population.Count;
		foreach (Guest item in population)
		{
			float priceSatisfactionRating = item.getPriceSatisfactionRating();
			int num = Mathf.Clamp(Mathf.FloorToInt((priceSatisfactionRating * 100f - base.spread / 2f + UnityEngine.Random.Range(0f - base.fuzzyRange, 0f) + base.skew) / 10f), 0, 9);
			int num2 = Mathf.Clamp(Mathf.FloorToInt((priceSatisfactionRating * 100f + base.spread / 2f + UnityEngine.Random.Range(0f, base.fuzzyRange) + base.skew) / 10f), 0, 9);
			for (int j = num; j <= num2; j++)
			{
				dictionary[j] += 1f / (float)(num2 - num + 1) / (float)count * 100f;
			}
		}
		priceRatings = dictionary.Select((KeyValuePair<int, float> c) => new Vector2(c.Key, c.Value)).ToList();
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
