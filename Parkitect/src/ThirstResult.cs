using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ThirstResult : GraphResult
{
	[Serialized]
	public List<Vector2> gueststhirst = new List<Vector2>();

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
			float num = item.Thirst;
			int num2 = Mathf.Clamp(Mathf.FloorToInt((num * 100f - base.spread / 2f + UnityEngine.Random.Range(0f - base.fuzzyRange, 0f) + base.skew) / 10f), 0, 9);
			int num3 = Mathf.Clamp(Mathf.FloorToInt((num * 100f + base.spread / 2f + UnityEngine.Random.Range(0f, base.fuzzyRange) + base.skew) / 10f), 0, 9);
			for (int j = num2; j <= num3; j++)
			{
				dictionary[j] += 1f / (float)(num3 - num2 + 1) / (float)count * 100f;
			}
		}
		gueststhirst = dictionary.Select((KeyValuePair<int, float> c) => new Vector2(c.Key, c.Value)).ToList();
	}

	public override string getGraphTitle()
	{
		return I18N.GetString("Guest Thirst");
	}

	public override string getYAxisTitle()
	{
		return I18N.GetString("Guest %");
	}

	public override string getXAxisTitle()
	{
		return I18N.GetString("Guest Thirst");
	}

	public override List<Vector2> getResults()
	{
		return gueststhirst;
	}
}
