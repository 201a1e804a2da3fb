using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// G18 guests, G19 staff, G14 shops and products, G15 supply logistics
public class PeopleTests : GameTest
{
    // The burger stall beside the path in the park, its counter facing the path.
    private ProductShop BuildShop()
    {
        return Build<ProductShop>(Prefabs.BurgerStall, new Vector3(51.5f, Park.defaultLandHeight, 9.5f), Vector3.left);
    }

    // Opens the shop builder from its menu button, picks the shop and clicks at the position, as the player does.
    private static ProductShop BuildShopWithBuilder(Prefabs prefab, Vector3 position)
    {
        GameObject.Find("Shops").GetComponent<Toggle>().isOn = true;
        Frames(2);
        Parkitect.UI.ShopBuilderTab tab = Object.FindObjectOfType<Parkitect.UI.ShopBuilderTab>();
        // Exactly one entry must offer this prefab.
        tab.GetComponentsInChildren<Parkitect.UI.ShopBuilderEntry>().Single(e => e.item == AssetManager.Instance.getPrefab(prefab)).button.onClick.Invoke();
        ClickAt(position);
        // Single assumes each test builds at most one shop of a prefab.
        return Park.getShops().OfType<ProductShop>().Single(s => s.getPrefabType() == prefab);
    }

    private static bool Thought(Person person, string text) => person.thoughts.Any(t => t.text.Contains(text));

    // Opens a tab of a window by its tab button, as the player clicks it.
    private static void OpenTab(Component window, string tab)
    {
        // Only buttons whose parent is "Tabs" are taken, so a same-named button elsewhere in the
        // window is not clicked; inactive ones are searched too.
        window.GetComponentsInChildren<Button>(true).First(b => b.name == tab && b.transform.parent.name == "Tabs").onClick.Invoke();
        Frames(1);
    }

    // Clicks a person (the game stands still meanwhile) and answers the window that opened.
    private static T ClickPerson<T>(Person person) where T : Component
    {
        // The speed in force is read from Time.timeScale and put back afterwards, so callers
        // running at 3× go on at 3×.
        float speed = Time.timeScale;
        // Stopped, the person cannot walk out from under the click.
        GameController.Instance.setGameSpeed(0f);
        ClickAt(person.currentPosition + Vector3.up * 0.3f);
        GameController.Instance.setGameSpeed(speed);
        return Object.FindObjectOfType<T>();
    }

    /// <summary>
    /// GetComponentsInChildren skips inactive objects here, so text on a hidden tab never matches;
    /// the tab is opened first. This is a substring match, unlike Named.
    /// </summary>
    private static bool Shows(Component window, string text) => window.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Any(t => t.text.Contains(text));

    [Fact]
    public void G18_GuestsArriveEnterPayBuyThinkAndGoHome()
    {
        StartPark(mode: GameController.GameMode.NORMAL);
        GameController.Instance.setGameSpeed(3f);
        Park.settings.resourcesEnabled = false;
        BuildEntrance();
        ProductShop shop = BuildShop();
        float parkMoney = Park.parkInfo.money;
        Park.setState(Park.State.OPENED);

        // guests arrive at the spawn on their own, walk to the entrance and pay the fee
        RunUntil(() => Park.getGuestCount() > 0, 3600);
        Guest guest = Park.getGuests()[0];
        Assert.Equal(Guest.VisitingState.IN_PARK, guest.visitingState);
        Assert.True(Thought(guest, "I'm the first guest!"));
        // The fee is added exactly once, compared to three decimals.
        Assert.Equal(parkMoney + Park.parkInfo.parkEntranceFee, Park.parkInfo.money, 3);
        Assert.True(guest.isInInventory<ParkTicket>());

        // a hungry guest heads for the shop and buys something to eat there
        float guestMoney = guest.Money;
        guest.Hunger = 0.8f;
        // (a first way there now and then ends short of the shop; the guest tries again once its cooldown is over)
        RunUntil(() => guest.getProductsBoughtCount() > 0, 18000);
        Product bought = guest.getFromInventoryFirst<ConsumableProduct>();
        Assert.NotNull(bought);
        Assert.Equal(shop, bought.boughtFrom);
        float price = ((ProductShopSettings)shop.getSettings()).getProductSettings(bought).price;
        Assert.Equal(guestMoney - price, guest.Money, 3);
        Assert.True(guest.experienceLog.getExperiences().Any(e => e is BoughtProductExperience));

        // clicked, the guest's window shows what it thought and what it carries
        Parkitect.UI.GuestInfoWindow window = ClickPerson<Parkitect.UI.GuestInfoWindow>(guest);
        OpenTab(window, "Thoughts");
        Assert.True(Shows(window, "I'm the first guest!"));
        OpenTab(window, "Inventory");
        Assert.Contains(window.GetComponentsInChildren<Parkitect.UI.PersonInventoryItemEntry>(), e => e.item == bought);
        Assert.True(Shows(window, TextUtility.formatMoney(guest.Money)));
        // renamed from its title bar
        window.windowFrame.leftButtonsContentHolderTransform.GetComponentInChildren<Button>().onClick.Invoke();
        Parkitect.UI.PersonRenameWindow rename = Object.FindObjectOfType<Parkitect.UI.PersonRenameWindow>();
        rename.GetComponentsInChildren<TMPro.TMP_InputField>().Single(f => f.name == "nicknameInput").text = "Speedy";
        rename.GetComponentsInChildren<Button>().Single(b => b.name == "Confirm").onClick.Invoke();
        Assert.Equal("Speedy", guest.nickname);

        // eating it stills the hunger
        float hunger = guest.Hunger;
        RunUntil(() => guest.FoodConsumed > 0, 7200);
        // The hunger must drop by more than 0.2, not just drop a little.
        Assert.True(guest.Hunger < hunger - 0.2f);

        // on paths strewn with trash the guest won't stay any longer, and heads out of the park
        for (int z = 5; z <= 12; z++)
            for (int i = 0; i < 4; i++)
                DropTrash(new Vector3(50.5f, Park.defaultLandHeight, z + 0.5f));
        RunUntil(() => Thought(guest, "I don't want to stay any longer in this filthy park!"), 7200);
        RunUntil(() => guest.longTermPlan is LeaveParkPlan, 7200);
        RunUntil(() => guest.visitingState == Guest.VisitingState.LEFT_PARK, 7200);

        // sent home, the guests walk back to the spawn and are gone
        Park.setState(Park.State.CLOSED_SEND_GUESTS_HOME);
        // guest == null relies on Unity's overloaded equality, which turns true once the guest's
        // object is destroyed even though this reference is still held; the same check is used for
        // the two guests turned back and for the swept trash.
        RunUntil(() => Park.getGuestCount() == 0 && guest == null, 7200);
        Assert.True(Park.parkInfo.guestsLeftCount > 0);
        AssertNoErrors();
    }

    [Fact]
    public void G18_ScenarioEditorPlacesTheEntranceAndTheGuestsSpawnAndSaves()
    {
        StartPark(mode: GameController.GameMode.SCENARIO_EDITOR);
        Frames(2);
        // The scenario editor starts with the land generator window open, and it is closed before
        // the builders are used.
        Object.FindObjectOfType<Parkitect.UI.LandGeneratorWindow>().windowFrame.close();
        Frames(2);

        // the park entrance (the utility buildings' list offers it in the scenario editor only) turns by itself to
        // stand across the border, its path outside; escape ends its builder
        ParkEntranceBuilding entrance = BuildUtilityBuilding<ParkEntranceBuilding>(Prefabs.ParkEntranceSmall, new Vector3(50.5f, Park.defaultLandHeight, 4f));
        // Escape must leave no mouse tool active.
        PressKey(KeyCode.Escape);
        Assert.Null(GameController.Instance.getActiveMouseTool());
        Assert.Same(entrance, Park.parkEntrances.Single());
        Assert.Equal(Vector3.back, entrance.transform.forward);
        // This is the tile just south of the entrance at z 4, its path outside.
        Path outside = (Path)Park.blockData.getBlock(new Vector3(50.5f, Park.defaultLandHeight, 3.5f));

        // the scenario editor window's spawn tab places a spawn on that path, not one beside it
        GameObject.Find("Management Menu").transform.Find("Scenario Editor").GetComponent<Toggle>().isOn = true;
        Frames(2);
        OpenTab(Object.FindObjectOfType<Parkitect.UI.ScenarioEditorWindow>(), "Spawns");
        // Clicked one tile to the side, on x 51.5, the spawn tool places nothing.
        ClickAt(new Vector3(51.5f, Park.defaultLandHeight, 3.5f));
        Assert.Empty(Park.getSpawns());
        ClickAt(outside.centerPosition);
        Assert.Equal(outside.tilePosition, Park.getSpawns().Single().tilePosition);

        // the options menu saves the scenario now; loaded, the park has them
        Object.FindObjectOfType<Parkitect.UI.OptionsMenuButton>().GetComponentsInChildren<Button>().Single(b => b.name == "Options").onClick.Invoke();
        Frames(2);
        Button save = Parkitect.UI.OptionsMenu.instance.saveButton;
        // In the scenario editor the save button must be usable.
        Assert.True(save.interactable);
        save.onClick.Invoke();
        Frames(2);
        Parkitect.UI.SaveGameWindow window = Object.FindObjectOfType<Parkitect.UI.SaveGameWindow>();
        window.GetComponentInChildren<TMPro.TMP_InputField>().text = "Entrance";
        window.GetComponentsInChildren<Button>().Single(b => b.name == "Save").onClick.Invoke();
        Frames(2);
        AssertNoErrors();
        // The file name is the one typed into the save window plus the scenario extension; it is
        // loaded as a normal park.
        StartPark(GameController.scenariosPath + "Entrance.scenario", GameController.GameMode.NORMAL);
        Assert.Single(Park.parkEntrances);
        Assert.Equal(outside.tilePosition, Park.getSpawns().Single().tilePosition);
        AssertNoErrors();
    }

    /// <summary>
    /// Expenses sum up negative, so the sign is flipped to give a positive amount spent. It covers
    /// every month on record, not only the current one.
    /// </summary>
    private static float Spent(MonthlyTransactions.Transaction type) =>
        -Park.parkInfo.getMonthlyTransactions().Sum(m => m.getSum(type));

    // Opens the staff window from its menu button (unless it is open) on one of its tabs, as the player clicks.
    private static Parkitect.UI.StaffManagementWindow StaffWindow(string tab)
    {
        Toggle staffButton = GameObject.Find("StaffButton").GetComponent<Toggle>();
        // The window may still be open from an earlier call; the toggle is only switched on when
        // it is off.
        if (!staffButton.isOn)
            staffButton.isOn = true;
        Frames(1);
        Parkitect.UI.StaffManagementWindow window = Object.FindObjectOfType<Parkitect.UI.StaffManagementWindow>();
        OpenTab(window, tab);
        return window;
    }

    // Hires one employee on the staff window's tab of the job, as the player clicks (and sets him down at a point, if
    // given).
    internal static T Hire<T>(string tab, Vector3? setDownAt = null) where T : Employee
    {
        Parkitect.UI.StaffManagementWindow window = StaffWindow(tab);
        // Counting before and after makes sure exactly one employee of this job was added.
        int count = Park.getEmployees().OfType<T>().Count();
        window.GetComponentsInChildren<Button>().First(b => b.name == "Hire").onClick.Invoke();
        Frames(1);
        Assert.Equal(count + 1, Park.getEmployees().OfType<T>().Count());
        // the new employee hangs at the pick-up tool; cancelling it drops him where he came in
        PersonPickUpTool tool = Object.FindObjectOfType<PersonPickUpTool>();
        // IsType fails if the tool holds nobody or someone of another job, and otherwise returns
        // him as T.
        T hired = Assert.IsType<T>(tool.pickedUpPerson);
        if (setDownAt.HasValue)
            ClickAt(setDownAt.Value);
        else
            GameController.Instance.removeMouseTool(tool);
        Frames(1);
        return hired;
    }

    private static Trash DropTrash(Vector3 position)
    {
        Trash trash = Object.Instantiate(AssetManager.Instance.getPrefab<Trash>(Prefabs.FriesTrash));
        trash.Initialize();
        trash.drop(position);
        return trash;
    }

    [Fact]
    public void G18_GuestsTurnBackWhenTheyCantOrWontPayTheFee()
    {
        StartPark(mode: GameController.GameMode.NORMAL);
        GameController.Instance.setGameSpeed(3f);
        BuildEntrance(Prefabs.ParkEntrance);
        // This entrance has three tiles guests come in through.
        Assert.Equal(3, Park.parkEntrances[0].getPathTiles().OfType<GuestEntrance>().Count());
        Park.setState(Park.State.OPENED);
        // The fee is 40, so 20 is too little while 100 is enough. The second guest turns back by
        // choice, not for lack of money.
        Park.parkInfo.parkEntranceFee = 40f;
        float money = Park.parkInfo.money;
        Guest broke = Park.spawnGuest();
        broke.Money = 20f;
        Guest stingy = Park.spawnGuest();
        stingy.Money = 100f;
        RunUntil(() => broke.visitingState == Guest.VisitingState.LEFT_PARK && stingy.visitingState == Guest.VisitingState.LEFT_PARK, 3600);
        Assert.True(Thought(broke, "I can't afford the park entrance fee!"));
        Assert.True(Thought(stingy, "I'm not paying that much park entrance fee!"));
        Assert.Equal(0, Park.getGuestCount());
        // The money stays exactly as it was, because no fee was taken from either guest.
        Assert.Equal(money, Park.parkInfo.money);
        // Both guests count as customers missed this month.
        Assert.Equal(2, Park.parkInfo.customersMissedCurrentMonth);
        // they go back to where they came from and are gone
        RunUntil(() => broke == null && stingy == null, 3600);
        AssertNoErrors();
    }

    // Opens the shop's window with a click on the shop, keeps only the product in its product selection and types
    // the price into the product's price field; answers the price field's text after the game checked it.
    private static string ChooseProductAndPrice(ProductShop shop, string product, string price)
    {
        // The click aims above the building's position so it lands on the building.
        ClickAt(shop.transform.position + Vector3.up);
        Parkitect.UI.ShopInfoWindow window = Object.FindObjectOfType<Parkitect.UI.ShopInfoWindow>();
        ClickButton(window, "Products");
        Frames(1);
        ClickButton(window, "Select Products");
        Frames(1);
        Parkitect.UI.ProductSelectWindow select = Object.FindObjectOfType<Parkitect.UI.ProductSelectWindow>();
        foreach (Parkitect.UI.ProductSelectEntry entry in select.GetComponentsInChildren<Parkitect.UI.ProductSelectEntry>())
            entry.GetComponentInChildren<Toggle>().isOn = Named(entry, product);
        Frames(1);
        TMPro.TMP_InputField priceField = window.GetComponentsInChildren<Parkitect.UI.ShopProductInfoEntry>().Single(e => Named(e, product))
            .GetComponentsInChildren<TMPro.TMP_InputField>().Single(f => f.name == "Price");
        priceField.text = price;
        // Setting the text alone does not end the edit. onEndEdit is where the game checks the
        // price and rewrites the field, so "3.5" comes back as "3.50" and "45" as "20.00".
        priceField.onEndEdit.Invoke(priceField.text);
        Frames(1);
        select.windowFrame.close();
        window.windowFrame.close();
        Frames(1);
        // The field still holds the text the game wrote back after its window is closed.
        return priceField.text;
    }

    /// <summary>
    /// This needs an exact match, so an entry whose name only contains the product's name is not
    /// taken for it.
    /// </summary>
    private static bool Named(Component entry, string name) => entry.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Any(t => t.text == name);

    private static void ClickButton(Component window, string button) =>
        window.GetComponentsInChildren<Button>().First(b => b.name == button).onClick.Invoke();

    private static float Price(ProductShop shop, Product product) => ((ProductShopSettings)shop.getSettings()).getProductSettings(product).price;

    [Fact]
    public void G14_ShopsOfTwoKindsSellTheChosenProductAtTheTypedPrice()
    {
        StartPark(mode: GameController.GameMode.NORMAL, settings: new ParkSettings { researchEnabled = false });
        GameController.Instance.setGameSpeed(3f);
        Park.settings.resourcesEnabled = false;
        BuildEntrance();
        ProductShop burgers = BuildShopWithBuilder(Prefabs.BurgerStall, new Vector3(51.5f, Park.defaultLandHeight, 9.5f));
        // The drink stall stands on the other side of the path from the burger stall.
        ProductShop drinks = BuildShopWithBuilder(Prefabs.SoftDrinkStall, new Vector3(49.5f, Park.defaultLandHeight, 10.5f));

        // in each shop's window one product is kept and its price typed
        Assert.Equal("3.50", ChooseProductAndPrice(burgers, "Hamburger", "3.5"));
        Assert.Equal("Hamburger", burgers.selectedProducts.Single().getName());
        // 3.5 is exact as a float, so an exact comparison holds.
        Assert.Equal(3.5f, Price(burgers, burgers.selectedProducts[0]));
        Assert.Equal("1.80", ChooseProductAndPrice(drinks, "Iced Tea", "1.8"));
        Assert.Equal("Iced Tea", drinks.selectedProducts.Single().getName());

        // the guests buy them at those prices
        Park.setState(Park.State.OPENED);
        RunUntil(() => Park.getGuestCount() > 0, 3600);
        Guest guest = Park.getGuests()[0];
        float money = guest.Money;
        guest.Hunger = 0.8f;
        RunUntil(() => guest.getProductsBoughtCount() > 0, 18000);
        Assert.Equal(burgers, guest.getFromInventoryFirst<ConsumableProduct>().boughtFrom);
        Assert.Equal(money - 3.5f, guest.Money, 3);
        // The money is read again after the burger, so only the drink's price is compared next.
        RunUntil(() => guest.FoodConsumed > 0, 7200);
        money = guest.Money;
        guest.Thirst = 0.8f;
        RunUntil(() => guest.getProductsBoughtCount() > 1, 18000);
        Assert.Equal("Iced Tea", guest.getFromInventoryFirst<ConsumableProduct>().getName());
        Assert.Equal(money - 1.8f, guest.Money, 3);
        AssertNoErrors();
    }

    [Fact]
    public void G14_GuestsRefuseOverpricedProducts()
    {
        StartPark(mode: GameController.GameMode.NORMAL);
        GameController.Instance.setGameSpeed(3f);
        Park.settings.resourcesEnabled = false;
        BuildEntrance();
        ProductShop shop = BuildShop();
        // a price above the highest the price field takes is cut down to it
        Assert.Equal("20.00", ChooseProductAndPrice(shop, "Hamburger", "45"));
        // The stored price is the clamped value, not the typed one.
        Assert.Equal(20f, Price(shop, shop.selectedProducts.Single()));
        Park.setState(Park.State.OPENED);
        RunUntil(() => Park.getGuestCount() > 0, 3600);
        Guest guest = Park.getGuests()[0];
        float money = guest.Money;
        guest.Hunger = 0.8f;
        // refused for the price (every guest has more money than that; the thought comes only when the product chosen
        // interests the guest)
        RunUntil(() => shop.missedCustomersCurrentMonthCount + shop.missedCustomersLastMonthCount > 0, 18000);
        Assert.Equal(0, shop.customersCount);
        Assert.Equal(money, guest.Money);
        // No guest ran short of money, so the refusal came from the price alone.
        Assert.DoesNotContain(Park.getGuests(), g => g.neededMoreMoneyTimes > 0);
        AssertNoErrors();
    }

    // A vandal who takes a bite of his fries while he smashes a lamp still smashes it and goes on; a mechanic repairs it.
    [Fact]
    public void G18_AVandalBitingHisFriesMidSmashGoesOnAndTheMechanicRepairsTheLamp()
    {
        StartPark(mode: GameController.GameMode.NORMAL);
        BuildEntrance();
        // a lamp on each path he passes on his way out, as a vandal smashes on three tiles in four
        GameObject.Find("Scenery").GetComponent<Toggle>().isOn = true;
        Frames(1);
        Parkitect.UI.UITabGroup tabs = Object.FindObjectOfType<Parkitect.UI.UITabGroup>();
        tabs.openTab(1);
        Frames(1);
        tabs.GetComponentsInChildren<Parkitect.UI.DecoBuilderEntry>().Single(e => e.item == AssetManager.Instance.getPrefab(Prefabs.Lamp)).button.onClick.Invoke();
        for (int z = 6; z <= 11; z++)
            ClickAt(new Vector3(50.8f, Park.defaultLandHeight, z + 0.5f));
        // Only attachments set on a path count: one for each of the six clicks, z 6 to 11.
        PathAttachment[] lamps = Object.FindObjectsOfType<PathAttachment>().Where(a => a.path != null).ToArray();
        Assert.Equal(6, lamps.Length);
        // One press may not end every tool, so Escape is pressed until none is left.
        while (GameController.Instance.getActiveMouseTool() != null)
            PressKey(KeyCode.Escape);

        Park.setState(Park.State.OPENED);
        Guest guest = Park.spawnGuest();
        // He starts at z 12.5, the north end of the lamp row, so his way out passes all of them.
        guest.setPosition(new Vector3(50.5f, Park.defaultLandHeight, 12.5f));
        ConsumableProduct fries = AssetManager.Instance.instantiatePrefab<ConsumableProduct>(Prefabs.Fries);
        fries.Initialize();
        guest.addToInventory(fries);
        // Added to the inventory, the fries become what he is eating.
        Assert.Same(fries, guest.ConsumedItem);
        guest.setIsVandal(true);
        RunUntil(() => guest.animator.IsInState(Person.animationLayerIndexBase, Guest.animationSmash), 7200);
        // The bite is forced while the smash animation plays.
        fries.tick(guest, 10f); // his bite comes due: he eats as he swings
        // The short limit keeps the smash tied to the swing that was seen.
        RunUntil(() => lamps.Any(l => l.hasBeenVandalized), 600);
        // He may have left the park and been destroyed already, which also ends the wait.
        RunUntil(() => guest == null || !(guest.currentBehaviour is VandalizePathAttachmentBehaviour), 3600);

        Mechanic mechanic = Hire<Mechanic>("Mechanics");
        RunUntil(() => mechanic.pathAttachmentsRepaired > 0, 7200);
        AssertNoErrors();
    }

    [Fact]
    public void G19_HiredJanitorSweepsTheTrashAndIsPaid()
    {
        StartPark(mode: GameController.GameMode.NORMAL);
        GameController.Instance.setGameSpeed(3f);
        BuildEntrance();
        Janitor janitor = Hire<Janitor>("Janitors");
        // Hired without a place to set him down, he is dropped within 1.5 of the spawn.
        Assert.True(Vector3.Distance(Park.getSpawns()[0].centerPosition, janitor.currentPosition) < 1.5f);

        // clicked, the janitor's window shows his tasks; one switched off there is off for him
        Parkitect.UI.EmployeeInfoWindow window = ClickPerson<Parkitect.UI.EmployeeInfoWindow>(janitor);
        OpenTab(window, "Tasks");
        Toggle[] tasks = window.GetComponentInChildren<Parkitect.UI.TasksJanitorPanel>().GetComponentsInChildren<Toggle>();
        // The toggles come in this order, so tasks[2] is CleanShops.
        Assert.Equal(new[] { "SweepPaths", "EmptyTrashBins", "CleanShops" }, tasks.Select(t => t.name));
        Assert.All(tasks, t => Assert.True(t.isOn));
        // Switching one task off must leave the others on.
        tasks[2].isOn = false;
        Assert.False(janitor.taskCleanShops);
        Assert.True(janitor.taskSweepPaths);

        Path path = (Path)Park.blockData.getBlock(new Vector3(50.5f, 1f, 10.5f));
        // This is off the centre by (0.2, 0, 0.1) but still on the same tile.
        Trash trash = DropTrash(path.centerPosition + new Vector3(0.2f, 0f, 0.1f));
        Assert.True(path.isDirty());
        RunUntil(() => janitor.footpathsSwept > 0, 7200);
        // The counter rises before the path is clean and the trash destroyed, so the test lets
        // more frames pass before checking.
        Frames(60);
        Assert.False(path.isDirty());
        Assert.True(trash == null);
        // his sweep ends, and he goes on to the next dirty path
        Path other = (Path)Park.blockData.getBlock(new Vector3(50.5f, 1f, 6.5f));
        DropTrash(other.centerPosition);
        RunUntil(() => janitor.footpathsSwept > 1 && !other.isDirty(), 7200);

        // wages are paid at the end of the week
        RunUntil(() => Spent(MonthlyTransactions.Transaction.WAGES) > 0, 75 * 60);
        AssertNoErrors();
    }

    [Fact]
    public void G14_G15_ShopOrdersStockHaulerDeliversItGuestsUseItUp()
    {
        StartPark(mode: GameController.GameMode.NORMAL, settings: new ParkSettings { researchEnabled = false });
        GameController.Instance.setGameSpeed(3f);
        BuildEntrance();
        float money = Park.parkInfo.money;
        ProductShop shop = BuildShopWithBuilder(Prefabs.BurgerStall, new Vector3(51.5f, Park.defaultLandHeight, 9.5f));
        // A tolerance of 0.01 allows for float error in the builder's rotation.
        Assert.True(Vector3.Distance(Vector3.left, shop.transform.forward) < 0.01f);
        // Supplies are booked as negative sums, so subtracting them adds back what the shop's
        // first orders cost and leaves the build price alone: with 1000 before, a price of 200,
        // supplies of -30 and 770 after, 770 - (-30) = 800 = 1000 - 200.
        Assert.Equal(money - shop.price, Park.parkInfo.money - Park.parkInfo.getMonthlyTransactions().Sum(m => m.getSum(MonthlyTransactions.Transaction.SUPPLIES)), 2);
        // The builder closes itself after placing one shop.
        Assert.Null(Object.FindObjectOfType<Parkitect.UI.ShopBuilderTab>());
        Frames(2);

        // the new shop has no stock: it orders crates of its ingredients, which are bought and brought in at the spawn
        Assert.True(shop.isOutOfResources);
        Assert.NotEmpty(Park.getResourceDeliveries());
        Assert.True(Spent(MonthlyTransactions.Transaction.SUPPLIES) > 0);
        Assert.All(Park.getResourceDeliveries(), d => Assert.Equal(shop, d.deliverTo));

        // a hauler carries them to the shop
        Handyman hauler = Hire<Handyman>("Handymen");
        RunUntil(() => !shop.isOutOfResources, 7200);
        Assert.True(hauler.cratesDelivered > 0);
        // Every ingredient of every product is stocked up to at least one order.
        Assert.All(shop.products.SelectMany(p => p.ingredients), i => Assert.True(shop.stock.getAmount(i.resource) >= Global.SHOP_ORDER_AMOUNT));

        // every sale uses up the ingredients of the product
        Park.setState(Park.State.OPENED);
        RunUntil(() => Park.getGuestCount() > 0, 3600);
        Guest guest = Park.getGuests()[0];
        guest.Hunger = 0.8f;
        // The stock is summed before the sale, for comparison after it.
        float total = shop.stock.resourceNameContentAssoc.Values.Sum();
        RunUntil(() => shop.customersCount > 0, 7200);
        Product bought = Park.getGuests().SelectMany(g => g.getFromInventory<ConsumableProduct>()).Single(p => p.boughtFrom == shop);
        // One sale takes away each ingredient's default amount.
        Assert.Equal(total - bought.ingredients.Sum(i => i.defaultAmount), shop.stock.resourceNameContentAssoc.Values.Sum(), 3);
        AssertNoErrors();
    }

    [Fact]
    public void G14_G15_SavedStockAndCratesOnTheirWayFindTheirResourcesWhenLoaded()
    {
        StartPark(mode: GameController.GameMode.NORMAL, settings: new ParkSettings { researchEnabled = false });
        ProductShop shop = BuildShop();
        Frames(2);
        Resource bun = shop.products[0].ingredients[0].resource;
        shop.stock.modify(bun, 3f);
        // Stocking the bun by hand does not cancel its order; all three crates stay ordered.
        Assert.Equal(3, Park.getResourceDeliveries().Count); // a crate of each ingredient ordered
        string path = GameController.savegamesPath + "stock.park";
        GameController.Instance.saveGame(path, true);
        StartPark(path, GameController.GameMode.NORMAL);
        shop = Object.FindObjectsOfType<ProductShop>().Single();
        Assert.Equal(3f, shop.stock.getAmount(bun));
        // Loaded deliveries must have their resource and their shop again; one with a null
        // resource is not counted.
        Assert.Equal(3, Park.getResourceDeliveries().Count(d => d.resource != null && d.deliverTo == shop));
        AssertNoErrors();
    }

    // Opens the utility buildings' window from its menu button (or goes back to its buildings tab), picks the building
    // and clicks at the position, as the player does.
    private static T BuildUtilityBuilding<T>(Prefabs prefab, Vector3 position) where T : UtilityBuilding
    {
        Toggle menuButton = GameObject.Find("Utility Buildings").GetComponent<Toggle>();
        if (!menuButton.isOn)
            menuButton.isOn = true;
        Frames(2);
        Parkitect.UI.UtilityBuildingBuilderWindow window = Object.FindObjectOfType<Parkitect.UI.UtilityBuildingBuilderWindow>();
        ClickButton(window, "Buildings");
        Frames(2);
        window.GetComponentsInChildren<Parkitect.UI.UtilityBuildingBuilderEntry>().Single(e => e.item == AssetManager.Instance.getPrefab(prefab)).button.onClick.Invoke();
        ClickAt(position);
        return Park.getUtilityBuildings().OfType<T>().Single();
    }

    // The text of the stats tab of the building's window, opened with a click on the building.
    private static string Stats(UtilityBuilding building)
    {
        ClickAt(building.transform.position + Vector3.up);
        // Several info windows can be open at once; the one whose name starts with the building's
        // name is taken.
        Parkitect.UI.UtilityBuildingInfoWindow window = Object.FindObjectsOfType<Parkitect.UI.UtilityBuildingInfoWindow>().Single(w => w.name.StartsWith(building.getName()));
        ClickButton(window, "Stats");
        Frames(1);
        string stats = window.GetComponentInChildren<Parkitect.UI.UtilityBuildingStatsPanel>().GetComponentInChildren<TMPro.TextMeshProUGUI>().text;
        window.windowFrame.close();
        Frames(1);
        return stats;
    }

    [Fact]
    public void G15_CratesGoThroughTheDepotAndTrashBagsDownTheChute()
    {
        // a campaign park: its scenario holds the deliveries building on the border beside its entrance
        StartPark(System.IO.Path.Combine(GameController.builtInCampaignPath, "Sunny Meadow.scenario"), GameController.GameMode.NORMAL);
        GameController.Instance.setGameSpeed(3f);
        BuildPath(50, 5, 50, 12);
        BuildPath(51, 6, 58, 6);
        DeliveriesBuilding deliveries = Park.deliveriesBuildings.Single();

        // from the utility buildings' menu button a depot and a trash chute are built on the path; each opens the
        // transport system builder, whose tiles (clicked one by one) join them to the deliveries building
        float built = Spent(MonthlyTransactions.Transaction.CONSTRUCTION);
        Depot depot = BuildUtilityBuilding<Depot>(Prefabs.Depot, new Vector3(56f, Park.defaultLandHeight, 7.5f));
        Assert.Equal(Vector3.back, depot.transform.forward);
        Assert.Equal(built + depot.price, Spent(MonthlyTransactions.Transaction.CONSTRUCTION), 2);
        Assert.NotNull(Object.FindObjectOfType<TransportSystemBuilder>());
        // The tiles run east along z 8 from x 57 to 60, then south to z 6, and each is clicked on
        // its centre.
        foreach (Vector2 tile in new[] { new Vector2(57, 8), new Vector2(58, 8), new Vector2(59, 8), new Vector2(60, 8), new Vector2(60, 7), new Vector2(60, 6) })
            ClickAt(new Vector3(tile.x + 0.5f, Park.defaultLandHeight, tile.y + 0.5f));
        Frames(2);
        Assert.True(ConnectivityMapper.Instance.canReachEmployees(deliveries.transportSystemConnector, depot.transportSystemConnector));
        TrashChute chute = BuildUtilityBuilding<TrashChute>(Prefabs.TrashChute, new Vector3(53.5f, Park.defaultLandHeight, 7.5f));
        ClickAt(new Vector3(54.5f, Park.defaultLandHeight, 8.5f));
        ClickAt(new Vector3(55.5f, Park.defaultLandHeight, 8.5f));
        Frames(2);
        // There are six pieces for the depot and two for the chute; connectors and previews are
        // left out of the count.
        Assert.Equal(8, Object.FindObjectsOfType<TransportSystem>().Count(t => !t.isPreview && !(t is TransportSystemConnector)));
        Assert.True(ConnectivityMapper.Instance.canReachEmployees(deliveries.transportSystemConnector, chute.transportSystemConnector));
        // The utility buildings' menu is closed before the shop builder is opened.
        GameObject.Find("Utility Buildings").GetComponent<Toggle>().isOn = false;
        Frames(2);
        AssertNoErrors();

        // the shop's orders come to the deliveries building; once the shop is picked in the depot's window, they go on
        // through the transport system onto the depot's pad
        ProductShop shop = BuildShopWithBuilder(Prefabs.BurgerStall, new Vector3(51.5f, Park.defaultLandHeight, 9.5f));
        Frames(2);
        Assert.NotEmpty(Park.getResourceDeliveries());
        Assert.Empty(depot.deliveriesPlatform.getDeliveries());
        ClickAt(depot.transform.position + Vector3.up);
        ClickButton(Object.FindObjectOfType<Parkitect.UI.DepotInfoTab>(), "Add Shop");
        ClickAt(shop.transform.position + Vector3.up);
        Assert.Equal(depot, shop.depot);
        Object.FindObjectOfType<Parkitect.UI.UtilityBuildingInfoWindow>().windowFrame.close();
        // The limit is 60 × 60 = 3600.
        RunUntil(() => depot.deliveriesPlatform.getDeliveries().Count == Park.getResourceDeliveries().Count, 60 * 60);
        Assert.Equal(Park.getResourceDeliveries().Count, depot.cratesDelivered);
        // The stats text carries rich-text tags, so the label's closing bold tag is part of the
        // match.
        Assert.Contains("Crates delivered:</b> " + depot.cratesDelivered, Stats(depot));

        // from there haulers carry them to the shop
        Handyman hauler = Hire<Handyman>("Handymen");
        RunUntil(() => !shop.isOutOfResources, 7200);
        Assert.True(hauler.cratesDelivered > 0);

        // a janitor brings a full trash bag to the chute, which sends it out to the deliveries building's dump
        Janitor janitor = Hire<Janitor>("Janitors");
        TrashBag bag = AssetManager.Instance.instantiatePrefab<TrashBag>(Prefabs.TrashBag);
        // The bag lies on the path at x 50.7, where a janitor can pick it up.
        bag.transform.position = new Vector3(50.7f, Park.defaultLandHeight, 8.5f);
        bag.Initialize();
        RunUntil(() => chute.trashBagsTransported > 0, 7200);
        Frames(2);
        // The bag ends up on the dump block at the position it was last at.
        Assert.IsType<TrashDump>(Park.blockData.getBlock(bag.transform.position));
        Assert.Contains("Trash bags transported:</b> 1", Stats(chute));
        AssertNoErrors();
    }

    // The entry of the employee in the staff window's overview tab.
    private static Parkitect.UI.EmployeeEntry Entry(Employee employee) =>
        StaffWindow("Staff").GetComponentsInChildren<Parkitect.UI.EmployeeEntry>().First(e => e.getObject() == employee);

    [Fact]
    public void G19_StaffKeepToTheirZoneTrainAndTakeBreaks()
    {
        StartPark(mode: GameController.GameMode.NORMAL);
        GameController.Instance.setGameSpeed(3f);
        BuildEntrance();
        BuildPath(51, 6, 58, 6);
        StaffRoom staffRoom = Build<StaffRoom>(Prefabs.StaffRoom, new Vector3(55f, Park.defaultLandHeight, 8f), Vector3.back);
        TrainingRoom trainingRoom = Build<TrainingRoom>(Prefabs.TrainingRoom, new Vector3(57.5f, Park.defaultLandHeight, 8.5f), Vector3.back);
        // a zone drawn with the mouse over the end of the path in the staff window's zones tab; its entry there opens
        // its window
        Parkitect.UI.StaffManagementWindow staff = StaffWindow("Zones");
        Drag(new Vector3(50.5f, Park.defaultLandHeight, 9.5f), new Vector3(50.5f, Park.defaultLandHeight, 12.5f));
        Zone zone = Park.getZones().Single();
        Assert.Equal("Zone #1", zone.Name);
        // The drag covers z 9.5 to 12.5 on one column, which makes four tiles.
        Assert.Equal(4, zone.getLandPatches().Count);
        Assert.True(zone.contains(new Vector3(50.5f, Park.defaultLandHeight, 9.5f)) && zone.contains(new Vector3(50.5f, Park.defaultLandHeight, 12.5f)));
        // marked on the land while the tab is open: each tile, and the border on the ten sides that leave the zone
        string[] markers = Object.FindObjectsOfType<LlockhamIndustries.Decals.ProjectionRenderer>().Select(m => m.name).ToArray();
        Assert.Equal(4, markers.Count(m => m.StartsWith("Zone Marker(")));
        // A one-by-four strip has 2 × 4 + 2 = 10 outer tile sides, one border marker for each.
        Assert.Equal(10, markers.Count(m => m.StartsWith("Zone Marker Border")));
        // The zone entry answers pointer clicks, so the click is sent as an event rather than
        // through a button.
        UnityEngine.EventSystems.ExecuteEvents.Execute(staff.GetComponentInChildren<Parkitect.UI.ZoneEntry>().gameObject,
            new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current), UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
        Frames(1);
        Parkitect.UI.ZoneInfoWindow zoneWindow = Object.FindObjectOfType<Parkitect.UI.ZoneInfoWindow>();
        Assert.StartsWith("Zone #1", zoneWindow.windowFrame.titleText.text);
        // named in the rename window its title bar opens
        zoneWindow.windowFrame.leftButtonsContentHolderTransform.GetComponentInChildren<Button>().onClick.Invoke();
        Parkitect.UI.RenameWindow rename = Object.FindObjectOfType<Parkitect.UI.RenameWindow>();
        rename.GetComponentInChildren<TMPro.TMP_InputField>().text = "Lakeside";
        rename.GetComponentsInChildren<Button>().Single(b => b.name == "OK").onClick.Invoke();
        Assert.Equal("Lakeside", zone.Name);
        Janitor janitor = Hire<Janitor>("Janitors");

        // with the zone window's staff tab open, the janitor sent to the zone in his own window is listed there with
        // his marker; sent on to a second zone (drawn in the zones tab), he leaves the list
        StaffWindow("Zones");
        Drag(new Vector3(53.5f, Park.defaultLandHeight, 6.5f), new Vector3(54.5f, Park.defaultLandHeight, 6.5f));
        StaffWindow("Staff");
        OpenTab(zoneWindow, "Staff");
        TMPro.TMP_Dropdown hisZone = ClickPerson<Parkitect.UI.EmployeeInfoWindow>(janitor).GetComponentInChildren<Parkitect.UI.ZoneSelectionDropdown>().GetComponent<TMPro.TMP_Dropdown>();
        // Index 0 stands for no zone (see where the staff window sets it to 0), so 1 and 2 are the
        // two zones in the order they were drawn.
        hisZone.value = 1;
        RunUntil(() => zoneWindow.GetComponentsInChildren<Parkitect.UI.EmployeeEntry>().Any(e => e.getObject() == janitor));
        Assert.Contains(Object.FindObjectsOfType<Parkitect.UI.InfoPip>(), p => p.target == janitor.transform && !p.killed);
        hisZone.value = 2;
        Assert.Equal(Park.getZones()[1], janitor.assignedToZone);
        RunUntil(() => !zoneWindow.GetComponentsInChildren<Parkitect.UI.EmployeeEntry>().Any(e => e.getObject() == janitor));

        // assigned to a zone in the staff window, the janitor walks there and stays there
        TMPro.TMP_Dropdown zones = Entry(janitor).GetComponentInChildren<TMPro.TMP_Dropdown>();
        zones.value = 1;
        Assert.Equal(zone, janitor.assignedToZone);
        RunUntil(() => zone.contains(janitor.currentPosition), 3600);
        // This trash lies at z 7.4, outside the zone, which spans z 9 to 12.
        Trash outside = DropTrash(new Vector3(50.6f, Park.defaultLandHeight, 7.4f));
        // He is checked once a second for sixty seconds, and the position is given if he strays.
        for (int i = 0; i < 60; i++)
        {
            Seconds(1);
            Assert.True(zone.contains(janitor.currentPosition), "left the zone at " + janitor.currentPosition);
        }
        // The trash outside still lies there, so he never went out for it.
        Assert.True(outside != null);

        // sent to training in the staff window: the training room's lessons cost money and give experience
        zones.value = 0;
        // Setting 0 takes him out of every zone.
        Assert.Null(janitor.assignedToZone);
        Entry(janitor).GetComponentsInChildren<Toggle>().First(t => t.name == "Training").isOn = true;
        Assert.True(janitor.isTraining);
        RunUntil(() => janitor.currentBehaviour is TrainingBehaviour, 3600);
        Seconds(30);
        Assert.True(Spent(MonthlyTransactions.Transaction.STAFF_TRAINING) > 0);
        Assert.True(janitor.calculateExperienceLevel() > 0);
        Entry(janitor).GetComponentsInChildren<Toggle>().First(t => t.name == "Training").isOn = false;
        Assert.False(janitor.isTraining);

        // tired, he takes a break in the staff room until he is rested
        janitor.Tiredness = 0.9f;
        RunUntil(() => janitor.currentBehaviour is TakeBreakBehaviour, 3600);
        // He is the only one the staff room has served.
        Assert.Equal(1, staffRoom.staffServedCount);
        RunUntil(() => !(janitor.currentBehaviour is TakeBreakBehaviour), 3600);
        // Resting brought his tiredness down from 0.9 to below 0.7.
        Assert.True(janitor.Tiredness < 0.7f);

        // rested, he walks out through the staff room's entrance and sweeps the paths again
        RunUntil(() => janitor.currentBlock is Path, 3600);
        int swept = janitor.footpathsSwept;
        DropTrash(janitor.currentBlock.centerPosition);
        RunUntil(() => janitor.footpathsSwept > swept, 3600);
        AssertNoErrors();
    }

    [Fact]
    public void G19_EntertainerAmusesTheGuestsAround()
    {
        StartPark(mode: GameController.GameMode.NORMAL);
        GameController.Instance.setGameSpeed(3f);
        Park.settings.resourcesEnabled = false;
        BuildEntrance();
        BuildShop();
        Park.setState(Park.State.OPENED);
        Entertainer entertainer = Hire<Entertainer>("Entertainers");
        RunUntil(() => entertainer.guestsEntertained > 0, 7200);
        // A guest with lastEntertainedTime above 0 is one the entertainer reached.
        Guest amused = Park.getGuests().First(g => g.lastEntertainedTime > 0);
        Assert.True(Thought(amused, entertainer.costume.guestThoughtAboutCostume));
        Assert.True(amused.Immersion > 0);
        AssertNoErrors();
    }

    [Fact]
    public void G19_MechanicRepairsABrokenRide()
    {
        StartPark(mode: GameController.GameMode.NORMAL);
        GameController.Instance.setGameSpeed(3f);
        BuildEntrance();
        BuildPath(51, 8, 55, 8);
        // a carousel, its entrance and exit placed as the attraction builders place them
        Carousel carousel = Build<Carousel>(Prefabs.Carousel, new Vector3(55f, Park.defaultLandHeight, 12f), Vector3.forward);
        foreach (EntranceExit prefab in new EntranceExit[] { carousel.entranceGO, carousel.exitGO })
        {
            EntranceExit entranceExit = Object.Instantiate(prefab);
            // The entrance goes on x 53.5 and the exit on x 54.5, both at z 9.5 and facing back
            // onto the path at z 8.
            entranceExit.transform.position = new Vector3(prefab is Entrance ? 53.5f : 54.5f, Park.defaultLandHeight, 9.5f);
            entranceExit.transform.forward = Vector3.back;
            entranceExit.attraction = carousel;
            entranceExit.Initialize();
        }
        Mechanic mechanic = Hire<Mechanic>("Mechanics");
        Seconds(2);

        carousel.setBroken(Attraction.BreakReason.RESTRAINTS_STUCK_OPEN);
        Assert.True(carousel.isBroken());
        Assert.NotNull(carousel.getRepairAttractionJob());
        // the staff window's jobs tab lists the repair
        Assert.True(Shows(StaffWindow("Jobs").GetComponentInChildren<Parkitect.UI.JobEntry>(), carousel.getRepairAttractionJob().getDescription()));
        RunUntil(() => mechanic.currentBehaviour is RepairAttractionBehaviour, 3600);
        RunUntil(() => !carousel.isBroken(), 7200);
        Assert.Equal(1, mechanic.ridesRepaired);
        AssertNoErrors();
    }
}
