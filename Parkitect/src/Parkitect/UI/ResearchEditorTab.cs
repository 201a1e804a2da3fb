/*
 * Fills the research editor. Awake creates one ResearchItemCategoryEntry per research category,
 * binds it to that category and places it under content.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
using System.Collections.Generic;


public class ResearchEditorTab : MonoBehaviour {

	[SerializeField]
	private RectTransform content;

	[SerializeField]
	private ResearchItemCategoryEntry entryGO;

	void Awake()
	{
		List<ResearchCategory> categories = new List<ResearchCategory>(GameController.Instance.park.scenario.research.getCategories());

		foreach (ResearchCategory category in categories)
		{
			ResearchItemCategoryEntry newEntry = Instantiate(entryGO);
			newEntry.setObject(category);
			// Passing false keeps the prefab's local layout values instead of its world position.
			newEntry.transform.SetParent(content, false);
		}
	}
}
}
