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
			List<KeyValuePair<string, int>> list = new List<KeyValuePair<string, int>>();
			for (int i = 0; i < counts.Length; i++)
			{
				list.Add(new KeyValuePair<string, int>(thoughts[i], counts[i]));
			}
			return list;
		}
	}

	public void calculate(float reach)
	{
		Dictionary<string, int> dictionary = new Dictionary<string, int>();
		foreach (Guest item in GameController.Instance.park.getGuests().Where((Guest g) => UnityEngine.Random.value > 1f - reach))
		{
			foreach (Thought thought in item.thoughts)
			{
				if (!dictionary.ContainsKey(thought.text))
				{
					dictionary.Add(thought.text, 0);
				}
				dictionary[thought.text]++;
			}
		}
		counts = new int[dictionary.Count];
		thoughts = new string[dictionary.Count];
		int num = 0;
		foreach (KeyValuePair<string, int> item2 in dictionary)
		{
			thoughts[num] = item2.Key;
			counts[num] = item2.Value;
			num++;
		}
	}
}
