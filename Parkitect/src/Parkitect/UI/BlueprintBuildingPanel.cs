/*
 * Builder tab that lists the saved blueprints the player may place and starts a blueprint builder
 * when a row is clicked. addItems decides which blueprints appear at all. setVisibility, run as
 * the list's view-update action, decides for each row whether it can be built and why not. The
 * skip-scenery toggle is passed to each new builder; changing it refreshes the rows and, if a
 * builder is running for a selected row, restarts it with the new setting. The list also refreshes
 * whenever the blueprint manager reports a blueprint changed or deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class BlueprintBuildingPanel : BuilderTab
	{
		public Toggle skipDecoToggle;

		private BlueprintBuilderEntry selectedBlueprintBuilderEntry;

		protected override void Awake()
		{
			base.Awake();
			this.minimizeWithActiveBuilder = true;
			this.builderListPanel.setEntryUIGO(ScriptableSingleton<UIAssetManager>.Instance.blueprintBuilderEntryGO);
			this.builderListPanel.setFilterWordsExtractor(new UIListPanel.FilterWordsExtractor(UIListPanelDelegates.FilterWordsBlueprintFile));
			builderListPanel.setCategoryTagsExtractor(new UICategorizedListPanel.CategoryTagsExtractor(this.categoryTagsExtractor));
			this.builderListPanel.setUpdateViewAction(new Action<IUIListPanelEntry>(this.setVisibility));
			this.builderListPanel.setSortMethod(null);
		}

		private void onValueChanged(bool newValue)
		{
			this.builderListPanel.refresh();
			if (this.selectedBlueprintBuilderEntry != null && this.builder != null)
			{
				this.instantiateBuilder(this.selectedBlueprintBuilderEntry);
			}
		}

		protected override List<string> getCollapsedCategoriesList()
		{
			return Settings.Instance.collapsedBlueprintsCategories;
		}

		private void setVisibility(IUIListPanelEntry listEntry)
		{
			BlueprintBuilderEntry blueprintEntry = listEntry as BlueprintBuilderEntry;
			if (blueprintEntry != null)
			{
				// Earlier handlers are cleared first, so a row that is updated several times still
				// starts only one builder per click.
				blueprintEntry.button.onClick.RemoveAllListeners();
				blueprintEntry.button.onClick.AddListener(delegate()
				{
					this.instantiateBuilder(blueprintEntry);
					ScriptableSingleton<SoundAssetManager>.Instance.uiSelect.play2D(-1f);
				});
				BlueprintHeader blueprintHeader = blueprintEntry.getObject().blueprintHeader;
				// A blueprint whose types are all scenery types is disabled while the skip-scenery
				// toggle is on, and no research check is done for it.
				if (blueprintHeader.getDecoTypes().Count == blueprintHeader.getAllTypes().Count && this.skipDecoToggle.isOn)
				{
					blueprintEntry.setActive(false, I18N.GetString("Contains only scenery."));
					return;
				}
				bool canBuild = true;
				bool hasUnlockedType = false;
				List<string> unresearchedNames = new List<string>();
				if (GameController.Instance.isInScenarioEditor)
				{
					hasUnlockedType = true;
				}
				else
				{
					// A type counts as unlocked if it is not researchable or its research is done.
					// Locked types add their names to the reason, but only a locked Attraction
					// blocks building. For example, locked scenery beside an unlocked path leaves
					// the row buildable with a red warning.
					foreach (string current in blueprintHeader.getAllTypes())
					{
						IResearchable researchable = ScriptableSingleton<AssetManager>.Instance.getPrefab<SerializedMonoBehaviour>(current) as IResearchable;
						if (researchable != null && !GameController.Instance.park.scenario.research.isUnlocked(researchable.getResearchReferenceName()))
						{
							unresearchedNames.Add(researchable.getResearchName());
							if (researchable is Attraction)
							{
								canBuild = false;
							}
						}
						else
						{
							hasUnlockedType = true;
						}
					}
				}
				// If no type at all is unlocked, the row is disabled even when none of the locked
				// types is an Attraction.
				if (blueprintHeader.getAllTypes().Count > 0 && !hasUnlockedType)
				{
					canBuild = false;
				}
				string disableReason = null;
				if (unresearchedNames.Count > 0)
				{
					// Duplicate names are collapsed, so several pieces of the same locked type
					// list it once.
					disableReason = "<color=\"red\">" + I18N.GetString("Contains unresearched objects:\n{0}", new object[]
					{
						string.Join("\n", unresearchedNames.Distinct<string>())
					}) + "</color>";
				}
				blueprintEntry.setActive(canBuild, disableReason);
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			BlueprintManager.Instance.OnBlueprintChanged += new BlueprintManager.OnBlueprintChangedHandler(this.onBlueprintChanged);
			this.skipDecoToggle.onValueChanged.AddListener(new UnityAction<bool>(this.onValueChanged));
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			BlueprintManager.Instance.OnBlueprintChanged -= new BlueprintManager.OnBlueprintChangedHandler(this.onBlueprintChanged);
			this.skipDecoToggle.onValueChanged.RemoveListener(new UnityAction<bool>(this.onValueChanged));
		}

		private void onBlueprintChanged(BlueprintFile BlueprintFile, bool deleted)
		{
			this.refresh();
		}

		protected override void addItems()
		{
			List<string> rideTypes = new List<string>();
			foreach (BlueprintFile blueprintFile in BlueprintManager.Instance.getAllBlueprints())
			{
				// Outside the scenario editor, a blueprint containing rides is listed only when at
				// least one of its tracked or flat ride types is unlocked; blueprints without
				// rides are always listed.
				if (!GameController.Instance.isInScenarioEditor && blueprintFile.blueprintHeader.containsRides())
				{
					bool hasUnlockedRide = false;
					rideTypes.Clear();
					rideTypes.AddRange(blueprintFile.blueprintHeader.getTrackedRideTypes());
					rideTypes.AddRange(blueprintFile.blueprintHeader.getFlatRideTypes());
					foreach (string resourceReferenceName in rideTypes)
					{
						IResearchable researchable = ScriptableSingleton<AssetManager>.Instance.getPrefab<SerializedMonoBehaviour>(resourceReferenceName) as IResearchable;
						if (researchable != null && GameController.Instance.park.scenario.research.isUnlocked(researchable.getResearchReferenceName()))
						{
							hasUnlockedRide = true;
							break;
						}
					}
					if (!hasUnlockedRide)
					{
						continue;
					}
				}
				this.builderListPanel.addEntry(blueprintFile);
			}
		}

		private void instantiateBuilder(BlueprintBuilderEntry blueprintEntry)
		{
			// Stops any current builder so only one runs, and remembers the row so a skip-scenery
			// change can rebuild it; the row is forgotten once the builder reports built or
			// cancelled.
			this.stopBuilder();
			this.selectedBlueprintBuilderEntry = blueprintEntry;
			BlueprintBuilder blueprintBuilder = UnityEngine.Object.Instantiate<BlueprintBuilder>(ScriptableSingleton<AssetManager>.Instance.blueprintBuilderGO);
			blueprintBuilder.skipDeco = this.skipDecoToggle.isOn;
			blueprintBuilder.filePath = blueprintEntry.getObject().path;
			blueprintBuilder.OnBuilt += delegate(BuildableObject builtObjectInstance)
			{
				this.selectedBlueprintBuilderEntry = null;
			};
			blueprintBuilder.OnCancelled += delegate()
			{
				this.selectedBlueprintBuilderEntry = null;
			};
			this.builder = blueprintBuilder;
		}

		private IEnumerable<string> categoryTagsExtractor(object obj)
		{
			// Expects a BlueprintFile; any other object leaves the cast null and fails when its
			// tags are read.
			foreach (string text in (obj as BlueprintFile).categoryTags)
			{
				yield return text;
			}
			yield break;
		}

		public void setCategory(string category)
		{
			this.builderListPanel.setCurrentlySelectedCategoryPath(category);
		}
	}
}
