/*
 * Fills a list with the 15 most frequent thoughts from a ThoughtsResult, each shown as its count
 * and text, after clearing the previous entries.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
	class ThoughtsController : MonoBehaviour
	{
		[SerializeField]
		private GameObject thoughtEntry;
		[SerializeField]
		private GameObject thoughtsList;

		public void setThoughts(ThoughtsResult result)
		{
			foreach (Transform child in thoughtsList.transform)
			{
				Destroy(child.gameObject);
			}

			var sortedList = new List<KeyValuePair<string, int>>(result.thoughtResults);

			// Sorted by count, highest first; List.Sort is unstable, so ties have no fixed order.
			sortedList.Sort((pair1, pair2) => pair2.Value.CompareTo(pair1.Value));

			foreach (KeyValuePair<string, int> thought in sortedList.Take(15))
			{
				GameObject entry = Instantiate(thoughtEntry);
				// A count of 3 reads "3x" followed by the thought text.
				entry.GetComponentInChildren<TextMeshProUGUI>().text = string.Format("{0}x {1}", thought.Value, thought.Key);
				entry.transform.SetParent(thoughtsList.transform, false);
			}
		}
	}
}
