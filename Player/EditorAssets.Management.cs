// The prefabs of park management as the editor holds them: the park window (state, rating, statistics, goals),
// the finance window (overview, loans, marketing), the research window (teams, market research), the stats,
// achievements and scenario feedback windows, the scenario editor with its goals, research and settings tabs, the
// land generator it starts with, the goal panels, the game over menu and the bandana of vandals. Each is put together
// from the game's components; buttons, toggles, sliders and dropdowns call the game's handlers as the inspector wired them.
using System.Collections.Generic;
using Parkitect.UI;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static partial class EditorAssets
    {
        /// <summary>The scenario editor window, opened from its menu button in the park scene.</summary>
        public static ScenarioEditorWindow scenarioEditorWindowGO { get; private set; }

        /// <summary>
        /// Only the vandal bandana is added here. Assigning through the indexer replaces any entry
        /// already stored under Prefabs.VandalBandana instead of throwing the way Dictionary.Add
        /// would, so running this more than once leaves a single, newest bandana.
        /// </summary>
        static partial void prefabsManagement(Dictionary<Prefabs, GameObject> prefabs)
        {
            // what the guests that a vandalism wave turns into vandals wear over their face
            prefabs[Prefabs.VandalBandana] = wearablePrefab<WearableProduct>(Prefabs.VandalBandana, "Bandana", WearableProduct.BodyLocation.FACE).gameObject;
        }

        /// <summary>
        /// Builds every management window and template and stores each one on the UIAssetManager.
        /// The steps are independent except that parkInfoWindow and financeColumns write to ui
        /// themselves, and the scenario editor goes to this class's own property rather than to ui.
        /// </summary>
        static partial void uiAssetsManagement(UIAssetManager ui)
        {
            ui.landGeneratorWindowGO = landGeneratorWindow();
            ui.coastersEditorPanelGO = coastersEditorPanel();
            ui.terrainEditorPanelGO = terrainEditorPanel();
            // Both reward types go through the same generic helper. Its constraint T :
            // ParkGoalRewardText compiles for ParkGoalRewardTerrain, so the terrain reward derives
            // from the text reward and shares its label setup.
            ui.parkGoalRewardTextGO = rewardEntry<ParkGoalRewardText>("ParkGoalRewardText");
            ui.parkGoalRewardTerrainGO = rewardEntry<ParkGoalRewardTerrain>("ParkGoalRewardTerrain");
            // rewardEntry only wires a label. The terrain reward also needs its visualization
            // prefab, so that is set here, after the helper returns, through the stored ui field.
            Scene.set(ui.parkGoalRewardTerrainGO, "visualizationGO", prefab<TerrainCollectionVisualization>("TerrainCollectionVisualization"));
            ui.gameOverMenuGO = gameOverMenu();
            // ui is passed in because parkInfoWindow also assigns ui.parkRatingGO, the entry
            // template of its rating tab, besides returning the window.
            ui.parkInfoWindowGO = parkInfoWindow(ui);
            ui.parkFinanceWindowGo = parkFinanceWindow();
            // Returns nothing. It fills five template fields of ui itself: month column, balance
            // entry, details entry, category group and category.
            financeColumns(ui);
            ui.researchWindowGo = researchWindow();
            ui.campaignEntryGO = campaignEntry();
            ui.campaignFeedbackWindowGO = campaignFeedbackWindow();
            ui.statWindowGO = statWindow();
            ui.achievementWindowGO = achievementsWindow();
            // Kept on the static property instead of on ui. Its private setter means only this
            // class assigns it, and every call of this method replaces the window it held with a
            // new one.
            scenarioEditorWindowGO = scenarioEditorWindow();
        }

        // ---- controls ----

        private static TextMeshProUGUI label(string name, Transform parent)
        {
            // Every text label in this file goes through this helper. Changing the text component
            // used for all of them means editing this one line.
            return Scene.ui<TextMeshProUGUI>(name, parent);
        }

        // ---- scenario editor ----

        private static LandGeneratorWindow landGeneratorWindow()
        {
            // The root transform is kept in a local because each step panel and button below is
            // parented either to it or to the Steps container.
            LandGeneratorWindow window = window<LandGeneratorWindow>("LandGeneratorWindow", "Land Generator", null);
            Transform root = window.transform;
            Scene.set(window, "progressSlider", slider("Progress", root));
            // Previous is created without a handler and handed to the window only by reference
            // under previousButton. Next calls finish, and Generate calls generate.
            Button previous = button("Previous", root);
            Button next = button("Next", root, window.finish);
            button("Generate", root, window.generate);
            Scene.set(window, "previousButton", previous);
            Scene.set(window, "nextButton", next);

            // Parent of the three step panels. They are created in the order size, land, terrain
            // types, so that is their child order under Steps.
            RectTransform steps = Scene.ui<RectTransform>("Steps", root);

            // Four number fields for the map's width, length, build height and land height. The
            // flat-land toggle reports each change to generateFlatLandChanged.
            SizeGeneratorStep size = Scene.ui<SizeGeneratorStep>("Size", steps);
            Scene.set(size, "widthInputField", numberField("Width", size.transform));
            Scene.set(size, "lengthInputField", numberField("Length", size.transform));
            Scene.set(size, "heightInputField", numberField("Build Height", size.transform));
            Scene.set(size, "landHeightInputField", numberField("Land Height", size.transform));
            Scene.set(size, "flatLandToggle", toggle("Flat Land", size.transform, size.generateFlatLandChanged));

            // These sliders are created without a range or handler, unlike the ones elsewhere that
            // pass a minimum, maximum and callback.
            LandGeneratorStep land = Scene.ui<LandGeneratorStep>("Land", steps);
            Scene.set(land, "hillsSlider", slider("Hills", land.transform));
            Scene.set(land, "valleysSlider", slider("Valleys", land.transform));
            Scene.set(land, "waterSlider", slider("Water", land.transform));
            Scene.set(land, "diversitySlider", slider("Diversity", land.transform));

            // Primary and secondary terrain each get their own toggle group and panel. Keeping two
            // groups lets one toggle be on in each group at the same time.
            TerrainTypeGeneratorStep types = Scene.ui<TerrainTypeGeneratorStep>("Terrain Types", steps);
            Scene.set(types, "primaryTerrainToggleGroup", Scene.ui<ToggleGroup>("Primary Group", types.transform));
            Scene.set(types, "secondaryTerrainToggleGroup", Scene.ui<ToggleGroup>("Secondary Group", types.transform));
            Scene.set(types, "primaryTerrainPanel", Scene.ui<RectTransform>("Primary", types.transform));
            Scene.set(types, "secondaryTerrainPanel", Scene.ui<RectTransform>("Secondary", types.transform));
            // The entry template for a terrain type comes from its own builder. The step receives
            // the template rather than creating its entries here.
            Scene.set(types, "terrainTypeEntryGO", terrainTypeEntry());
            Scene.set(types, "secondaryTerrainAmountSlider", slider("Secondary Amount", types.transform));
            Scene.set(types, "beachesSlider", slider("Beaches", types.transform));
            Scene.set(types, "beachSizeSlider", slider("Beach Size", types.transform));
            Scene.set(types, "terrainTypeDiversitySlider", slider("Terrain Type Diversity", types.transform));
            // Two raw images named Low and High are stored on the step under lowImage and
            // highImage.
            Scene.set(types, "lowImage", Scene.ui<RawImage>("Low", types.transform));
            Scene.set(types, "highImage", Scene.ui<RawImage>("High", types.transform));

            // the land, terrain type and tree steps are skipped for flat land
            Scene.set(window, "optionButtons", new[] { button("Land Options", root), button("Terrain Type Options", root) });
            // The option buttons set just above are not wired to handlers here. Only the window's
            // stored reference reaches them.
            return window;
        }

        /// <summary>
        /// Four tabs share one tab group: goals, research rules, scenario settings and spawns. The
        /// window also keeps the button for ugly objects.
        /// </summary>
        private static ScenarioEditorWindow scenarioEditorWindow()
        {
            ScenarioEditorWindow window = window<ScenarioEditorWindow>("ScenarioEditorWindow", "Scenario Editor", "ScenarioEditorWindow");
            // The field receives the button's Transform, not the Button component, so the window
            // handles it as a plain transform.
            Scene.set(window, "uglyObjectsButton", button("Ugly Objects", window.transform).transform);
            RectTransform tabs;
            RectTransform content;
            // tabGroup returns the tab-button strip and the content area through out parameters.
            // Each tab call below adds a button to tabs and a panel to content.
            tabGroup(window, out tabs, out content);

            // Tabs carrying a TabTag, such as GOALS here and RESEARCH below, are marked for the
            // game's tab settings. The settings tab and the spawns tab pass none.
            GoalsEditorTab goals = tab<GoalsEditorTab>(tabs, content, "Goals", UITabSettings.TabTag.GOALS);
            // Only the time-restraint dropdown reports its selection, to timespanSelected. The
            // goal-types dropdown has no listener and is read only through the goalTypesDropdown
            // reference.
            Scene.set(goals, "timespansDropdown", dropdown("Time Restraint", goals.transform, goals.timespanSelected));
            Scene.set(goals, "goalTypesDropdown", dropdown("Goal Types", goals.transform));
            button("Add Goal", goals.transform, goals.addGoal);
            Scene.set(goals, "goalsContainer", Scene.ui<RectTransform>("Goals", goals.transform));
            // goalEditorPanel builds a template for one goal, with its own nested reward template.
            // The tab places copies of it in goalsContainer.
            Scene.set(goals, "goalEditorPanelGO", goalEditorPanel());

            ResearchEditorTab research = tab<ResearchEditorTab>(tabs, content, "Research", UITabSettings.TabTag.RESEARCH);
            Scene.set(research, "content", Scene.ui<RectTransform>("Categories", research.transform));
            Scene.set(research, "entryGO", researchItemCategoryEntry());

            ScenarioSettingsPanel settings = tab<ScenarioSettingsPanel>(tabs, content, "Scenario Settings");
            Transform panel = settings.transform;
            // Money values use moneyField and the height limit uses numberField. Each passes its
            // setter on the settings panel as the change handler.
            Scene.set(settings, "moneyText", moneyField("Money", panel, settings.setMoney));
            Scene.set(settings, "loansEnabledToggle", toggle("Loans Enabled", panel, settings.setLoansEnabled));
            Scene.set(settings, "landTilePriceText", moneyField("Land Tile Price", panel, settings.setLandTilePrice));
            Scene.set(settings, "disallowTerraformingToggle", toggle("Disallow Terraforming", panel, settings.setDisallowTerraforming));
            Scene.set(settings, "globalHeightRestriction", numberField("Height Restriction", panel, settings.setGlobalHeightRestriction));
            Scene.set(settings, "cantChangeParkEntranceFeeToggle", toggle("Fixed Entrance Fee", panel, settings.setCantChangeParkEntranceFee));
            Scene.set(settings, "freeRideEntranceFeeToggle", toggle("Free Rides", panel, settings.setFreeRideEntranceFee));
            Scene.set(settings, "freeShopProductsToggle", toggle("Free Shop Products", panel, settings.setFreeShopProducts));
            // The description listens on onEndEdit rather than onValueChanged. TMP_InputField
            // raises it once when editing ends, so the handler runs once per edit and not on every
            // keystroke.
            TMP_InputField description = Scene.ui<TMP_InputField>("Description", panel);
            UnityEventTools.AddPersistentListener(description.onEndEdit, settings.onScenarioDescriptionChanged);
            Scene.set(settings, "descriptionInputField", description);

            // places the spawns where guests arrive while it is open
            SpawnBuilderTab spawns = tab<SpawnBuilderTab>(tabs, content, "Spawns");
            // Copies whatever spawnBuilderGO holds at this moment. If that field is assigned
            // later, this tab keeps the earlier value.
            spawns.spawnBuilderGO = spawnBuilderGO;
            // The tab's object is deactivated in the prefab, so its panel starts hidden.
            spawns.gameObject.SetActive(false);
            return window;
        }

        /// <summary>
        /// Builds two templates. One is the goal's panel, with name, optional flag, delete, an
        /// editor area and a reward list. The other is a reward panel, which the goal panel keeps
        /// as its own template.
        /// </summary>
        private static GoalEditorPanel goalEditorPanel()
        {
            RectTransform root = uiPrefab("GoalEditorPanel");
            GoalEditorPanel panel = root.gameObject.AddComponent<GoalEditorPanel>();
            Scene.set(panel, "nameLabel", label("Name", root));
            Scene.set(panel, "optionalToggle", toggle("Optional", root, panel.optionalChanged));
            button("Delete", root, panel.delete);
            Scene.set(panel, "editorContainer", Scene.ui<RectTransform>("Editor", root));
            Scene.set(panel, "rewardTypesDropdown", dropdown("Reward Types", root));
            Scene.set(panel, "addRewardButton", button("Add Reward", root, panel.addReward));
            Scene.set(panel, "rewardsContainer", Scene.ui<RectTransform>("Rewards", root));

            // The reward panel is a separate root from uiPrefab, not a child of the goal panel. It
            // is linked only through rewardEditorPanelGO, so copies made from it don't nest inside
            // the goal template.
            RectTransform rewardRoot = uiPrefab("RewardEditorPanel");
            RewardEditorPanel rewardPanel = rewardRoot.gameObject.AddComponent<RewardEditorPanel>();
            Scene.set(rewardPanel, "nameLabel", label("Name", rewardRoot));
            button("Delete", rewardRoot, rewardPanel.delete);
            Scene.set(rewardPanel, "editorContainer", Scene.ui<RectTransform>("Editor", rewardRoot));
            Scene.set(panel, "rewardEditorPanelGO", rewardPanel);
            return panel;
        }

        /// <summary>
        /// The editor of the coaster goal: how many coasters, at what minimum rating, of which
        /// rating type.
        /// </summary>
        private static GoalCoastersEditorPanel coastersEditorPanel()
        {
            RectTransform root = uiPrefab("GoalCoastersEditorPanel");
            GoalCoastersEditorPanel panel = root.gameObject.AddComponent<GoalCoastersEditorPanel>();
            Scene.set(panel, "coasterCountInputField", numberField("Coaster Count", root));
            // The rating slider spans 0 to 10. Each move goes to onRatingValueChanged, and
            // ratingValueLabel sits beside it to show the value.
            Scene.set(panel, "ratingSlider", slider("Rating", root, 0f, 10f, panel.onRatingValueChanged));
            Scene.set(panel, "ratingValueLabel", label("Rating Value", root));
            Scene.set(panel, "ratingTypeDropdown", dropdown("Rating Type", root, panel.onRatingTypeValueChanged));
            return panel;
        }

        private static GoalTerrainEditorPanel terrainEditorPanel()
        {
            RectTransform root = uiPrefab("GoalTerrainEditorPanel");
            GoalTerrainEditorPanel panel = root.gameObject.AddComponent<GoalTerrainEditorPanel>();
            // The toggle's reference is assigned directly and its changes go to setEditing. The
            // selection tool and visualization are prefabs the panel keeps.
            panel.toggle = toggle("Edit Land", root, panel.setEditing);
            panel.terrainSelectionToolGO = prefab<TerrainSelectionTool>("TerrainSelectionTool");
            panel.terrainCollectionVisualizationGO = prefab<TerrainCollectionVisualization>("TerrainCollectionVisualization");
            return panel;
        }

        /// <summary>
        /// Shared by the text and terrain rewards. Each gets a fresh root named after its type, the
        /// component of type T, and one label stored under the field name label.
        /// </summary>
        private static T rewardEntry<T>(string name) where T : ParkGoalRewardText
        {
            RectTransform root = uiPrefab(name);
            T entry = root.gameObject.AddComponent<T>();
            Scene.set(entry, "label", label("Label", root));
            return entry;
        }

        /// <summary>
        /// A research category with buttons to mark all of its items unlocked or researchable, plus
        /// a container for its rule rows. The row template is built below and stored on the entry.
        /// </summary>
        private static ResearchItemCategoryEntry researchItemCategoryEntry()
        {
            RectTransform root = uiPrefab("ResearchItemCategoryEntry");
            ResearchItemCategoryEntry entry = root.gameObject.AddComponent<ResearchItemCategoryEntry>();
            Scene.set(entry, "categoryLabel", label("Category", root));
            button("All Unlocked", root, entry.markAllUnlocked);
            button("All Researchable", root, entry.markAllResearchable);
            Scene.set(entry, "content", Scene.ui<RectTransform>("Rules", root));

            // Each rule row has two toggles wired directly to setUnlocked and setResearchable.
            // Their references are assigned as public fields rather than set by name.
            RectTransform ruleRoot = uiPrefab("ResearchRuleEntry");
            ResearchRuleEntry rule = ruleRoot.gameObject.AddComponent<ResearchRuleEntry>();
            Scene.set(rule, "nameLabel", label("Name", ruleRoot));
            rule.unlockedToggle = toggle("Unlocked", ruleRoot, rule.setUnlocked);
            rule.researchableToggle = toggle("Researchable", ruleRoot, rule.setResearchable);
            Scene.set(entry, "entryGO", rule);
            return entry;
        }

        // ---- park ----

        // the player's stats as the platform (Steam, GOG Galaxy) keeps them, beside everyone's
        private static StatWindow statWindow()
        {
            // The window keeps three templates (header, spacer, entry) and the Entries container
            // it fills.
            StatWindow window = window<StatWindow>("StatWindow", "Stats", "StatWindow");
            Scene.set(window, "entriesTransform", Scene.ui<RectTransform>("Entries", window.transform));
            RectTransform header = uiPrefab("StatHeader");
            Scene.set(header.gameObject.AddComponent<StatHeader>(), "name", label("Name", header));
            Scene.set(window, "header", header.gameObject);
            // The spacer is a bare UI object with no component of its own, and only its GameObject
            // is stored.
            Scene.set(window, "spacer", uiPrefab("StatSpacer").gameObject);
            RectTransform entry = uiPrefab("StatEntry");
            StatEntry statEntry = entry.gameObject.AddComponent<StatEntry>();
            Scene.set(statEntry, "key", label("Key", entry));
            Scene.set(statEntry, "yours", label("Yours", entry));
            Scene.set(statEntry, "global", label("Global", entry));
            Scene.set(window, "entry", entry.gameObject);
            return window;
        }

        // The achievements window of the options menu, an entry for each achievement; the achievements' names and icons
        // come from their data asset (names made from the achievements' identifiers, blank icons).
        private static AchievementsWindow achievementsWindow()
        {
            // Gathers one AchievementData per achievement found by reflection on the game's
            // Achievements type. GetFields without flags returns only public fields, and the
            // as-cast skips any field whose value isn't an AbstractAchievement.
            List<AchievementData> data = new List<AchievementData>();
            foreach (System.Reflection.FieldInfo field in internalType("Achievements").GetFields())
            {
                AbstractAchievement achievement = field.GetValue(null) as AbstractAchievement;
                if (achievement != null)
                {
                    // Makes the display name from the identifier. It is lowercased first because
                    // ToTitleCase leaves words that are fully upper case unchanged. For example
                    // "FIRST_RIDE" becomes "first_ride", then "first ride", then "First Ride".
                    string name = System.Globalization.CultureInfo.InvariantCulture.TextInfo.ToTitleCase(achievement.name.ToLowerInvariant().Replace('_', ' '));
                    // apiName keeps the raw identifier, the description is empty, and the two
                    // icons are named from the display name, the locked one with " Locked"
                    // appended.
                    data.Add(new AchievementData { apiName = achievement.name, displayName = name, description = "", achievedIcon = sprite(name), unachievedIcon = sprite(name + " Locked") });
                }
            }
            // The data list is complete before this call. The callback passed to LoadAsset sets
            // the manager's achievementData to an array copy of it.
            PlayerLoopHost.LoadAsset<AchievementDataManager>(manager => Scene.set(manager, "achievementData", data.ToArray()));

            AchievementsWindow window = window<AchievementsWindow>("Achievements", "AchievementsWindow");
            // The entry template is created and filled before being given to the window, and the
            // window itself is filled last.
            Scene.set(window, "achievementEntryGO", fillUI(uiPrefab<AchievementEntry>("Achievement Entry")));
            return fillUI(window);
        }

        private static CampaignFeedbackWindow campaignFeedbackWindow()
        {
            CampaignFeedbackWindow window = window<CampaignFeedbackWindow>("CampaignFeedbackWindow", "Feedback", "CampaignFeedbackWindow");
            Transform root = window.transform;
            // Difficulty and fun both span 0 to 4. With wholeNumbers on, each slider only takes 0,
            // 1, 2, 3 or 4, five steps, and each change is reported to its handler.
            Slider difficulty = slider("Difficulty", root, 0f, 4f, window.onDifficultyRatingChanged);
            // wholeNumbers is set after the slider is created, so the range from slider() stays 0
            // to 4 and only snapping changes.
            difficulty.wholeNumbers = true;
            Scene.set(window, "difficultySlider", difficulty);
            Scene.set(window, "difficultyLabel", label("Difficulty Label", root));
            Slider fun = slider("Fun", root, 0f, 4f, window.onFunRatingChanged);
            fun.wholeNumbers = true;
            Scene.set(window, "funSlider", fun);
            Scene.set(window, "funLabel", label("Fun Label", root));
            Scene.set(window, "commentInputField", Scene.ui<TMP_InputField>("Comment", root));
            return window;
        }

        private static GameOverMenu gameOverMenu()
        {
            RectTransform root = uiPrefab("GameOverMenu");
            // The CanvasGroup is added before the menu component and handed to it under
            // canvasGroup, so the menu gets this exact instance.
            CanvasGroup canvasGroup = root.gameObject.AddComponent<CanvasGroup>();
            GameOverMenu menu = root.gameObject.AddComponent<GameOverMenu>();
            Scene.set(menu, "canvasGroup", canvasGroup);
            Scene.set(menu, "gameOverText", label("Reason", root));
            button("Load", root, menu.onLoad);
            button("Quit", root, menu.onQuit);
            return menu;
        }

        /// <summary>
        /// Four tabs: park state (name, fee, open or closed), ratings, research statistics and
        /// goals. While building the rating tab, it also stores the rating entry template on ui.
        /// </summary>
        private static ParkInfoWindow parkInfoWindow(UIAssetManager ui)
        {
            ParkInfoWindow window = window<ParkInfoWindow>("ParkInfoWindow", "Park", "ParkInfoWindow");
            RectTransform tabs;
            RectTransform content;
            tabGroup(window, out tabs, out content);

            ParkStateTab state = tab<ParkStateTab>(tabs, content, "Park");
            Transform panel = state.transform;
            // The park name is reported to onNameChanged only when editing ends, not on every
            // keystroke.
            TMP_InputField nameInput = Scene.ui<TMP_InputField>("Name", panel);
            UnityEventTools.AddPersistentListener(nameInput.onEndEdit, state.onNameChanged);
            Scene.set(state, "nameInput", nameInput);
            UIUnitInputField entranceFee = moneyField("Entrance Fee", panel, state.onParkEntranceFeeChanged);
            // Relies on moneyField putting an InputFieldValidatorFloat on the same object.
            // Otherwise GetComponent returns null and this line throws. The validator's lower
            // bound is set to 0.
            entranceFee.GetComponent<InputFieldValidatorFloat>().minValue = 0f;
            Scene.set(state, "entranceFeeInput", entranceFee);
            // All three state toggles join one ToggleGroup, so Unity keeps at most one of opened,
            // closed, and closed-sending-guests-home switched on.
            ToggleGroup stateGroup = Scene.ui<ToggleGroup>("State", panel);
            Scene.set(state, "openedToggle", toggle("Opened", stateGroup.transform, state.onChangeOpened, stateGroup));
            Scene.set(state, "closedToggle", toggle("Closed", stateGroup.transform, state.onChangeClosed, stateGroup));
            Scene.set(state, "closedSendGuestsHomeToggle", toggle("Closed Send Guests Home", stateGroup.transform, state.onChangeClosedSendGuestsHome, stateGroup));
            Scene.set(state, "statusText", label("Status", panel));
            Scene.set(state, "statusBackground", Scene.ui<Image>("Status Background", panel));
            Scene.set(state, "descriptionText", label("Description", panel));

            // the ratings the guests give the park, each as a bar with its value
            ParkRatingBarsUpdater ratings = tab<ParkRatingBarsUpdater>(tabs, content, "Rating");
            // For each of the nine ratings, a bar and a value label are set by composed field
            // names. For example, "hunger" fills hungerRatingBar with a slider named "hunger
            // Rating" and hungerRatingValueText with a label named "hunger Rating Value".
            foreach (string rating in new[] { "happiness", "tiredness", "hunger", "thirst", "experiences", "decoration", "prices", "cleanliness", "overall" })
            {
                Scene.set(ratings, rating + "RatingBar", slider(rating + " Rating", ratings.transform));
                Scene.set(ratings, rating + "RatingValueText", label(rating + " Rating Value", ratings.transform));
            }
            ratings.parkRatingParent = Scene.ui<RectTransform>("Recent Ratings", ratings.transform);
            // Assigned here rather than in uiAssetsManagement, which is why this method takes ui.
            ui.parkRatingGO = parkRatingEntry();

            // the statistics that research made available
            ParkStatsTab stats = tab<ParkStatsTab>(tabs, content, "Statistics");
            Scene.set(stats, "statsPanel", Scene.ui<RectTransform>("Stats", stats.transform));
            // The stats tab gets a template panel (header, content text and a line) that it copies
            // for each statistic shown.
            RectTransform statsPanel = uiPrefab("ParkStatsPanel");
            ParkStatsPanel statsPanelEntry = statsPanel.gameObject.AddComponent<ParkStatsPanel>();
            Scene.set(statsPanelEntry, "header", label("Header", statsPanel));
            Scene.set(statsPanelEntry, "content", label("Content", statsPanel));
            Scene.set(statsPanelEntry, "line", Scene.ui<RectTransform>("Line", statsPanel));
            Scene.set(stats, "parkStatsPanelGO", statsPanelEntry);

            ParkGoalsTab goals = tab<ParkGoalsTab>(tabs, content, "Goals", UITabSettings.TabTag.GOALS);
            panel = goals.transform;
            Scene.set(goals, "goalPanelGO", parkGoalPanel());
            Scene.set(goals, "infoContainer", Scene.ui<RectTransform>("Info", panel));
            Scene.set(goals, "statusText", label("Status", panel));
            Scene.set(goals, "timeRestraintText", label("Time Restraint", panel));
            Scene.set(goals, "statusSlider", slider("Status", panel));
            Scene.set(goals, "sliderColorPaletteGradient", paletteGradient());
            // Required and optional goals each have their own container, and each holds a child
            // named "Goals". The two are told apart by their parents, parkGoals and optionalGoals.
            RectTransform parkGoals = Scene.ui<RectTransform>("Park Goals", panel);
            Scene.set(goals, "parkGoalsContainer", parkGoals);
            Scene.set(goals, "goalsPanel", Scene.ui<RectTransform>("Goals", parkGoals));
            RectTransform optionalGoals = Scene.ui<RectTransform>("Optional Goals", panel);
            Scene.set(goals, "optionalGoalsContainer", optionalGoals);
            Scene.set(goals, "optionalGoalsText", label("Optional Goals Text", optionalGoals));
            Scene.set(goals, "optionalGoalsPanel", Scene.ui<RectTransform>("Goals", optionalGoals));
            return window;
        }

        // what a guest leaving the park thought of its prices and of what it had to offer
        private static ParkRatingEntry parkRatingEntry()
        {
            // entry.name takes a text label, so ParkRatingEntry must declare its own field called
            // name that hides Object.name, which is a string.
            RectTransform root = uiPrefab("ParkRatingEntry");
            ParkRatingEntry entry = root.gameObject.AddComponent<ParkRatingEntry>();
            entry.name = label("Name", root);
            entry.prices = Scene.ui<Image>("Prices", root);
            entry.experiences = Scene.ui<Image>("Experiences", root);
            return entry;
        }

        /// <summary>
        /// Creates a new ScriptableObject on every call, so each window or panel that asks gets its
        /// own gradient instance rather than a shared one.
        /// </summary>
        private static PaletteGradient paletteGradient()
        {
            PaletteGradient gradient = ScriptableObject.CreateInstance<PaletteGradient>();
            gradient.name = "Progress Gradient";
            return gradient;
        }

        /// <summary>
        /// A goal's row: label, image, progress text and bar, and its rewards. It has its own
        /// gradient to colour the progress.
        /// </summary>
        private static ParkGoalPanel parkGoalPanel()
        {
            RectTransform root = uiPrefab("ParkGoalPanel");
            ParkGoalPanel panel = root.gameObject.AddComponent<ParkGoalPanel>();
            Scene.set(panel, "label", label("Label", root));
            Scene.set(panel, "image", Scene.ui<Image>("Image", root));
            // The progress label is a child of the Progress display, while the progress slider
            // sits on the root beside it.
            RectTransform progress = Scene.ui<RectTransform>("Progress", root);
            Scene.set(panel, "progressDisplay", progress);
            Scene.set(panel, "progressLabel", label("Progress Label", progress));
            Scene.set(panel, "progressSlider", slider("Progress Slider", root));
            Scene.set(panel, "sliderColorPaletteGradient", paletteGradient());
            Scene.set(panel, "rewardsHeading", label("Rewards", root));
            Scene.set(panel, "rewardsPanel", Scene.ui<RectTransform>("Rewards Panel", root));
            return panel;
        }

        private static ParkFinanceWindow parkFinanceWindow()
        {
            ParkFinanceWindow window = window<ParkFinanceWindow>("ParkFinanceWindow", "Finances", "ParkFinanceWindow");
            RectTransform tabs;
            RectTransform content;
            tabGroup(window, out tabs, out content);

            // Three tabs: the monthly overview, loans and marketing.
            FinancesOverviewTab overview = tab<FinancesOverviewTab>(tabs, content, "Finances");
            overview.scrollRect = Scene.ui<ScrollRect>("Scroll View", overview.transform);
            overview.categoryColumn = Scene.ui<CategoryColumn>("Categories", overview.scrollRect.transform);
            overview.monthlyEntries = Scene.ui<RectTransform>("Months", overview.scrollRect.transform);
            // The explicit cast is needed because monthlyEntries is stored as a wider type. It
            // succeeds because the object was created as a RectTransform just above.
            overview.scrollRect.content = (RectTransform)overview.monthlyEntries;

            LoanTab loans = tab<LoanTab>(tabs, content, "Loans");
            // Transform.Find looks only among the direct children of tabs. It finds the loans
            // tab's button only if tab() named it "Loans", and returns null otherwise.
            Scene.set(window, "loansButton", tabs.Find("Loans"));
            // The loan list and the totals live inside Tab Content. The disabled text is a sibling
            // on the tab itself, outside that content.
            RectTransform loansContent = Scene.ui<RectTransform>("Tab Content", loans.transform);
            Scene.set(loans, "tabContent", loansContent);
            Scene.set(loans, "loansContent", Scene.ui<RectTransform>("Loans", loansContent));
            Scene.set(loans, "loanPlanEntryGO", loanPlanEntry());
            Scene.set(loans, "disabledText", label("Disabled", loans.transform));
            loans.activeLoansLabel = label("Active Loans", loansContent);
            loans.totalPaymentLabel = label("Total Payment", loansContent);

            CampaignTab campaigns = tab<CampaignTab>(tabs, content, "Marketing", UITabSettings.TabTag.CAMPAIGNS);
            Transform panel = campaigns.transform;
            // Each of the three dropdowns reports its selection to the campaign tab's handler of
            // the same purpose.
            campaigns.campaignDropdown = dropdown("Campaign", panel, campaigns.onCampaignSelected);
            campaigns.runtimeDropdown = dropdown("Runtime", panel, campaigns.onRuntimeSelected);
            campaigns.mediaDropdown = dropdown("Medium", panel, campaigns.onMediumSelected);
            campaigns.costsLabel = label("Costs", panel);
            campaigns.shopSelectButton = button("Select Shop", panel, campaigns.onStartSelectingShop);
            campaigns.attractionSelectButton = button("Select Attraction", panel, campaigns.onStartSelectingAttraction);
            campaigns.startButton = button("Start", panel, campaigns.onStart);
            // The tooltip goes on the start button's own object, so it belongs to that button.
            campaigns.tooltip = campaigns.startButton.gameObject.AddComponent<UITooltip>();
            campaigns.advertisingForLabel = label("Advertising For", panel);
            campaigns.runningCampaignsHolder = Scene.ui<RectTransform>("Running", panel);
            campaigns.endedCampaignsHolder = Scene.ui<RectTransform>("Ended", panel);
            return window;
        }

        // the month columns of the finances overview: a column of money balances for each group of transactions
        private static void financeColumns(UIAssetManager ui)
        {
            // Each template is a separate root from uiPrefab, with its parts created as its
            // children.
            RectTransform month = uiPrefab("FinancesMonthColumn");
            ui.financesMonthColumnGO = month.gameObject.AddComponent<FinancesMonthColumn>();
            ui.financesMonthColumnGO.monthText = label("Month", month);

            RectTransform balance = uiPrefab("MoneyBalanceEntry");
            balance.gameObject.AddComponent<VerticalLayoutGroup>();
            ui.moneyBalanceEntryGO = balance.gameObject.AddComponent<MoneyBalanceEntry>();
            ui.moneyBalanceEntryGO.overallText = label("Overall", balance);
            // overalImage is the field name as the game spells it.
            ui.moneyBalanceEntryGO.overalImage = Scene.ui<Image>("Overall Arrow", balance);
            ui.moneyBalanceEntryGO.details = Scene.ui<RectTransform>("Details", balance);
            // The line is created as a LayoutElement, but the field takes that object's
            // RectTransform, which GetComponent finds on the same object.
            ui.moneyBalanceEntryGO.line = Scene.ui<LayoutElement>("Line", balance).GetComponent<RectTransform>();

            RectTransform detail = uiPrefab("MoneyBalanceDetailsEntry");
            ui.moneyBalanceDetailsEntryGO = detail.gameObject.AddComponent<MoneyBalanceDetailsEntry>();
            ui.moneyBalanceDetailsEntryGO.moneyText = label("Money", detail);
            ui.moneyBalanceDetailsEntryGO.tooltip = detail.gameObject.AddComponent<UITooltip>();
            ui.moneyBalanceDetailsEntryGO.arrow = Scene.ui<Image>("Arrow", detail);

            RectTransform group = uiPrefab("CategoryColumnGroup");
            group.gameObject.AddComponent<VerticalLayoutGroup>();
            ui.categoryColumnGroupGO = group.gameObject.AddComponent<CategoryColumnGroup>();
            Scene.set(ui.categoryColumnGroupGO, "headerText", label("Header", group));
            // The category group's toggle is wired to toggleCategories on the very component
            // created just above, so each copy toggles its own categories.
            Scene.set(ui.categoryColumnGroupGO, "toggle", toggle("Toggle", group, ui.categoryColumnGroupGO.toggleCategories));
            Scene.set(ui.categoryColumnGroupGO, "toggleArrow", Scene.ui<Image>("Toggle Arrow", group));
            Scene.set(ui.categoryColumnGroupGO, "categories", Scene.ui<RectTransform>("Categories", group));

            RectTransform category = uiPrefab("CategoryColumnCategory");
            ui.categoryColumnCategoryGO = category.gameObject.AddComponent<CategoryColumnCategory>();
            ui.categoryColumnCategoryGO.text = label("Text", category);
        }

        /// <summary>
        /// A loan plan row: logo, name, amount, info, a take button, and a repay panel with an
        /// amount, its validator, info text and a repay button.
        /// </summary>
        private static LoanPlanEntry loanPlanEntry()
        {
            RectTransform root = uiPrefab("LoanPlanEntry");
            LoanPlanEntry entry = root.gameObject.AddComponent<LoanPlanEntry>();
            Scene.set(entry, "bankLogo", Scene.ui<Image>("Logo", root));
            Scene.set(entry, "nameLabel", label("Name", root));
            Scene.set(entry, "amountLabel", label("Amount", root));
            Scene.set(entry, "infoLabel", label("Info", root));
            // The take button is created without a handler and reaches the entry only as
            // takeButton. Repay, further down, is wired to entry.repay.
            Scene.set(entry, "takeButton", button("Take", root));
            RectTransform repay = Scene.ui<RectTransform>("Repay Panel", root);
            Scene.set(entry, "repayPanel", repay);
            UIUnitInputField repayAmount = numberField("Repay Amount", repay);
            // Relies on numberField putting a TMP_InputField and an InputFieldValidatorInteger on
            // the field's object. Each change of the amount goes to onRepayAmountChanged, and the
            // validator is stored for the entry.
            UnityEventTools.AddPersistentListener(repayAmount.GetComponent<TMP_InputField>().onValueChanged, entry.onRepayAmountChanged);
            Scene.set(entry, "repayAmountInput", repayAmount);
            Scene.set(entry, "repayAmountValidator", repayAmount.GetComponent<InputFieldValidatorInteger>());
            Scene.set(entry, "repayInfoLabel", label("Repay Info", repay));
            button("Repay", repay, entry.repay);
            return entry;
        }

        /// <summary>
        /// A running or ended campaign: its name and its remaining time as text and as a bar.
        /// </summary>
        private static CampaignEntry campaignEntry()
        {
            RectTransform root = uiPrefab("CampaignEntry");
            CampaignEntry entry = root.gameObject.AddComponent<CampaignEntry>();
            entry.campaignText = label("Campaign", root);
            entry.timeLeftText = label("Time Left", root);
            entry.timeLeftSlider = slider("Time Left Slider", root);
            return entry;
        }

        /// <summary>
        /// Two tabs: research teams, and market research, which is built from the game's internal
        /// types.
        /// </summary>
        private static ResearchWindow researchWindow()
        {
            ResearchWindow window = window<ResearchWindow>("ResearchWindow", "Research", "ResearchWindow");
            RectTransform tabs;
            RectTransform content;
            tabGroup(window, out tabs, out content);

            ResearchTab research = tab<ResearchTab>(tabs, content, "Research", UITabSettings.TabTag.RESEARCH);
            RectTransform main = Scene.ui<RectTransform>("Main", research.transform);
            Scene.set(research, "mainTabContent", main);
            Scene.set(research, "content", Scene.ui<RectTransform>("Teams", main));
            Scene.set(research, "hireButton", button("Hire", main, research.clickAddTeam));
            Scene.set(research, "disabledText", label("Disabled", research.transform));
            Scene.set(research, "researchTeamEntryGO", researchTeamEntry());

            // the market research tab and its graphs are internal to the game
            Component market = tab<RectTransform>(tabs, content, "Market Research", UITabSettings.TabTag.MARKET_RESEARCH).gameObject.AddComponent(internalType("Parkitect.UI.MarketResearchTab"));
            // Because market's type is only known at run time, every field is set by a name string
            // and every handler is looked up by name. A renamed member fails only when this runs,
            // not when the code compiles.
            Transform panel = market.transform;
            // handler builds a UnityAction<int> from market's method named onRuntimeSelected,
            // matching the dropdown's int value.
            Scene.set(market, "runtimeDropdown", dropdown("Runtime", panel, handler<UnityEngine.Events.UnityAction<int>>(market, "onRuntimeSelected")));
            Scene.set(market, "reachLabel", label("Reach", panel));
            Scene.set(market, "costsLabel", label("Costs", panel));
            Scene.set(market, "nextResultsInSlider", slider("Next Results In", panel));
            Scene.set(market, "nextResultsInLabel", label("Next Results In Label", panel));
            Button start = button("Start", panel, handler<UnityEngine.Events.UnityAction>(market, "onStart"));
            Scene.set(market, "startButton", start);
            // GetComponentInChildren searches the button's object and its descendants, so it
            // returns the text the button created, or the first one found if there are several.
            Scene.set(market, "startButtonText", start.GetComponentInChildren<TextMeshProUGUI>());
            RectTransform results = Scene.ui<RectTransform>("Results", panel);
            Scene.set(market, "resultsPanel", results);
            Scene.set(market, "lastResearchLabel", label("Last Research", results));
            Scene.set(market, "populationLabel", label("Population", results));
            // For each of the eight graphs, an object of that name under Results gets a
            // GraphController and a WMG_Axis_Graph. For example, "hungerGraph" creates an object
            // named hungerGraph, sets its controller's graph, and stores the controller in
            // market's field hungerGraph.
            foreach (string graph in new[] { "satisfactionGraph", "pricesGraph", "intensityPreferenceGraph", "hungerGraph", "thirstGraph", "cleanlinessGraph", "decorationGraph", "vandalismGraph" })
            {
                Component graphController = Scene.ui<RectTransform>(graph, results).gameObject.AddComponent(internalType("Parkitect.UI.GraphController"));
                Scene.set(graphController, "graph", graphController.gameObject.AddComponent<WMG_Axis_Graph>());
                Scene.set(market, graph, graphController);
            }
            // The thoughts controller gets a template entry with a single Text label and the List
            // object to fill. No reference to the label is kept here.
            Component thoughts = Scene.ui<RectTransform>("Thoughts", results).gameObject.AddComponent(internalType("Parkitect.UI.ThoughtsController"));
            RectTransform thoughtEntry = uiPrefab("ThoughtEntry");
            label("Text", thoughtEntry);
            Scene.set(thoughts, "thoughtEntry", thoughtEntry.gameObject);
            Scene.set(thoughts, "thoughtsList", Scene.ui<RectTransform>("List", thoughts.transform).gameObject);
            Scene.set(market, "thoughtsController", thoughts);
            return window;
        }

        /// <summary>
        /// A research team's row: its state, a budget slider from 0 to 30 that reports to
        /// budgetChanged, an aim dropdown that reports to changeAim, and a fire button.
        /// </summary>
        private static ResearchTeamEntry researchTeamEntry()
        {
            RectTransform root = uiPrefab("ResearchTeamEntry");
            ResearchTeamEntry entry = root.gameObject.AddComponent<ResearchTeamEntry>();
            Scene.set(entry, "nameLabel", label("Name", root));
            Scene.set(entry, "statusLabel", label("Status", root));
            Scene.set(entry, "budgetLabel", label("Budget Label", root));
            Scene.set(entry, "currentResearchLabel", label("Current Research", root));
            Scene.set(entry, "progressSlider", slider("Progress", root));
            Scene.set(entry, "budgetSlider", slider("Budget", root, 0f, 30f, entry.budgetChanged));
            Scene.set(entry, "researchAimDropdown", dropdown("Aim", root, entry.changeAim));
            Scene.set(entry, "hiredSinceLabel", label("Hired Since", root));
            Scene.set(entry, "lastCompleted", label("Last Completed", root));
            Scene.set(entry, "fireButton", button("Fire", root, entry.fire));
            return entry;
        }
    }
}
