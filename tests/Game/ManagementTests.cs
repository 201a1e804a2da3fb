/*
 * Exercises the management side of the game through its own windows: each test starts a park with
 * StartPark, then sets fields, sliders, dropdowns and toggles found by their object names and
 * presses buttons by invoking their listeners. Frames, Seconds and the local parkSeconds move the
 * game on, and the asserts then read the park's state and the UI it refreshes. The tests that
 * raise Time.timeScale set it back to 1 before they assert. Most tests end with AssertNoErrors, so
 * an error the game logs along the way fails the test. guestsInPark and TestGoal give the tests
 * guests and a goal whose state the test sets itself.
 */
using System.Collections.Generic;
using System.Linq;
using Parkitect.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// G5 scenario editor, G6 goals, G20 finances and loans, G21 park management, G22 research, G23 campaigns,
// G24 achievements, G25 random events
public class ManagementTests : GameTest
{
    /// <summary>
    /// Searches the whole hierarchy under root by object name. A renamed or missing object fails
    /// here with its name and the root's, not later as a null reference. If the object is found but
    /// has no T, GetComponent returns null.
    /// </summary>
    private static T find<T>(Component root, string name) where T : Component
    {
        Transform found = root.transform.FindRecursive(name);
        Assert.True(found != null, name + " not found under " + root.name);
        return found.GetComponent<T>();
    }

    /// <summary>
    /// Calls the button's onClick listeners directly. This does not check interactable, so the
    /// tests read interactable separately when it matters.
    /// </summary>
    private static void click(Component root, string name)
    {
        find<Button>(root, name).onClick.Invoke();
    }

    // the menu bar toggle opens its window
    private static T openWindow<T>(string menuButton) where T : UIWindow
    {
        // Turning the menu bar toggle on fires its value-changed handler, and the two frames let
        // the window appear. FindObjectOfType returns null if no T exists by then.
        Toggle toggle = GameObject.Find("Management Menu").transform.Find(menuButton).GetComponent<Toggle>();
        toggle.isOn = true;
        Frames(2);
        return Object.FindObjectOfType<T>();
    }

    // a park goal that the test completes or makes impossible, to drive the goals controller as a real goal does
    private class TestGoal : ScenarioGoal
    {
        /// <summary>
        /// Public fields that the test flips between frames: completed drives isCompleted, progress
        /// and progressText, and possible drives canStillBeCompleted.
        /// </summary>
        public bool completed;
        public bool possible = true;
        public override string description { get { return "Test goal"; } }
        public override string editorName { get { return "Test"; } }
        public override bool isCompleted { get { return completed; } }
        public override bool canStillBeCompleted { get { return possible; } }
        public override string progressText { get { return completed ? "" : "0 of 1"; } }
        public override float progress { get { return completed ? 1f : 0f; } }
        /// <summary>
        /// The goal has no editor entries, because it is only used in a running park.
        /// </summary>
        public override void addEditorInstances(List<UIEntry<IEditable>> editorInstances) { }
    }

    // park time runs ten times as fast, as at the game's fastest speeds
    private static void parkSeconds(float seconds)
    {
        // Seconds(seconds / 10) at scale 10 adds up to the given park time. For example,
        // parkSeconds(250) runs Seconds(25) of frames, about 250 scaled seconds. The scale is set
        // back to 1 so later frames run at normal speed.
        Time.timeScale = 10f;
        Seconds(seconds / 10f);
        Time.timeScale = 1f;
    }

    [Fact]
    public void G5_ScenarioEditorGeneratesLandEditsGoalsAndSavesTheScenario()
    {
        StartPark(null, GameController.GameMode.SCENARIO_EDITOR);
        // The two frames let the editor's land generator window open on its own.
        Frames(2);
        LandGeneratorWindow generator = Object.FindObjectOfType<LandGeneratorWindow>();
        Assert.NotNull(generator);

        find<TMP_InputField>(generator, "Width").text = "60";
        find<TMP_InputField>(generator, "Length").text = "50";
        find<Slider>(generator, "Hills").value = 1f;
        find<Slider>(generator, "Water").value = 0.6f;
        // Next starts generation with the width, length, hills and water set above. The generator
        // reads the text and slider values as they are at this moment.
        click(generator, "Next");
        // Generation ends with a confirmation bubble, and the land is measured before it is
        // confirmed.
        RunUntil(() => Object.FindObjectOfType<ConfirmationBubble>() != null);
        Assert.Equal(60, Park.xSize);
        Assert.Equal(50, Park.zSize);
        // Checks that hills made the land uneven: at least one tile in column x = 30 has a first
        // corner height different from tile (0, 0).
        Assert.Contains(Enumerable.Range(0, 50).Select(z => Park.getTerrain(30, z).h[0]), h => h != Park.getTerrain(0, 0).h[0]);
        // Index i maps to tile (i % 60, i / 60), so all 3000 tiles are checked; for example, i =
        // 65 is tile (5, 1). Water 0.6 should leave at least one of them with water.
        Assert.Contains(Enumerable.Range(0, 60 * 50).Select(i => Park.getTerrain(i % 60, i / 60)), patch => patch.hasWater());
        Object.FindObjectOfType<ConfirmationBubble>().confirm();
        Frames(5);
        // Unity's == is true for a destroyed object, so this checks that confirming closed the
        // window.
        Assert.True(generator == null);

        // the land window's tool buys a tile put up for sale, with no price tag in the editor
        LandPatch land = Park.getTerrain(30, 25);
        land.Ownership = LandPatch.OwnershipState.FOR_SALE;
        GameObject.Find("Building Menu").transform.Find("Land").GetComponent<Toggle>().isOn = true;
        // The tool acts on clicks only after it is the active mouse tool, so the test waits for
        // that before clicking.
        RunUntil(() => GameController.Instance.isActiveMouseTool(Object.FindObjectOfType<LandOwnershipTools>()));
        // The terrain point over (30.5, 25.5) is the middle of tile (30, 25), the tile set for
        // sale above.
        ClickAt(Park.getTerrainPointAt(new Vector3(30.5f, 0f, 25.5f)));
        Assert.Equal(LandPatch.OwnershipState.OWNED, land.Ownership);
        AssertNoErrors();

        ScenarioEditorWindow editor = openWindow<ScenarioEditorWindow>("Scenario Editor");
        Assert.NotNull(editor);
        // The true argument finds the tab even while its object is inactive.
        GoalsEditorTab goalsTab = editor.GetComponentInChildren<GoalsEditorTab>(true);
        click(goalsTab, "Add Goal");
        Frames(2);
        GoalEditorPanel goalPanel = goalsTab.GetComponentInChildren<GoalEditorPanel>();
        click(goalPanel, "Add Reward");
        // Dropdown index 1 is the choice that the reloaded scenario reports as a timeRestraint of
        // 300.
        find<TMP_Dropdown>(goalsTab, "Time Restraint").value = 1;
        TMP_InputField coasterCount = find<TMP_InputField>(goalPanel, "Coaster Count");
        coasterCount.text = "2";
        // Setting text does not raise onEndEdit, and the panel applies the count only on that
        // event, so it is invoked by hand.
        coasterCount.onEndEdit.Invoke(coasterCount.text);
        // Single fails unless Add Goal created exactly one goal, and the cast fails unless it is a
        // coasters goal.
        CoastersGoal goal = (CoastersGoal)Park.scenario.goals.getGoals().Single();
        Assert.Equal(2, goal.coasterCount);
        TerrainGoalReward reward = (TerrainGoalReward)goal.rewards.Single();
        // Tiles 0 to 1 on both axes give the reward 2 × 2 = 4 land patches. The reloaded scenario
        // must keep all four.
        reward.terrain.add(0, 1, 0, 1, Park.canChangeOwnershipPatch);
        click(editor, "Research");
        editor.GetComponentsInChildren<ResearchRuleEntry>().Single(e => e.getObject().referenceName == "statTotalGuests").researchableToggle.isOn = true;

        string path = System.IO.Path.Combine(GameController.scenariosPath, "Test.scenario");
        GameController.Instance.saveGame(path, true);
        AssertNoErrors();

        // Loading the saved file in normal mode checks that the size, time restraint, goal, reward
        // and research rule written by the editor all survive saving.
        StartPark(path, GameController.GameMode.NORMAL);
        Assert.Equal(60, Park.xSize);
        Assert.Equal(300, Park.scenario.goals.timeRestraint);
        CoastersGoal loaded = (CoastersGoal)Park.scenario.goals.getGoals().Single();
        Assert.Equal(2, loaded.coasterCount);
        Assert.False(loaded.isCompleted);
        Assert.Equal("0 of 2 coasters", loaded.progressText);
        Assert.Equal(4, ((TerrainGoalReward)Park.scenario.goals.getGoals().Single().rewards.Single()).terrain.getLandPatches().Count);
        Assert.True(Park.scenario.research.isResearchable("statTotalGuests"));
        AssertNoErrors();
    }

    [Fact]
    public void G6_ParkGoalsHeldForTheTimeRestraintWinTheScenarioAndHandOutTheirRewards()
    {
        // a campaign scenario, as the campaign map (which lists them at boot) starts it
        SavegameManager.Campaign.updateCache();
        StartPark(System.IO.Path.Combine(GameController.builtInCampaignPath, "Sunny Meadow.scenario"), GameController.GameMode.NORMAL);
        // Each test empties HOME, so no campaign progress is left over from earlier runs.
        Assert.False(CampaignProgress.Instance.isScenarioCompleted(Park.scenario.guid));
        GoalsController goals = Park.scenario.goals;
        // the scenario's own goal set aside: a goal of the test's drives the controller
        goals.removeGoal(goals.getGoals().Single());
        TestGoal goal = new TestGoal();
        TerrainGoalReward land = new TerrainGoalReward();
        // setup is called before land is added to the reward's terrain.
        land.setup();
        land.terrain.add(0, 1, 0, 1, Park.canChangeOwnershipPatch);
        goal.addReward(land);
        goals.addGoal(goal);
        goals.timeRestraint = 300;
        LandPatch patch = Park.getTerrain(0, 0);
        // The tile starts unowned, so owning it later can only come from the reward.
        Assert.NotEqual(LandPatch.OwnershipState.OWNED, patch.Ownership);

        ParkInfoWindow window = openWindow<ParkInfoWindow>("Park");
        window.windowFrame.openTabByTag(UITabSettings.TabTag.GOALS);
        ParkGoalsTab goalsTab = window.GetComponentInChildren<ParkGoalsTab>();
        // The two seconds let the goals tab refresh its status text.
        Seconds(2);
        Assert.Equal(0f, goals.getProgress());
        Assert.StartsWith("Completed 0 out of 1", find<TextMeshProUGUI>(goalsTab, "Status").text);

        // A completed goal starts the hold, and the hold message shows. Making the goal incomplete
        // again hides the message.
        goal.completed = true;
        Seconds(2);
        Assert.True(UIMenuController.Instance.holdGoalsMessage.gameObject.activeSelf);
        goal.completed = false;
        Seconds(2);
        Assert.False(UIMenuController.Instance.holdGoalsMessage.gameObject.activeSelf);
        goal.completed = true;
        // The hold restarts here. After 250 of the 300 seconds the scenario is not won and the
        // reward is not handed out; another 60 seconds (310 in all) pass the restraint.
        parkSeconds(250);
        Assert.False(goals.hasWonScenario);
        Assert.NotEqual(LandPatch.OwnershipState.OWNED, patch.Ownership);
        parkSeconds(60);
        Assert.True(goals.hasWonScenario);
        Assert.True(goal.hasReceivedRewards);
        Assert.Equal(LandPatch.OwnershipState.OWNED, patch.Ownership);
        // Winning the scenario records it as fully completed in the campaign progress.
        Assert.True(CampaignProgress.Instance.isScenarioFullyCompleted(Park.scenario.guid));
        Seconds(2);
        Assert.Equal("You have completed all goals!", find<TextMeshProUGUI>(goalsTab, "Status").text);

        // the player's feedback on the scenario, with how it went
        GameObject.Find("Management Menu").transform.Find("Feedback").GetComponent<Button>().onClick.Invoke();
        CampaignFeedbackWindow feedbackWindow = Object.FindObjectOfType<CampaignFeedbackWindow>();
        // The Fun slider is set before closing. Closing the window is what the test expects to
        // store the feedback and write its file.
        find<Slider>(feedbackWindow, "Fun").value = 4;
        feedbackWindow.windowFrame.close();
        Frames(2);
        CampaignFeedback.ScenarioFeedback feedback = CampaignFeedback.Instance.getFeedback(Park.scenario.guid);
        Assert.Equal(4, feedback.funRating);
        // finished is true because the scenario was won above.
        Assert.True(feedback.finished);
        Assert.True(System.IO.File.Exists(CampaignFeedback.campaignFeedbackFilePath));
        AssertNoErrors();
    }

    [Fact]
    public void G6_AGoalThatCantBeCompletedOrTwoMonthsInDebtEndTheGame()
    {
        StartPark(null, GameController.GameMode.NORMAL);
        // A goal that can no longer be completed ends the game within two seconds. The game-over
        // menu names the goal, and the time scale is 0, so the game stops.
        Park.scenario.goals.addGoal(new TestGoal { possible = false });
        Seconds(2);
        Assert.True(Park.isGameOver);
        Assert.NotNull(GameOverMenu.instance);
        Assert.Contains("Test goal", find<TextMeshProUGUI>(GameOverMenu.instance, "Reason").text);
        Assert.Equal(0f, Time.timeScale);

        // A second StartPark gives a new park, so the debt part starts from fresh money.
        StartPark(null, GameController.GameMode.NORMAL);
        BankruptcyWarning warning = UIMenuController.Instance.bankruptcyWarning;
        // After this spending the bankruptcy warning shows; the 10000 loan below brings the money
        // back far enough to hide it.
        Park.parkInfo.moneyTransaction(-30000f, MonthlyTransactions.Transaction.CONSTRUCTION);
        Seconds(2);
        Assert.True(warning.gameObject.activeSelf);
        Park.parkInfo.moneyTransaction(10000f, MonthlyTransactions.Transaction.LOAN);
        Seconds(2);
        Assert.False(warning.gameObject.activeSelf);
        Park.parkInfo.moneyTransaction(-10000f, MonthlyTransactions.Transaction.CONSTRUCTION);
        // The park is back in debt. At 590 park seconds the game is still running, and by 610 it
        // has ended; the test expects that span to cover two months in debt.
        parkSeconds(590);
        Assert.False(Park.isGameOver);
        parkSeconds(20);
        Assert.True(Park.isGameOver);
        Assert.True(GameOverMenu.instance != null);
        AssertNoErrors();
    }

    [Fact]
    public void G20_LoansAreTakenAndPaidBackWithTheirMonthlyInterestInTheTransactions()
    {
        StartPark(null, GameController.GameMode.NORMAL);
        ParkFinanceWindow window = openWindow<ParkFinanceWindow>("Finances");
        click(window, "Loans");
        LoanPlanEntry[] entries = window.GetComponentsInChildren<LoanPlanEntry>();
        // The loans tab offers four loan plans.
        Assert.Equal(4, entries.Length);
        float money = Park.parkInfo.money;
        click(entries[1], "Take");
        LoanPlan loan = entries[1].getObject();
        Assert.True(loan.isActive);
        Assert.Equal(money + loan.amount, Park.parkInfo.money);
        // After two loans the third cannot be taken, and the label reads 2/2.
        click(entries[0], "Take");
        Assert.False(find<Button>(entries[2], "Take").interactable);
        Assert.Equal("2/2", window.GetComponentInChildren<LoanTab>().activeLoansLabel.text);

        // The current month is kept before parkSeconds(310) closes it, so its sums can still be
        // read.
        MonthlyTransactions month = Park.parkInfo.getMonthlyTransactions().Last();
        parkSeconds(310);
        // the month is closed and the new one starts with the interest on what is left of the loans
        Assert.Equal(2, Park.parkInfo.getMonthlyTransactions().Count);
        // The closed month holds both loans, which the test expects to come to the second loan's
        // amount plus 5000 for the first.
        Assert.Equal(loan.amount + 5000f, month.getSum(MonthlyTransactions.Transaction.LOAN), 2);
        // Rearranged, this says money = 25000 + the closed month's profit + the new month's
        // profit.
        Assert.Equal(Park.parkInfo.money - month.getProfit() - 25000f, Park.parkInfo.getMonthlyTransactions().Last().getProfit(), 2);
        // The new month is charged each loan's interest on what is left: the second loan at its
        // own rate and 5000 × 0.01 for the first.
        Assert.Equal(-(loan.amount * loan.interest + 5000f * 0.01f), Park.parkInfo.getMonthlyTransactions().Last().getSum(MonthlyTransactions.Transaction.LOAN_FEES), 2);
        Assert.Equal(2, window.GetComponentInChildren<FinancesOverviewTab>(true).monthlyEntries.childCount);

        money = Park.parkInfo.money;
        find<TMP_InputField>(entries[1], "Repay Amount").text = "4000";
        click(entries[1], "Repay");
        // Repaying 4000 leaves 6000, so this loan was 10000. Repaying the other 6000 ends it, and
        // money falls by 10000 in all.
        Assert.Equal(6000f, loan.amountLeft);
        find<TMP_InputField>(entries[1], "Repay Amount").text = "6000";
        click(entries[1], "Repay");
        Assert.False(loan.isActive);
        Assert.Equal(money - 10000f, Park.parkInfo.money, 2);
        // Ending one loan frees a slot, so the third plan can be taken again.
        Assert.True(find<Button>(entries[2], "Take").interactable);
        AssertNoErrors();
    }

    [Fact]
    public void G21_TheParkWindowRenamesOpensAndClosesTheParkAndSetsItsEntranceFee()
    {
        StartPark(null, GameController.GameMode.NORMAL);
        ParkInfoWindow window = openWindow<ParkInfoWindow>("Park");
        ParkStateTab tab = window.GetComponentInChildren<ParkStateTab>();
        TMP_InputField name = find<TMP_InputField>(tab, "Name");
        name.text = "Coaster Kingdom";
        name.onEndEdit.Invoke(name.text);
        Assert.Equal("Coaster Kingdom", Park.parkName);
        Assert.StartsWith("Coaster Kingdom", window.windowFrame.titleText.text);
        TMP_InputField fee = find<TMP_InputField>(tab, "Entrance Fee");
        // A negative fee is stored as 0.
        fee.text = "-3";
        fee.onEndEdit.Invoke(fee.text);
        Assert.Equal(0f, Park.parkInfo.parkEntranceFee);
        fee.text = "12.5";
        fee.onEndEdit.Invoke(fee.text);
        Assert.Equal(12.5f, Park.parkInfo.parkEntranceFee);

        // A new park starts closed.
        Assert.True(Park.isClosed());
        find<Toggle>(tab, "Opened").isOn = true;
        Assert.True(Park.isOpen());
        Frames(2);
        Assert.Equal("Opened", find<TextMeshProUGUI>(tab, "Status").text);
        // the guests coming in pay the entrance fee
        guestsInPark(2);
        // Two guests each pay the 12.5 fee: 2 × 12.5 = 25.
        Assert.Equal(25f, Park.parkInfo.getMonthlyTransactions().Last().getSum(MonthlyTransactions.Transaction.PARK_ADMISSION));
        find<Toggle>(tab, "Closed Send Guests Home").isOn = true;
        Assert.True(Park.isClosedSendGuestsHome());
        // Choosing closed-and-send-guests-home turns the Opened toggle off.
        Assert.False(find<Toggle>(tab, "Opened").isOn);
        // the park's rating shows in its own tab
        click(window, "Rating");
        Assert.Equal(TextUtility.formatPercentage(Park.parkInfo.getOverallRating()), find<TextMeshProUGUI>(window, "overall Rating Value").text);
        AssertNoErrors();

        // a park in the scenario editor is never opened
        StartPark(null, GameController.GameMode.SCENARIO_EDITOR);
        tab = openWindow<ParkInfoWindow>("Park").GetComponentInChildren<ParkStateTab>();
        find<Toggle>(tab, "Opened").isOn = true;
        Frames(2);
        // In the scenario editor the toggle does not open the park.
        Assert.False(Park.isOpen());
    }

    [Fact]
    public void G22_AResearchTeamInACampaignParkResearchesItsRideOverTimeAndUnlocksIt()
    {
        // a campaign scenario, as the campaign map (which lists them at boot) starts it: its carousel is still to be researched
        SavegameManager.Campaign.updateCache();
        StartPark(System.IO.Path.Combine(GameController.builtInCampaignPath, "Sunny Meadow.scenario"), GameController.GameMode.NORMAL);
        ResearchController research = Park.scenario.research;
        Carousel carousel = AssetManager.Instance.getPrefab<Carousel>(Prefabs.Carousel);
        // At the start the carousel is researchable but not available to build.
        Assert.True(research.isResearchable(carousel.getResearchReferenceName()));
        Assert.False(carousel.isAvailable());

        ResearchWindow window = openWindow<ResearchWindow>("Research");
        click(window, "Hire");
        Frames(2);
        ResearchTeamEntry entry = window.GetComponentInChildren<ResearchTeamEntry>();
        ResearchTeam team = research.getTeams().Single();
        // The dropdown's value is an index into getCategories, so the calm ride category is looked
        // up by its position in that list.
        find<TMP_Dropdown>(entry, "Aim").value = research.getCategories().IndexOf(research.getCategory(ResearchCategoryType.CALM_RIDE));
        find<Slider>(entry, "Budget").value = 30;
        Assert.Equal(ResearchCategoryType.CALM_RIDE, team.categoryType);
        // The test expects a slider value of 30 to give the team ResearchTeam.BUDGET_MAX.
        Assert.Equal(ResearchTeam.BUDGET_MAX, team.getBudget());

        // After 120 park seconds the team is working on the carousel and is between 10% and 90%
        // done. After 360 more the carousel is unlocked, and the team moves to post research with
        // the carousel as its previous item.
        parkSeconds(120);
        Assert.Equal(ResearchTeam.State.IN_RESEARCH, team.getState());
        Assert.Equal(carousel.getResearchReferenceName(), team.researchItem.referenceName);
        Assert.InRange(team.getProgress(), 0.1f, 0.9f);
        parkSeconds(360);
        Assert.True(research.isUnlocked(carousel.getResearchReferenceName()));
        Assert.Equal(ResearchTeam.State.POST_RESEARCH, team.getState());
        Assert.Equal("Carousel", team.previousResearchItem.name);
        // the team's budget is paid week by week
        Assert.True(Park.parkInfo.getMonthlyTransactions().Last().getSum(MonthlyTransactions.Transaction.RESEARCH) < 0f);

        // the ride is offered in the attraction builder now
        GameObject.Find("Attractions").GetComponent<Toggle>().isOn = true;
        Frames(2);
        // The attraction builder lists the prefab itself once the carousel is unlocked.
        Assert.Contains(Object.FindObjectOfType<AttractionBuilderTab>().GetComponentsInChildren<AttractionBuilderEntry>(), e => e.item == carousel);

        // nothing is left to research: the team waits
        parkSeconds(130);
        Assert.Equal(ResearchTeam.State.NO_RESEARCH, team.getState());
        AssertNoErrors();
    }

    [Fact]
    public void G24_AchievementsProgressAndUnlockThroughTheGamesOwnTracking()
    {
        // the player's progress so far, as the game keeps it
        System.IO.File.WriteAllText(AchievementsTracker.achievementsFilePath,
            "{\"EARNED_X_MONEY\":{\"completed\":false,\"progress\":99995000.0},\"PAYBACK_X_LOANS\":{\"completed\":false,\"paidBackCount\":9}}\n");
        StartPark(null, GameController.GameMode.NORMAL);
        AbstractProgressableAchievement earnedMoney = (AbstractProgressableAchievement)AchievementsTracker.Instance.getAchievement("EARNED_X_MONEY");
        AbstractAchievement paybackLoans = (AbstractAchievement)AchievementsTracker.Instance.getAchievement("PAYBACK_X_LOANS");
        // Achievements are off in this park, yet the tracker still keeps and updates its own
        // progress.
        Assert.False(Park.achievementController.achievementsEnabled);
        Assert.False(earnedMoney.completed);
        Assert.Equal(0.99995f, earnedMoney.getUnlockProgress(), 5);

        // the options menu's achievements window lists every achievement, with the way to it so far
        Object.FindObjectOfType<OptionsMenuButton>().GetComponent<Button>().onClick.Invoke();
        click(OptionsMenu.instance, "Achievements");
        Frames(1);
        AchievementEntry[] entries = Object.FindObjectOfType<AchievementsWindow>().GetComponentsInChildren<AchievementEntry>(true);
        Assert.Equal(AchievementsTracker.Instance.achievements.Count, entries.Length);
        AchievementEntry earnedMoneyEntry = entries.Single(e => find<TextMeshProUGUI>(e, "nameText").text == "Earned X Money");
        Assert.Equal(0.99995f, find<Slider>(earnedMoneyEntry, "progressSlider").value, 5);
        // The icon's sprite name shows that the achievement is still locked.
        Assert.Equal("Earned X Money Locked", find<Image>(earnedMoneyEntry, "icon").sprite.name);
        // The loans achievement shows no progress slider.
        Assert.False(find<Slider>(entries.Single(e => find<TextMeshProUGUI>(e, "nameText").text == "Payback X Loans"), "progressSlider").gameObject.activeSelf);
        AssertNoErrors();

        LoanPlan loan = Park.loanController.loanPlans[0];
        // The test expects the loan's money to count as earned and cover the 5000 still missing.
        // Paying the loan back takes the count from 9 to 10, which completes the loans
        // achievement.
        loan.take();
        Assert.True(earnedMoney.completed);
        Assert.False(paybackLoans.completed);
        loan.pay(loan.amountLeft);
        Assert.True(paybackLoans.completed);
        // no platform to tell, nor to ask for the stats
        Assert.False(Park.achievementController.isUnlocked("EARNED_X_MONEY"));
        StatWindow stats = UIWindowsController.Instance.spawnWindowFromPrefab(ScriptableSingleton<UIAssetManager>.Instance.statWindowGO);
        StatEntry loanStat = stats.GetComponentsInChildren<StatEntry>().Single(e => find<TextMeshProUGUI>(e, "Key").text == "Loan taken");
        // The stat window's own column shows $0.00 for the loan taken above.
        Assert.Equal("$0.00", find<TextMeshProUGUI>(loanStat, "Yours").text);

        // a guest pays the entrance fee each month: six months in profit unlock the profit achievement
        AbstractAchievement profitMonths = (AbstractAchievement)AchievementsTracker.Instance.getAchievement("PROFIT_FOR_X_MONTHS");
        Park.setState(Park.State.OPENED);
        Time.timeScale = 30f;
        // Each pass lets one more guest pay the fee, then runs until the calendar month changes,
        // for at most 3000 frames at scale 30. The achievement is checked before each month, so it
        // may complete only after the sixth.
        for (int month = 0; month < 6; month++)
        {
            Assert.False(profitMonths.completed);
            int now = Calendar.getMonth();
            guestsInPark(1);
            RunUntil(() => Calendar.getMonth() != now, 3000);
        }
        Time.timeScale = 1f;
        Assert.True(profitMonths.completed);

        // Quitting saves the tracker's file. Spaces are removed before comparing, so the file's
        // JSON formatting does not matter.
        GameController.Instance.quitToCampaignMap();
        Frames(5);
        string saved = System.IO.File.ReadAllText(AchievementsTracker.achievementsFilePath);
        Assert.Contains("\"PAYBACK_X_LOANS\":{\"completed\":true,\"paidBackCount\":10", saved.Replace(" ", ""));
        AssertNoErrors();
    }

    [Fact]
    public void G23_AdvertisingCampaignsDrawMoreGuestsAndRaiseTheInterestInTheirShop()
    {
        StartPark(null, GameController.GameMode.NORMAL);
        // Set up the same way as Build: instantiated, placed, turned to face the path, then
        // initialized.
        ProductShop shop = Object.Instantiate(AssetManager.Instance.getPrefab<ProductShop>(Prefabs.BurgerStall));
        shop.transform.position = new Vector3(51.5f, Park.defaultLandHeight, 9.5f);
        shop.transform.forward = Vector3.left;
        shop.Initialize();
        // Two seconds give the park's guest limit time to settle before it serves as the baseline.
        Seconds(2);
        int attractedGuests = Park.maxGuestCount;

        ParkFinanceWindow window = openWindow<ParkFinanceWindow>("Finances");
        window.windowFrame.openTabByTag(UITabSettings.TabTag.CAMPAIGNS);
        CampaignTab tab = window.GetComponentInChildren<CampaignTab>();
        // Campaign index 2 is the park campaign, as the check on advertisable below confirms. The
        // medium is found by its TV value, not by a fixed index.
        tab.campaignDropdown.value = 2;
        tab.mediaDropdown.value = AdvertisingCampaign.humanReadableMedia.FindIndex(m => m.Value == AdvertisingCampaign.Medium.TV);
        tab.runtimeDropdown.value = 0;
        Assert.True(tab.startButton.interactable);
        float money = Park.parkInfo.money;
        tab.startButton.onClick.Invoke();
        AdvertisingCampaign parkCampaign = (AdvertisingCampaign)Park.campaignRunner.runningCampaigns.Single();
        Assert.Same(Park, parkCampaign.advertisable);
        // Starting the campaign takes its cost from the money at once.
        Assert.Equal(money - parkCampaign.getCost(), Park.parkInfo.money);
        Assert.Equal(1, tab.runningCampaignsHolder.childCount);
        Seconds(2);
        Assert.True(Park.maxGuestCount > attractedGuests);

        // a campaign for the shop picked on the map raises the guests' interest in it
        Guest guest = guestsInPark(4)[0];
        guest.Hunger = 0.6f;
        float interest = shop.gaugeInterest(guest);
        // A new object of the same type as the runner's second listed campaign, aimed at the shop
        // instead of the park.
        AdvertisingCampaign shopCampaign = (AdvertisingCampaign)System.Activator.CreateInstance(Park.campaignRunner.advertisingCampaigns[1].GetType());
        shopCampaign.setAdvertisable(shop);
        shopCampaign.setMedium(AdvertisingCampaign.Medium.TV);
        shopCampaign.setRunTime(shopCampaign.getRuntimes()[0]);
        Assert.True(Park.campaignRunner.startCampaign(shopCampaign));
        // The interest measured before the campaign started is compared with the interest now.
        Assert.True(shop.gaugeInterest(guest) > interest);

        // a market research asks the guests what they think of the park
        ResearchWindow research = openWindow<ResearchWindow>("Research");
        click(research, "Market Research");
        click(research, "Start");
        // The market research makes three running campaigns. Its Start button stays disabled while
        // it runs.
        Assert.Equal(3, Park.campaignRunner.runningCampaigns.Count);
        Button researchStart = find<Button>(research, "Start");
        Assert.False(researchStart.interactable);
        // Switching tabs away from market research before time passes sets up the reopened tab
        // checked at the end.
        research.windowFrame.openTabByTag(UITabSettings.TabTag.RESEARCH);

        // once over, the campaigns end and their effects go
        parkSeconds(910);
        Assert.Equal(1, Park.lastMarketResearchResults.population);
        click(research, "Market Research");
        Assert.True(find<RectTransform>(research, "Results").gameObject.activeSelf);
        Assert.Empty(Park.campaignRunner.runningCampaigns);
        Assert.Equal(3, Park.campaignRunner.endedCampaigns.Count());
        Assert.Equal(1f, Park.getExtraCampaignInterestMultiplier(shop));
        Assert.Equal(attractedGuests, Park.maxGuestCount);
        // The campaign tab lists two of the three ended campaigns.
        Assert.Equal(2, tab.endedCampaignsHolder.childCount);

        // the research ended while its tab was closed: reopened, the tab starts a new one
        Assert.True(researchStart.interactable);
        click(research, "Start");
        Assert.IsType<MarketResearchCampaign>(Park.campaignRunner.runningCampaigns.Single());
        AssertNoErrors();
    }

    // guests that come into the open park (they pay the entrance fee as they step on its land)
    private static List<Guest> guestsInPark(int count)
    {
        // Guest i is set at x = 40.5 + i on row z = 50.5; for example, three guests stand at 40.5,
        // 41.5 and 42.5. Five frames let them register in the park. They are returned in spawn
        // order.
        List<Guest> guests = new List<Guest>();
        for (int i = 0; i < count; i++)
        {
            Guest guest = Park.spawnGuest();
            guest.setPosition(new Vector3(40.5f + i, Park.defaultLandHeight, 50.5f));
            guests.Add(guest);
        }
        Frames(5);
        return guests;
    }

    [Fact]
    public void G25_RandomEventsFireFromTheirManagerAndChangeThePark()
    {
        StartPark(null, GameController.GameMode.NORMAL);
        Park.setState(Park.State.OPENED);
        // Nine guests give the random event manager a park with people in it.
        List<Guest> guests = guestsInPark(9);
        Assert.Equal(9, Park.getGuestCount());
        RandomEventManager events = Park.randomEventManager;
        Assert.Contains(events.sicknessSpreadEvent, events.getRandomEvents());
        // The wait ends when a park event is active or when any guest has become a vandal.
        System.Func<bool> fired = () => events.isParkEventActive() || guests.Any(g => g.isVandal);

        Time.timeScale = 30f;
        RunUntil(fired, 3000);
        int vandals = guests.Count(g => g.isVandal); // a wave of one ends at the next tick
        Frames(3);
        Time.timeScale = 1f;
        // Exactly one of the three outcomes is checked. A boost of 1 or 2 accounts for the whole
        // guest limit, and a decline is 1 or 2. Otherwise the event was a vandal wave, which only
        // comes after 900 park seconds.
        if (events.parkBoostEvent.isActive)
        {
            Assert.InRange(events.parkBoostEvent.increase, 1, 2);
            Assert.Equal(events.parkBoostEvent.increase, Park.maxGuestCount);
        }
        else if (events.parkDeclineEvent.isActive)
        {
            Assert.InRange(events.parkDeclineEvent.decrease, 1, 2);
        }
        else
        {
            Assert.True(ParkInfo.ParkTime > 900);
            Assert.InRange(vandals, 1, 2);
        }

        // a burger stall on a path under the guests: their purchases make it dirty, and a dirty food stall may be struck
        // by food poisoning; the manager's food poisoning event poisons it
        BuildPath(40, 50, 59, 50);
        // The stall stands one tile north at z = 51.5, facing back onto the path.
        ProductShop stall = Build<ProductShop>(Prefabs.BurgerStall, new Vector3(45.5f, Park.defaultLandHeight, 51.5f), Vector3.back);
        Park.settings.resourcesEnabled = false;
        FoodPoisoningEvent poisoning = events.foodPoisoningEvent;
        // A clean stall cannot be poisoned yet.
        Assert.False(poisoning.canTrigger());
        guests.AddRange(guestsInPark(20));
        guests.ForEach(g => g.Hunger = 0.9f);
        Time.timeScale = 30f;
        // Runs at scale 30, for at most 6000 frames, until purchases raise dirtiness above 0.2.
        RunUntil(() => stall.dirtiness > 0.2f, 6000);
        Time.timeScale = 1f;
        Assert.True(poisoning.triggerChance() > 0f);
        if (!stall.servesPoisonedFood) // unless the manager just drew it on its own
        {
            Assert.True(poisoning.canTrigger());
            events.trigger(poisoning);
        }
        Assert.True(stall.servesPoisonedFood);

        // the clean button of its window calls a hired janitor (set down on its path: the park has no entrance he'd come
        // in by), who cleans it and so ends the poisoning
        PeopleTests.Hire<Janitor>("Janitors", new Vector3(43.5f, Park.defaultLandHeight, 50.5f));
        ClickAt(stall.transform.position + Vector3.up);
        click(Object.FindObjectOfType<ShopInfoWindow>(), "Clean");
        Time.timeScale = 30f;
        // Waits for the stall to be clean, then checks that the poisoning ended with it and that
        // the event may stop.
        RunUntil(() => stall.isClean(), 3000);
        Time.timeScale = 1f;
        Assert.False(stall.servesPoisonedFood);
        Assert.True(poisoning.mayStop());
        AssertNoErrors();
    }
}
