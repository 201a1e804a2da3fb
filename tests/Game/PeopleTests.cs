using System.Linq;
using UnityEngine;
using Xunit;

// G18 guests, G19 staff, G14 shops and products, G15 supply logistics
public class PeopleTests : GameTest
{
    // Places a buildable object as the game's builders do: the prefab instantiated, positioned, turned and initialized.
    private static T Build<T>(Prefabs prefab, Vector3 position, Vector3 forward) where T : BuildableObject
    {
        T built = Object.Instantiate(AssetManager.Instance.getPrefab<T>(prefab));
        built.transform.position = position;
        built.transform.forward = forward;
        built.Initialize();
        return built;
    }

    // A straight path of tiles from one tile to another (inclusive) at the land's height.
    private static void BuildPath(int x0, int z0, int x1, int z1, Prefabs type = Prefabs.Path)
    {
        int dx = System.Math.Sign(x1 - x0), dz = System.Math.Sign(z1 - z0);
        for (int x = x0, z = z0; ; x += dx, z += dz)
        {
            Build<Path>(type, new Vector3(x + 0.5f, Park.defaultLandHeight, z + 0.5f), Vector3.forward);
            if (x == x1 && z == z1) break;
        }
    }

    // The small park entrance on the border at x = 50 (outside z < 4), a spawn 3 tiles outside, a path into the park.
    private void BuildEntrance()
    {
        BuildPath(50, 1, 50, 2);
        Build<ParkEntranceBuilding>(Prefabs.ParkEntranceSmall, new Vector3(50.5f, Park.defaultLandHeight, 4f), Vector3.back);
        Build<Spawn>(Prefabs.Spawn, new Vector3(50.5f, Park.defaultLandHeight, 1.5f), Vector3.forward);
        BuildPath(50, 5, 50, 12);
    }

    private ProductShop BuildShop()
    {
        return Build<ProductShop>(Prefabs.BurgerStall, new Vector3(51.5f, Park.defaultLandHeight, 9.5f), Vector3.left);
    }

    private static bool Thought(Person person, string text) => person.thoughts.Any(t => t.text.Contains(text));

    [Fact]
    public void G18_GuestsArriveEnterPayBuyThinkAndGoHome()
    {
        StartPark(mode: GameController.GameMode.NORMAL);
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
        Assert.Equal(parkMoney + Park.parkInfo.parkEntranceFee, Park.parkInfo.money, 3);
        Assert.True(guest.isInInventory<ParkTicket>());

        // a hungry guest heads for the shop and buys something to eat there
        float guestMoney = guest.Money;
        guest.Hunger = 0.8f;
        RunUntil(() => shop.customersCount > 0, 7200);
        Frames(2);
        Product bought = guest.getFromInventoryFirst<ConsumableProduct>();
        Assert.NotNull(bought);
        Assert.Equal(shop, bought.boughtFrom);
        float price = ((ProductShopSettings)shop.getSettings()).getProductSettings(bought).price;
        Assert.Equal(guestMoney - price, guest.Money, 3);
        Assert.True(guest.experienceLog.getExperiences().Any(e => e is BoughtProductExperience));

        // eating it stills the hunger
        RunUntil(() => guest.FoodConsumed > 0, 7200);
        Assert.True(guest.Hunger < 0.5f);

        // sent home, the guests walk back to the spawn and are gone
        Park.setState(Park.State.CLOSED_SEND_GUESTS_HOME);
        RunUntil(() => Park.getGuestCount() == 0 && guest == null, 7200);
        Assert.True(Park.parkInfo.guestsLeftCount > 0);
        Assert.Empty(Errors);
    }

    [Fact]
    public void Scratch()
    {
        StartPark(mode: GameController.GameMode.NORMAL);

        BuildEntrance();
        ProductShop shop = BuildShop();
        Park.settings.resourcesEnabled = false;
        Park.setState(Park.State.OPENED);
        Park.parkInfo.parkEntranceFee = 1f;
        Frames(2);
        Guest guest = Park.spawnGuest();
        guest.Hunger = 0.7f;
        float money0 = Park.parkInfo.money, gm = guest.Money;
        string last = "";
        for (int f = 0; f < 3000; f++) { Frames(1); string now = guest.currentBlock + " " + guest.currentBehaviour + " " + guest.cachedTransform.position + " " + shop.canBeUsed(); if (guest.currentBehaviour is GoToLocationBehaviour || last.Contains("GoToLocation")) { if (now != last) System.Console.WriteLine(f + " " + now); } last = now; }
        for (int i = 0; i < 0; i++)
        {
            Seconds(1);
            System.Console.WriteLine(i + " " + guest.currentPosition + " " + (Park.parkInfo.money-money0) + " " + (guest.Money - gm) + " " + string.Join("|", guest.thoughts.Select(t => t.text)) + " " + guest.currentBehaviour + " " + guest.longTermPlan + " " + guest.visitingState + " " + guest.currentBlock + " " + (guest == null) + " " + Park.getPeople().Count + " " + Park.getGuestCount() + " H" + guest.Hunger+ " T" + guest.Thirst + " shop:" + shop.customersCount + " keeper:" + shop.shopkeeper + " " + string.Join(",", Park.getEmployees().Select(e => e.currentPosition + " " + e.currentBehaviour)));
        }
        foreach (string e in Errors) System.Console.WriteLine("ERR " + e);
        Assert.Empty(Errors);
    }
}
