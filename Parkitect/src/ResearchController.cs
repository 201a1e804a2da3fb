/*
 * Tracks which content the park has unlocked and runs the research teams that unlock it. Unlock
 * state lives in serialized ResearchRule objects keyed by reference name. The catalogue of
 * researchable items is built lazily from the asset manager's attractions, shops, decorations and
 * path attachments plus a fixed list of statistics, and it is rebuilt when the asset counts
 * change. update forwards to every team, and a team that finishes calls handleResearchCompleted,
 * which unlocks the item and posts a notification. deserialize must run before initialize for the
 * old-save migration to see the save header, and initialize must run before getCategory is used.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Parkitect.UI;
using UnityEngine;

public class ResearchController : SerializedRawObject
{
	public delegate void OnTeamsChangedHandler();

	public const float TEAM_COST = 5000f;

	/// <summary>
	/// Serialized unlock rules. rulesAssoc mirrors this list by name, and addRule and removeRule
	/// update both so that name lookups match the list.
	/// </summary>
	[Serialized]
	private readonly List<ResearchRule> rules = new List<ResearchRule>();

	[Serialized]
	[DontInstantiateNewWhenDeserializing]
	private readonly List<ResearchTeam> teams = new List<ResearchTeam>();

	/// <summary>
	/// Name index over rules, rebuilt from the list in initialize. If two rules share a name, the
	/// later one wins here while the list keeps both.
	/// </summary>
	private readonly Dictionary<string, ResearchRule> rulesAssoc = new Dictionary<string, ResearchRule>();

	/// <summary>
	/// Filled by buildCategoriesDictionary during initialize; getCategory throws
	/// KeyNotFoundException for any type looked up before that.
	/// </summary>
	private readonly Dictionary<ResearchCategoryType, ResearchCategory> categoriesAssoc = new Dictionary<ResearchCategoryType, ResearchCategory>();

	private readonly List<ResearchCategory> categories = new List<ResearchCategory>();

	/// <summary>
	/// Cache key for __items: 487 plus 31 times each of the attraction, shop and decoration counts,
	/// recomputed on every getItems call.
	/// </summary>
	private int __itemsHash;

	private Dictionary<string, ResearchItem> __items;

	/// <summary>
	/// Sorted name lists derived from __items; getItems clears both whenever it rebuilds the
	/// dictionary.
	/// </summary>
	private List<string> __itemReferenceNames;

	private List<string> __itemNames;

	/// <summary>
	/// Created once in the constructor. As a wrapper it reflects later additions to and removals
	/// from teams, so getTeams can hand out the same instance every time.
	/// </summary>
	private ReadOnlyCollection<ResearchTeam> teamsReadOnly;

	[Serialized]
	[DontSerializeIfValue(false)]
	public bool unlockNewContentInNewParks;

	private SerializationContext deserializedFromContext;

	/// <summary>
	/// Maps asset tag paths to ride research categories.
	/// </summary>
	public static Dictionary<string, ResearchCategoryType> researchCategoryTagAssoc = new Dictionary<string, ResearchCategoryType>
	{
		{
			"Attractions/Calm Rides",
			ResearchCategoryType.CALM_RIDE
		},
		{
			"Attractions/Thrill Rides",
			ResearchCategoryType.THRILL_RIDE
		},
		{
			"Attractions/Coasters",
			ResearchCategoryType.COASTER
		},
		{
			"Attractions/Transport Rides",
			ResearchCategoryType.TRANSPORT_RIDE
		},
		{
			"Attractions/Water Rides",
			ResearchCategoryType.WATER_RIDE
		}
	};

	/// <summary>
	/// True while fewer than maxTeamCount (2) teams are hired.
	/// </summary>
	public bool canAddNewTeam
	{
		get
		{
			return teamCount < maxTeamCount;
		}
	}

	public int maxTeamCount
	{
		get
		{
			return 2;
		}
	}

	public int teamCount
	{
		get
		{
			return teams.Count;
		}
	}

	public event OnTeamsChangedHandler onTeamsChanged;

	public ResearchController()
	{
		teamsReadOnly = teams.AsReadOnly();
	}

	/// <summary>
	/// Rebuilds the name index, migrates rules for old saves, adds rules for mod content,
	/// initializes the loaded teams and builds the category table, in that order. The later steps
	/// query getRule, so the index has to be filled first.
	/// </summary>
	public void initialize()
	{
		foreach (ResearchRule rule in rules)
		{
			rulesAssoc[rule.name] = rule;
		}
		// Saves whose header version is below 41 get a rule for every decoration item that lacks
		// one, copying the unlock flags of the "uncategorized" rule. New games have no
		// deserialization context and skip this.
		if (deserializedFromContext != null && deserializedFromContext.header != null && deserializedFromContext.header.savegameVersion < 41)
		{
			if (rulesAssoc.ContainsKey("uncategorized"))
			{
				ResearchRule researchRule = rulesAssoc["uncategorized"];
				foreach (KeyValuePair<string, ResearchItem> item3 in getItems())
				{
					if (item3.Value.researchable is Deco && getRule(item3.Key) == null)
					{
						Debug.Log("adding rule for: " + item3.Key);
						addRule(new ResearchRule
						{
							isUnlocked = researchRule.isUnlocked,
							canUnlock = researchRule.canUnlock,
							name = item3.Key
						});
					}
				}
			}
		}
		// Any item still without a rule whose prefab belongs to a mod gets a locked but
		// researchable rule. Items with no prefab, or with a non-mod prefab, stay without a rule,
		// which isUnlocked treats as locked unless research is disabled.
		foreach (KeyValuePair<string, ResearchItem> item4 in getItems())
		{
			if (getRule(item4.Key) == null)
			{
				SerializedMonoBehaviour prefab = ScriptableSingleton<AssetManager>.Instance.getPrefab(item4.Key);
				if (prefab == null)
				{
					continue;
				}
				if (ScriptableSingleton<AssetManager>.Instance.getModForSerializedMonoBehaviour(prefab) != null)
				{
					addRule(new ResearchRule
					{
						isUnlocked = false,
						canUnlock = true,
						name = item4.Key
					});
				}
			}
		}
		// Loaded teams need initialize to set their controller reference and payment processor
		// before their first update.
		foreach (ResearchTeam team in teams)
		{
			team.initialize();
		}
		buildCategoriesDictionary();
	}

	public void update()
	{
		foreach (ResearchTeam team in teams)
		{
			team.update();
		}
	}

	/// <summary>
	/// True when the rule exists and is unlocked, when the park has research switched off, or for
	/// the "uncategorized" name; an unknown name with research enabled is locked.
	/// </summary>
	public bool isUnlocked(string referenceName)
	{
		ResearchRule value;
		return (rulesAssoc.TryGetValue(referenceName, out value) && value.isUnlocked) || (GameController.Instance != null && !GameController.Instance.park.settings.researchEnabled) || "uncategorized".Equals(referenceName);
	}

	/// <summary>
	/// Requires a rule that can unlock and is not yet unlocked; with research disabled nothing is
	/// researchable. Without a GameController only the rule is checked.
	/// </summary>
	public bool isResearchable(string referenceName)
	{
		ResearchRule value;
		return rulesAssoc.TryGetValue(referenceName, out value) && value.canUnlock && !value.isUnlocked && (GameController.Instance == null || GameController.Instance.park.settings.researchEnabled);
	}

	/// <summary>
	/// Creates a rule with canUnlock false when none exists, so unlocking unknown content is still
	/// recorded. The unlock event is raised only on the first transition; unlocking an already
	/// unlocked name changes nothing else.
	/// </summary>
	public void unlock(string referenceName)
	{
		ResearchRule researchRule = getRule(referenceName);
		if (researchRule == null)
		{
			researchRule = new ResearchRule
			{
				isUnlocked = false,
				canUnlock = false,
				name = referenceName
			};
			addRule(researchRule);
		}
		bool isUnlocked = researchRule.isUnlocked;
		researchRule.isUnlocked = true;
		if (!isUnlocked)
		{
			EventManager.Instance.RaiseOnResearchUnlock(referenceName);
		}
	}

	public ResearchRule getRule(string name)
	{
		ResearchRule value;
		rulesAssoc.TryGetValue(name, out value);
		return value;
	}

	public ReadOnlyCollection<ResearchRule> getRules()
	{
		return rules.AsReadOnly();
	}

	public void removeRule(ResearchRule rule)
	{
		rulesAssoc.Remove(rule.name);
		rules.Remove(rule);
	}

	public void addRule(ResearchRule rule)
	{
		rulesAssoc[rule.name] = rule;
		rules.Add(rule);
	}

	/// <summary>
	/// New teams take the lowest free team number and the current park time, and get their budget
	/// and initialize before joining the list, so update never sees an uninitialized team.
	/// </summary>
	public void addNewTeam(ResearchCategoryType categoryType, float budget)
	{
		ResearchTeam researchTeam = new ResearchTeam
		{
			categoryType = categoryType,
			teamNumber = getNextTeamNumber(),
			hiredTime = ParkInfo.ParkTime
		};
		researchTeam.setBudget(budget);
		researchTeam.initialize();
		teams.Add(researchTeam);
		if (this.onTeamsChanged != null)
		{
			this.onTeamsChanged();
		}
	}

	/// <summary>
	/// Null is ignored. kill stops the team's payment processor after the team leaves the list,
	/// then listeners are told the roster changed.
	/// </summary>
	public void removeTeam(ResearchTeam team)
	{
		if (team == null)
		{
			return;
		}
		teams.Remove(team);
		team.kill();
		if (this.onTeamsChanged != null)
		{
			this.onTeamsChanged();
		}
	}

	/// <summary>
	/// Called by a team when its progress reaches 1. It unlocks the item, then posts a research
	/// notification that opens the research tab of the research window when clicked.
	/// </summary>
	public void handleResearchCompleted(ResearchTeam team, ResearchItem researchItem)
	{
		unlock(researchItem.referenceName);
		Parkitect.UI.Notification notification = new Parkitect.UI.Notification(I18N.GetString("{0} has finished their research!", team.getName()), getUnlockMessage(researchItem), Parkitect.UI.Notification.Type.RESEARCH);
		notification.OnClick += delegate
		{
			ResearchWindow researchWindow = UIWindowsController.Instance.spawnWindowFromPrefab<ResearchWindow>(ScriptableSingleton<UIAssetManager>.Instance.researchWindowGo);
			researchWindow.windowFrame.openTabByTag(UITabSettings.TabTag.RESEARCH);
		};
		NotificationBar.Instance.addNotification(notification);
	}

	public ReadOnlyCollection<ResearchTeam> getTeams()
	{
		return teamsReadOnly;
	}

	/// <summary>
	/// Returns the smallest positive number no current team holds: with teams 1 and 3 it returns 2,
	/// and with no teams it returns 1.
	/// </summary>
	private int getNextTeamNumber()
	{
		List<int> usedTeamNumbers = new List<int>();
		int nextTeamNumber = 1;
		foreach (ResearchTeam team in teams)
		{
			usedTeamNumbers.Add(team.teamNumber);
		}
		while (usedTeamNumbers.Contains(nextTeamNumber))
		{
			nextTeamNumber++;
		}
		return nextTeamNumber;
	}

	/// <summary>
	/// Adds one ResearchItem per reference name. The first researchable with a given name wins, so
	/// sources added earlier in getItems take precedence, and "uncategorized" is never listed.
	/// </summary>
	private void addItemsToDictionary<T>(Dictionary<string, ResearchItem> items, IEnumerable<T> researchables) where T : IResearchable
	{
		foreach (T researchable in researchables)
		{
			string researchReferenceName = researchable.getResearchReferenceName();
			if (!items.ContainsKey(researchReferenceName) && !"uncategorized".Equals(researchReferenceName))
			{
				items[researchReferenceName] = new ResearchItem(researchable);
			}
		}
	}

	/// <summary>
	/// getItems is called first so that a rebuild can clear the cache before it is checked. Names
	/// are sorted by display name, ignoring case under the invariant culture.
	/// </summary>
	public ReadOnlyCollection<string> getItemNames()
	{
		Dictionary<string, ResearchItem> items = getItems();
		if (__itemNames == null)
		{
			__itemNames = new List<string>();
			List<ResearchItem> sortedItems = new List<ResearchItem>(items.Values);
			sortedItems.Sort((ResearchItem l, ResearchItem r) => string.Compare(l.name, r.name, StringComparison.InvariantCultureIgnoreCase));
			foreach (ResearchItem item in sortedItems)
			{
				__itemNames.Add(item.name);
			}
		}
		return __itemNames.AsReadOnly();
	}

	/// <summary>
	/// Sorted by display name exactly as in getItemNames, so index i in both lists refers to the
	/// same item.
	/// </summary>
	public ReadOnlyCollection<string> getItemReferenceNames()
	{
		Dictionary<string, ResearchItem> items = getItems();
		if (__itemReferenceNames == null)
		{
			__itemReferenceNames = new List<string>();
			List<ResearchItem> sortedItems = new List<ResearchItem>(items.Values);
			sortedItems.Sort((ResearchItem l, ResearchItem r) => string.Compare(l.name, r.name, StringComparison.InvariantCultureIgnoreCase));
			foreach (ResearchItem item in sortedItems)
			{
				__itemReferenceNames.Add(item.referenceName);
			}
		}
		return __itemReferenceNames.AsReadOnly();
	}

	/// <summary>
	/// Returns the cached dictionary unless the asset counts changed. Example: 10 attractions, 5
	/// shops and 20 decorations give 487 + 35 × 31 = 1572, and adding one shop makes 1603 and
	/// forces a rebuild. Only the summed count enters the key; path attachments and statistics do
	/// not.
	/// </summary>
	public Dictionary<string, ResearchItem> getItems()
	{
		int itemsHash = 487;
		itemsHash += ScriptableSingleton<AssetManager>.Instance.getAttractionObjects().Count * 31;
		itemsHash += ScriptableSingleton<AssetManager>.Instance.getShopObjects().Count * 31;
		itemsHash += ScriptableSingleton<AssetManager>.Instance.getDecoObjects().Count * 31;
		if (__items != null && __itemsHash == itemsHash)
		{
			return __items;
		}
		// The derived name lists must be dropped along with the old dictionary, or they would keep
		// listing the old items.
		__itemReferenceNames = null;
		__itemNames = null;
		__items = new Dictionary<string, ResearchItem>();
		addItemsToDictionary(__items, ScriptableSingleton<AssetManager>.Instance.getAttractionObjects());
		addItemsToDictionary(__items, ScriptableSingleton<AssetManager>.Instance.getShopObjects());
		addItemsToDictionary(__items, ScriptableSingleton<AssetManager>.Instance.getDecoObjects());
		addItemsToDictionary(__items, ScriptableSingleton<AssetManager>.Instance.getPathAttachmentObjects());
		// Statistics are researchable too; each pairs a reference name with a localized display
		// name.
		addItemsToDictionary(__items, new ResearchableStatistic[25]
		{
			new ResearchableStatistic("statTotalGuests", I18N.GetString("Total guests")),
			new ResearchableStatistic("statsCustomersLastMonth", I18N.GetString("Customers last month")),
			new ResearchableStatistic("statMissedCustomersLastMonth", I18N.GetString("Missed customers last month")),
			new ResearchableStatistic("statTotalAttractionProfit", I18N.GetString("Total attraction profit")),
			new ResearchableStatistic("statTotalShopRevenue", I18N.GetString("Total shop revenue")),
			new ResearchableStatistic("statTotalShopProfit", I18N.GetString("Total shop profit")),
			new ResearchableStatistic("statAvgTimeInPark", I18N.GetString("Average time in park")),
			new ResearchableStatistic("statAvgMoneySpent", I18N.GetString("Average money spent")),
			new ResearchableStatistic("statAvgAttractionsVisited", I18N.GetString("Average attractions visited")),
			new ResearchableStatistic("statAvgQueueTime", I18N.GetString("Average queue time")),
			new ResearchableStatistic("statAvgFoodConsumed", I18N.GetString("Average food consumed")),
			new ResearchableStatistic("statTotalFootpathsSwept", I18N.GetString("Total footpaths swept")),
			new ResearchableStatistic("statTotalTrashBinsEmptied", I18N.GetString("Total trash bins emptied")),
			new ResearchableStatistic("statTotalToiletsScrubbed", I18N.GetString("Total toilets scrubbed")),
			new ResearchableStatistic("statTotalCratesDelivered", I18N.GetString("Total crates delivered")),
			new ResearchableStatistic("statTotalAttractionsRepaired", I18N.GetString("Total attractions repaired")),
			new ResearchableStatistic("statTotalAttractionsMaintained", I18N.GetString("Total attractions maintained")),
			new ResearchableStatistic("statTotalPathAttachmentsRepaired", I18N.GetString("Total vandalized objects repaired")),
			new ResearchableStatistic("statTotalVandalsCaught", I18N.GetString("Total vandals caught")),
			new ResearchableStatistic("statTotalGuestsEntertained", I18N.GetString("Total guests entertained")),
			new ResearchableStatistic("statTotalAttractionRevenue", I18N.GetString("Total attraction revenue")),
			new ResearchableStatistic("statMostProfitableAttraction", I18N.GetString("Most profitable attraction")),
			new ResearchableStatistic("statTotalAttractionCustomers", I18N.GetString("Total attraction customers")),
			new ResearchableStatistic("statMostProfitableShop", I18N.GetString("Most profitable shop")),
			new ResearchableStatistic("statTotalAttractionBreakdowns", I18N.GetString("Total attraction breakdowns"))
		});
		// Stored only after the rebuild finishes, so the new dictionary and its key match.
		__itemsHash = itemsHash;
		return __items;
	}

	/// <summary>
	/// Null returns null instead of reaching the dictionary, whose lookup throws on a null key;
	/// unknown names also give null.
	/// </summary>
	public ResearchItem getItem(string referenceName)
	{
		if (referenceName == null)
		{
			return null;
		}
		getItems().TryGetValue(referenceName, out var value);
		return value;
	}

	/// <summary>
	/// Lists the items of one category that isResearchable allows and that no team is currently
	/// researching, compared by researchable object. Teams treat an empty result as nothing left to
	/// research.
	/// </summary>
	public List<ResearchItem> getResearchableItems(ResearchCategoryType category)
	{
		List<ResearchItem> researchableItems = new List<ResearchItem>();
		foreach (ResearchItem value in getItems().Values)
		{
			if (value.category == category && isResearchable(value.referenceName) && !teams.Any((ResearchTeam t) => t.researchItem?.researchable == value.researchable))
			{
				researchableItems.Add(value);
			}
		}
		return researchableItems;
	}

	/// <summary>
	/// Keeps the ordered list and the type index in step.
	/// </summary>
	private void addCategory(ResearchCategoryType categoryType, string categoryName, float duration, string[] stages)
	{
		ResearchCategory researchCategory = new ResearchCategory(categoryType, categoryName, duration, stages);
		categories.Add(researchCategory);
		categoriesAssoc[categoryType] = researchCategory;
	}

	public ResearchCategory getCategory(ResearchCategoryType categoryType)
	{
		return categoriesAssoc[categoryType];
	}

	/// <summary>
	/// Statistics get a message pointing to the Park Info window; every other category gets a
	/// generic availability message.
	/// </summary>
	private string getUnlockMessage(ResearchItem researchItem)
	{
		ResearchCategoryType category = researchItem.category;
		if (category != ResearchCategoryType.STATISTICS)
		{
			return I18N.GetString("\"{0}\" is available now.", researchItem.name);
		}
		return I18N.GetString("You can now view the \"{0}\" statistics in the Park Info window.", researchItem.name);
	}

	/// <summary>
	/// Durations are the base seconds that teams divide Time.deltaTime by before budget scaling: 15
	/// * 60 = 900 for calm rides, 1050 for thrill, transport and water rides, 1350 for coasters,
	/// 750 for shops, 600 for decorations and 150 for statistics. Each category has four stage
	/// labels, and progress is split evenly across them.
	/// </summary>
	private void buildCategoriesDictionary()
	{
		addCategory(ResearchCategoryType.CALM_RIDE, I18N.GetString("Calm Rides"), 15 * 60, new string[4]
		{
			I18N.GetString("Researching"),
			I18N.GetString("Planning"),
			I18N.GetString("Designing"),
			I18N.GetString("Producing")
		});
		addCategory(ResearchCategoryType.THRILL_RIDE, I18N.GetString("Thrill Rides"), 17 * 60 + 30, new string[4]
		{
			I18N.GetString("Researching"),
			I18N.GetString("Planning"),
			I18N.GetString("Designing"),
			I18N.GetString("Producing")
		});
		addCategory(ResearchCategoryType.COASTER, I18N.GetString("Coasters"), 22 * 60 + 30, new string[4]
		{
			I18N.GetString("Researching"),
			I18N.GetString("Planning"),
			I18N.GetString("Designing"),
			I18N.GetString("Producing")
		});
		addCategory(ResearchCategoryType.TRANSPORT_RIDE, I18N.GetString("Transport Rides"), 17 * 60 + 30, new string[4]
		{
			I18N.GetString("Researching"),
			I18N.GetString("Planning"),
			I18N.GetString("Designing"),
			I18N.GetString("Producing")
		});
		addCategory(ResearchCategoryType.WATER_RIDE, I18N.GetString("Water Rides"), 17 * 60 + 30, new string[4]
		{
			I18N.GetString("Researching"),
			I18N.GetString("Planning"),
			I18N.GetString("Designing"),
			I18N.GetString("Producing")
		});
		addCategory(ResearchCategoryType.SHOPS, I18N.GetString("Shops"), 12 * 60 + 30, new string[4]
		{
			I18N.GetString("Researching"),
			I18N.GetString("Planning"),
			I18N.GetString("Designing"),
			I18N.GetString("Producing")
		});
		addCategory(ResearchCategoryType.DECO, I18N.GetString("Decorations"), 10 * 60, new string[4]
		{
			I18N.GetString("Researching"),
			I18N.GetString("Planning"),
			I18N.GetString("Designing"),
			I18N.GetString("Producing")
		});
		addCategory(ResearchCategoryType.STATISTICS, I18N.GetString("Statistics"), 150, new string[4]
		{
			I18N.GetString("Researching"),
			I18N.GetString("Planning"),
			I18N.GetString("Analysing data"),
			I18N.GetString("Producing initial statistics")
		});
	}

	/// <summary>
	/// Keeps the context so initialize can read the savegame version for migration.
	/// </summary>
	public override void deserialize(SerializationContext context, Dictionary<string, object> values)
	{
		base.deserialize(context, values);
		deserializedFromContext = context;
	}

	public ReadOnlyCollection<ResearchCategory> getCategories()
	{
		return categories.AsReadOnly();
	}
}
