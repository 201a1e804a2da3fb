/*
 * Row for one research item. It shows the item's name and two toggles that mirror its
 * ResearchRule's isUnlocked and canUnlock flags. setUnlocked and setResearchable write toggle
 * changes back to the rule, and create and register a rule with the controller when none exists
 * yet.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Parkitect.UI
{
public class ResearchRuleEntry : UIEntry<ResearchItem> {

	[SerializeField]
	private TextMeshProUGUI nameLabel;

	public Toggle unlockedToggle;
	public Toggle researchableToggle;

	private ResearchController researchController;

	void Awake()
	{
		researchController = GameController.Instance.park.scenario.research;
	}

	public override void setObject(ResearchItem item) 
	{	
		nameLabel.text = item.name;

		ResearchRule rule = GameController.Instance.park.scenario.research.getRule (item.referenceName);
		// With no rule yet, both toggles keep whatever state they already have.
		if (rule != null) {
			unlockedToggle.isOn = rule.isUnlocked;
			researchableToggle.isOn = rule.canUnlock;
		}

		base.setObject (item);
	}

	public void setUnlocked(bool value)
	{
		// Ignores calls made before setObject has bound an item.
		if (getObject () == null)
			return;

		ResearchRule rule = GameController.Instance.park.scenario.research.getRule (getObject ().referenceName);
		if (rule == null) {
			// A new rule is named after the item's referenceName, and only this flag is set. The
			// other flag keeps its default.
			rule = new ResearchRule(){
				name = getObject ().referenceName,
				isUnlocked = value,
			};
			researchController.addRule (rule);
		}

		// Needed for a rule that already existed. For a new rule it repeats the initializer.
		rule.isUnlocked = value;
	}

	public void setResearchable(bool value)
	{
		if (getObject () == null)
			return;

		ResearchRule rule = GameController.Instance.park.scenario.research.getRule (getObject ().referenceName);
		if (rule == null) {
			rule = new ResearchRule(){
				name = getObject ().referenceName,
				canUnlock = value,
			};
			researchController.addRule (rule);
		}

		rule.canUnlock = value;
	}
}
}
