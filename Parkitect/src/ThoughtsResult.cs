/*
 * Counts how often each thought text appears among a random sample of guests. The totals are
 * stored as two parallel serialized arrays, which thoughtResults turns back into text-count pairs.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ThoughtsResult : SerializedRawObject
{
	[Serialized]
	private int[] counts;

	[Serialized]
	private string[] thoughts;

	public List<KeyValuePair<string, int>> thoughtResults
	{
		get
		{
			// Built anew on each read. calculate, or loaded data, must already have set counts and
			// thoughts with equal lengths.
			List<KeyValuePair<string, int>> results = new List<KeyValuePair<string, int>>();
			for (int i = 0; i < counts.Length; i++)
			{
				results.Add(new KeyValuePair<string, int>(thoughts[i], counts[i]));
			}
			return results;
		}
	}

	public void calculate(float reach)
	{
		Dictionary<string, int> thoughtCounts = new Dictionary<string, int>();
		// Same sampling as GraphResult.getPopulation: each guest is kept with a probability of
		// about reach.
		foreach (Guest guest in GameController.Instance.park.getGuests().Where((Guest g) => UnityEngine.Random.value > 1f - reach))
		{
			foreach (Thought thought in guest.thoughts)
			{
				// Thoughts are keyed by text, so identical texts, whether from different guests or
				// repeated in one guest, add to a single count.
				if (!thoughtCounts.ContainsKey(thought.text))
				{
					thoughtCounts.Add(thought.text, 0);
				}
				thoughtCounts[thought.text]++;
			}
		}
		counts = new int[thoughtCounts.Count];
		thoughts = new string[thoughtCounts.Count];
		int index = 0;
		foreach (KeyValuePair<string, int> thoughtCount in thoughtCounts)
		{
			thoughts[index] = thoughtCount.Key;
			counts[index] = thoughtCount.Value;
			index++;
		}
	}
}
