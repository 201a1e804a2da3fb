/*
 * Category block of the research editor. setObject gathers the scenario's research items of the
 * given category type, sorts them by name, creates a ResearchRuleEntry row under content for each,
 * and sets the heading. The two markAll methods set one toggle column across every row.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Parkitect.UI
{

using System;
using System.Collections.Generic;

public class ResearchItemCategoryEntry : UIEntry<ResearchCategory> {

	[SerializeField]
	private ResearchRuleEntry entryGO;

	[SerializeField]
	private RectTransform content;

	[SerializeField]
	private TextMeshProUGUI categoryLabel;

	public override void setObject(ResearchCategory category)
	{
		List<ResearchItem> items = new List<ResearchItem>();

		// Scans every research item and keeps only those whose category equals this category's
		// type.
		foreach (ResearchItem item in GameController.Instance.park.scenario.research.getItems().Values)
		{
			if (item.category == category.categoryType) 
			{
				items.Add(item);
			}
		}

		// Case-insensitive ordinal ordering, so "apple" sorts before "Banana".
		items.Sort((l, r) => String.Compare(l.name, r.name, StringComparison.OrdinalIgnoreCase));

		foreach (ResearchItem item in items)
		{
			ResearchRuleEntry newEntry = Instantiate(entryGO);
			newEntry.setObject(item);
			newEntry.transform.SetParent(content, false);
		}

		categoryLabel.text = category.name;

		base.setObject (entryObject);
	}

	public void markAllUnlocked()
	{
		bool allOn = true;
		// Indexing [0] needs at least one ResearchRuleEntry under content.
		bool last = content.GetComponentsInChildren<ResearchRuleEntry>()[0].unlockedToggle.isOn;
		
		foreach (ResearchRuleEntry item in content.GetComponentsInChildren<ResearchRuleEntry>())
		{
			allOn = !((item.unlockedToggle.isOn != last) && allOn);
		}


		// Turns every unlocked toggle off when allOn is true and the first one was on. Otherwise
		// it turns every toggle on.
		foreach (ResearchRuleEntry item in content.GetComponentsInChildren<ResearchRuleEntry>())
		{
			item.unlockedToggle.isOn = (allOn && last) ? false : true;
		}
	}

	public void markAllResearchable()
	{
		bool allOn = true;
		bool last = content.GetComponentsInChildren<ResearchRuleEntry>()[0].researchableToggle.isOn;
		
		foreach (ResearchRuleEntry item in content.GetComponentsInChildren<ResearchRuleEntry>())
		{
			allOn = !((item.researchableToggle.isOn != last) && allOn);
		}


		// Same rule for the researchable column: all off when allOn and the first toggle was on,
		// otherwise all on.
		foreach (ResearchRuleEntry item in content.GetComponentsInChildren<ResearchRuleEntry>())
		{
			item.researchableToggle.isOn = (allOn && last) ? false : true;
		}
	}
}
}
