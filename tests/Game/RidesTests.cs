using System.Linq;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// G10 flat rides, G11 coasters, G12 boat and transport rides, G13 operating attractions, G33 ride music
public class RidesTests : GameTest
{
    // the menu bar's attractions button opens the attraction builder window
    private static AttractionBuilderTab OpenAttractionBuilder()
    {
        // Turning the menu toggle on opens the window, and two frames let it appear.
        GameObject.Find("Attractions").GetComponent<Toggle>().isOn = true;
        Frames(2);
        // Several builder tabs may exist; the active one is the window just opened.
        return Object.FindObjectsOfType<AttractionBuilderTab>().First(t => t.isActiveAndEnabled);
    }

    // a click on a UI control, as the event system sends it
    private static void Press(Component control)
    {
        // The click is sent straight to the control without a raycast, so nothing lying over it
        // can catch it.
        UnityEngine.EventSystems.ExecuteEvents.Execute(control.gameObject,
            new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left },
            UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
        Frames(1);
    }

    // selects the track builder's toggle, then clicks it again to build the segment
    private static void BuildSegment(Toggle toggle)
    {
        // A press on an unselected toggle only selects it, so the toggle gets a first press only
        // when it is off. Either way, exactly one press then builds the segment.
        if (!toggle.isOn)
            Press(toggle);
        Press(toggle);
    }

    // Places a flat ride with the mouse through the attraction builder, the middle of its area at the point, then its
    // entrance and exit on the tiles before its front edge, as the ride's window asks for them.
    private T BuildFlatRide<T>(Prefabs type, Vector3 at, out AttractionInfoWindow window, System.Action betweenEntranceAndExit = null) where T : FlatRide
    {
        T prefab = ScriptableSingleton<AssetManager>.Instance.getPrefab<T>(type);
        float money = Park.parkInfo.money;
        AttractionInfoWindow[] windows = Object.FindObjectsOfType<AttractionInfoWindow>();
        OpenAttractionBuilder().GetComponentsInChildren<AttractionBuilderEntry>().Single(e => e.item == prefab).button.onClick.Invoke();
        // the ghost eases over to the mouse (once the land under it answers the mouse's ray)
        MouseTo(at);
        // Once x and z together are within 0.1 of the point, the ghost has arrived, so the click
        // places it at the point and not on its way there.
        RunUntil(() => Object.FindObjectsOfType<T>().Any(r => r.isPreview && Mathf.Abs(r.transform.position.x - at.x) + Mathf.Abs(r.transform.position.z - at.z) < 0.1f), 300, realTime: true);
        Click();
        AssertNoErrors();
        T ride = Park.getAttractions().OfType<T>().Single();
        // The check is at most, not equal, so charges beyond the price do not fail it.
        Assert.True(Park.parkInfo.money <= money - prefab.price);
        // The window opened by placing the ride is the one that wasn't there before.
        window = Object.FindObjectsOfType<AttractionInfoWindow>().Single(w => !windows.Contains(w));
        Assert.False(ride.canOpen(out string message));
        // The ride's middle sits on a tile corner, so x ± 0.5 are the centres of the two tiles in
        // front. z falls half a tile past the front edge: for a zSize of 4 at z 20, that is 17.5.
        foreach (Vector3 beside in new[] { at + new Vector3(0.5f, 0f, -ride.zSize / 2f - 0.5f), at + new Vector3(-0.5f, 0f, -ride.zSize / 2f - 0.5f) })
        {
            MouseTo(beside);
            Frames(30);
            Click();
            // The exit is still missing only after the first click. So the callback runs once,
            // between placing the entrance and placing the exit.
            if (ride.getStationControllers()[0].getExit() == null)
                betweenEntranceAndExit?.Invoke();
        }
        AssertNoErrors();
        Assert.NotNull(ride.getStationControllers()[0].getEntrance());
        Assert.NotNull(ride.getStationControllers()[0].getExit());
        return ride;
    }

    private Carousel BuildCarousel(out AttractionInfoWindow window)
    {
        StartPark(mode: GameController.GameMode.NORMAL, settings: new ParkSettings { researchEnabled = false });
        Carousel carousel = BuildFlatRide<Carousel>(Prefabs.Carousel, new Vector3(20f, Park.defaultLandHeight, 20f), out window);
        Assert.True(carousel.canOpen(out string message), message);
        return carousel;
    }

    [Fact]
    public void G10_FlatRidesAreBuiltTestedAndOpened()
    {
        Carousel carousel = BuildCarousel(out AttractionInfoWindow window);
        StationController station = carousel.getStationControllers()[0];

        // fewer rounds in the settings tab; testing: happy bots ride, the axis turns over game time, the cycle is timed
        OpenTab(window, "Settings");
        window.GetComponentInChildren<AttractionSettingNumberSliderUI>().GetComponentInChildren<Slider>().value = 2;
        GameController.Instance.setGameSpeed(3f);
        OpenTab(window, "State");
        Toggle(window, "Test");
        Assert.Equal(Attraction.State.TESTING, carousel.state);
        Assert.Equal(4, Object.FindObjectsOfType<HappyBot>().Length); // one on each seat
        Quaternion rest = carousel.mainAxis.localRotation;
        RunUntil(() => station.getState() == StationController.State.ACTIVE, 600);
        // A second after the station turns active, the axis has left its rest rotation.
        Seconds(1f);
        Assert.NotEqual(rest, carousel.mainAxis.localRotation);
        RunUntil(() => !carousel.statsAreOutdated, 1500);
        // Turning alone takes 2 × 360° / 15° a second = 48 s.
        Assert.InRange(carousel.duration, 45f, 65f); // two rounds at 15 degrees a second, with speeding up and braking
        // After whole rounds, the axis is within 1° of where it started.
        Assert.True(Quaternion.Angle(rest, carousel.mainAxis.localRotation) < 1f);
        Toggle(window, "Open");
        Assert.Equal(Attraction.State.OPENED, carousel.state);
        AssertNoErrors();

        // a launched drop tower beside it, the weather changing (as it does four times a month) while its entrance is
        // placed; it can be tested and opened only once its height is set: its handle dragged up raises the tower
        WeatherController.WeatherType weather = Park.weatherController.Weather;
        LaunchedDropTower tower = BuildFlatRide<LaunchedDropTower>(Prefabs.LaunchedDropTower, new Vector3(27f, Park.defaultLandHeight, 20f), out AttractionInfoWindow towerWindow,
            () => RunUntil(() => Park.weatherController.Weather != weather, 3000));
        Assert.False(tower.canOpen(out string message));
        TowerRideHeightHandle handle = Object.FindObjectOfType<TowerRideHeightHandle>();
        float money = Park.parkInfo.money;
        var pointer = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left };
        // The pointer goes down on the handle, the mouse moves to the screen point 12 units above
        // the tower's base, then the pointer comes up. The height follows the drag to 12.
        UnityEngine.EventSystems.ExecuteEvents.Execute(handle.gameObject, pointer, UnityEngine.EventSystems.ExecuteEvents.pointerDownHandler);
        PlayerLoopHost.MoveMouse(Camera.main.WorldToScreenPoint(tower.transform.position + Vector3.up * 12f));
        // Two frames let the handle follow the mouse before the release.
        Frames(2);
        UnityEngine.EventSystems.ExecuteEvents.Execute(handle.gameObject, pointer, UnityEngine.EventSystems.ExecuteEvents.pointerUpHandler);
        Assert.Equal(12f, tower.getHeight());
        Assert.True(Park.parkInfo.money < money); // the sections are paid for
        Assert.True(tower.canOpen(out message), message);

        // tested, the car is launched up the tower and dropped back
        Toggle(towerWindow, "Test");
        float top = 0f;
        Transform car = tower.transform.Find("Car");
        // The highest car position over every frame is kept, because the car is back down by the
        // time the stats are ready.
        RunUntil(() => { top = Mathf.Max(top, car.localPosition.y); return !tower.statsAreOutdated; }, 3000);
        Assert.InRange(top, 3f, 12f);
        Toggle(towerWindow, "Open");
        Assert.Equal(Attraction.State.OPENED, tower.state);
        AssertNoErrors();
    }

    // Places a tracked ride's station (a mini coaster's if no other is given) with the mouse on the ground in the middle
    // of a tile and builds its track on from there with the track builder's buttons, a letter a segment: L and R a 90°
    // curve, S straight, U and D a slope a quarter up or down, F flat again, T another station, + switching the lift
    // on or off; the closed circuit opens the ride's window, which asks for the entrance and exit beside the station.
    // Each segment built is handed to afterSegment, if given.
    internal static TrackedRide BuildCoaster(Vector3 station, string track, Prefabs type = Prefabs.MiniCoaster, System.Action<TrackBuilder, char> afterSegment = null)
    {
        TrackedRide prefab = ScriptableSingleton<AssetManager>.Instance.getPrefab<TrackedRide>(type);
        OpenAttractionBuilder().GetComponentsInChildren<AttractionBuilderEntry>().Single(e => e.item == prefab).button.onClick.Invoke();
        ClickAt(station);
        // Last is used because earlier tracked rides may already stand in the park; G11 builds
        // two.
        TrackedRide coaster = Park.getAttractions().OfType<TrackedRide>().Last();
        TrackBuilder trackBuilder = Object.FindObjectOfType<TrackBuilder>();
        BuildSegment(trackBuilder.stationToggle);
        // Station mode is turned off after the first station; otherwise the next letters would
        // build stations.
        trackBuilder.stationToggle.isOn = false;
        Frames(1);
        foreach (char segment in track)
        {
            if (segment == '+')
            {
                // The lift is switched without building anything, which is why '+' is left out of
                // the segment count.
                Press(trackBuilder.liftToggle);
                continue;
            }
            // This is set for every letter, so a T leaves station mode on only for itself.
            trackBuilder.stationToggle.isOn = segment == 'T';
            if (segment == 'T')
            {
                BuildSegment(trackBuilder.stationToggle);
                continue;
            }
            // Only L and R turn. U, D, F and S all take the straight button and differ by slope
            // alone.
            Toggle curve = trackBuilder.curveButtons.Single(c => c.angle == (segment == 'L' ? -90 : segment == 'R' ? 90 : 0)).toggle;
            // The slope is pressed only when it is off, so one already selected stays selected.
            // The curve's build takes whichever slope is selected.
            Toggle slope = trackBuilder.slopeButtons.Single(s => s.deltaHeight == (segment == 'U' ? 0.25f : segment == 'D' ? -0.25f : 0f)).toggle;
            if (!slope.isOn)
                Press(slope);
            BuildSegment(curve);
            afterSegment?.Invoke(trackBuilder, segment);
        }
        Assert.True(coaster.Track.isClosedTrack);
        // Each letter builds one segment and '+' builds none, and two segments come on top.
        // "LL+UF+DFLSLSLR" has 12 letters, so 14 segments.
        Assert.Equal(track.Replace("+", "").Length + 2, coaster.Track.trackSegments.Count);
        foreach (Vector3 beside in new[] { station + Vector3.forward, station + new Vector3(-1f, 0f, 1f) })
        {
            // the ghost eases over to the mouse, turned to the station, before the click
            MouseTo(beside);
            Frames(30);
            Click();
        }
        return coaster;
    }

    // testing: the train runs its laps and the ride is rated from what it measured
    private void TestCoaster(TrackedRide coaster, AttractionInfoWindow window)
    {
        Assert.True(coaster.canOpen(out string message), message);
        Toggle(window, "Test");
        Assert.Equal(Attraction.State.TESTING, coaster.state);
        RunUntil(() => !coaster.statsAreOutdated, 3600);
        Assert.InRange(coaster.stats.ratingExcitement, 0.001f, 1f);
        Assert.InRange(coaster.stats.ratingIntensity, 0.001f, 1f);
        AssertNoErrors();
    }

    [Fact]
    public void G11_CoasterIsBuiltFromSegmentsTestedAndRated()
    {
        StartPark(mode: GameController.GameMode.NORMAL, settings: new ParkSettings { researchEnabled = false });
        float money = Park.parkInfo.money;

        // a U-turn, a lift up a slope and level again, down and level, then left and right curves back to the station
        // on the slope up, the station button is greyed; hovered (as the event system tells its tooltip), it tells why
        string stationTooltip = null;
        TrackedRide coaster = BuildCoaster(new Vector3(30.5f, Park.defaultLandHeight, 20.5f), "LL+UF+DFLSLSLR", afterSegment: (trackBuilder, segment) =>
        {
            if (segment != 'U')
                return;
            Assert.False(trackBuilder.stationToggle.interactable);
            trackBuilder.stationToggle.GetComponent<TrackBuilderTooltip>().OnPointerEnter(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
            stationTooltip = UITooltipController.Instance.GetComponentInChildren<TMPro.TextMeshProUGUI>().text;
        });
        AssertNoErrors();
        Assert.Contains(GlobalStrings.TRACKBUILDER_CANT_BUILD_ON_SLOPES, stationTooltip);
        Assert.Contains(coaster.Track.trackSegments, segment => segment is RightCurve4);
        // The money must be strictly below the start less the price, because the segments cost on
        // top of it.
        Assert.True(Park.parkInfo.money < money - coaster.price);
        GameController.Instance.setGameSpeed(3f);
        AttractionInfoWindow window = Object.FindObjectOfType<AttractionInfoWindow>();

        // its window's settings: two trains, three laps
        OpenTab(window, "Settings");
        Slider trains = window.GetComponentsInChildren<Slider>().Single(s => s.name == "trainCountSlider");
        Assert.True(trains.maxValue >= 2f);
        trains.value = 2f;
        window.GetComponentsInChildren<Slider>().Single(s => s.name == "lapsCountSlider").value = 3f;
        Assert.Equal(2, coaster.trainCount);
        Assert.Equal(3, coaster.laps);
        OpenTab(window, "State");
        TestCoaster(coaster, window);
        Assert.Equal(2, coaster.Track.trains.Count);

        // a longer track of 44 segments whose higher lift hill ends in a drop, with the trains the builder gives it:
        // faster, and more exciting
        TrackedRide longer = BuildCoaster(new Vector3(30.5f, Park.defaultLandHeight, 25.5f), "SSSSSSSSSSSSSSSSSSLL+UUUUUF+DDDDDFSSSSSSSSLL");
        AttractionInfoWindow longerWindow = Object.FindObjectsOfType<AttractionInfoWindow>().Single(w => w != window);
        // The train count isn't set in this window, so it is the maximum the builder gave.
        Assert.Equal(longer.calculateMaxTrainCount(), longer.trainCount);
        TestCoaster(longer, longerWindow);
        Assert.True(longer.stats.rideLengthDistance > coaster.stats.rideLengthDistance * 1.5f);
        Assert.True(longer.stats.maxVelocity > coaster.stats.maxVelocity * 1.5f);
        Assert.True(longer.stats.ratingExcitement > coaster.stats.ratingExcitement + 0.05f);

        Toggle(window, "Open");
        Assert.Equal(Attraction.State.OPENED, coaster.state);

        // opened, with a queue from the park entrance's path to its entrance: guests board and the trains carry them
        Toggle(longerWindow, "Open");
        Assert.Equal(Attraction.State.OPENED, longer.state);
        BuildEntrance();
        // The queue tile (30, 27) borders the entrance, which sits a tile forward of the station
        // at (30.5, 25.5), at (30.5, 26.5).
        BuildPath(50, 13, 50, 27);
        BuildPath(49, 27, 31, 27);
        BuildPath(30, 27, 30, 27, Prefabs.Queue);
        Park.setState(Park.State.OPENED);
        var carried = new System.Collections.Generic.HashSet<Train>();
        // The HashSet counts each train once, however many frames it is seen carrying guests
        // faster than 1. The wait ends when every train has been seen.
        RunUntil(() => { carried.UnionWith(longer.Track.trains.Where(t => t.guestCount > 0 && t.velocity > 1f)); return carried.Count == longer.trainCount; }, 60 * 900);
        AssertNoErrors();
    }

    // Paddleboats on a pond dug a unit deep into the land, the tiles within reach of the tile (43, 9), filled up to the
    // brim: the station goes on the water there, the entrance and exit beside its platform.
    private BoatRide BuildPaddleboats(int reach)
    {
        StartPark(mode: GameController.GameMode.NORMAL, settings: new ParkSettings { researchEnabled = false });
        // Reach 3 digs x 40 to 46 by z 6 to 12, 49 tiles; reach 0 digs only (43, 9).
        for (int x = 43 - reach; x <= 43 + reach; x++)
            for (int z = 9 - reach; z <= 9 + reach; z++)
            {
                Park.getTerrain(x, z).h = new[] { 0f, 0f, 0f, 0f };
                // The tiles are marked dirty so the lowered corners are rebuilt in the frame
                // before the flood.
                Park.getTerrain(x, z).HeightDirty = true;
            }
        Frames(1);
        WaterFlooding.flood(new Vector3(43.5f, 1f, 9.5f));
        // Water at height 1 on the pond's far corner shows that the flood filled every dug tile.
        Assert.Equal(1f, Park.getTerrain(43 - reach, 9 + reach).WaterHeight);
        BoatRide prefab = ScriptableSingleton<AssetManager>.Instance.getPrefab<BoatRide>(Prefabs.Paddleboats);

        OpenAttractionBuilder().GetComponentsInChildren<AttractionBuilderEntry>().Single(e => e.item == prefab).button.onClick.Invoke();
        ClickAt(new Vector3(43.5f, 1f, 9.5f));
        Seconds(1f); // it lands
        AssertNoErrors();
        BoatRide ride = Park.getAttractions().OfType<BoatRide>().Single();
        Assert.True(ride.isPlacedOnWater());
        Assert.False(ride.canOpen(out string message));
        // The entrance goes on tile 44 and the exit on 42, either side of the station's tile 43,
        // at water level.
        foreach (float x in new[] { 44.5f, 42.5f }) // the entrance's and exit's ghosts ease over to the mouse
        {
            MouseTo(new Vector3(x, 1f, 9.5f));
            Frames(30);
            Click();
        }
        AssertNoErrors();
        StationController station = ride.getStationControllers()[0];
        Assert.NotNull(station.getEntrance());
        Assert.NotNull(station.getExit());
        return ride;
    }

    [Fact]
    public void G12_PaddleboatsOnAPondOpenAndCarryGuests()
    {
        BoatRide ride = BuildPaddleboats(3);
        GameController.Instance.setGameSpeed(3f);

        // opening, the ride builds the boats' navigation mesh over the water and finds the way from one end of the
        // station to the other on it
        Toggle(Object.FindObjectOfType<AttractionInfoWindow>(), "Open");
        Assert.Equal(Attraction.State.OPENED, ride.state);
        Assert.True(ride.isUsable);
        Boat boat = ride.boats.Single();

        // a queue over the water leads from the park entrance's path to the ride's entrance; a guest comes, boards and
        // the boat pedals off over the pond
        BuildEntrance();
        BuildPath(49, 9, 46, 9);
        // Queue tile 45 lies inside the pond dug with reach 3, so it is on the water, and it
        // borders the entrance at 44.
        BuildPath(45, 9, 45, 9, Prefabs.Queue);
        Park.setState(Park.State.OPENED);
        // The wait ends only when a guest is aboard and the boat has stopped waiting for more.
        RunUntil(() => ride.getGuestsOnRideCount() > 0 && !boat.isWaitingForPassengers(), 60 * 300);
        Vector3 docked = boat.transform.position;
        RunUntil(() => Vector3.Distance(boat.transform.position, docked) > 1f, 60 * 60);
        Assert.True(Park.getTerrain(boat.transform.position).hasWater());
        AssertNoErrors();
    }

    [Fact]
    public void G12_PaddleboatsInAPuddleStayClosed()
    {
        BoatRide ride = BuildPaddleboats(0);

        // the land around the station's tile leaves the boats no water to leave the station on: the ride says so and
        // stays closed
        Toggle(Object.FindObjectOfType<AttractionInfoWindow>(), "Open");
        Assert.Equal(Attraction.State.CLOSED, ride.state);
        Assert.False(ride.isUsable);
        // There must be exactly one error. It is cleared so the later no-error checks pass.
        Assert.StartsWith("No valid leavePosition on navmesh", Errors.Single());
        Errors.Clear();
        Assert.False(ride.canOpen(out string message));
        Assert.Contains("not enough space on the water", message);
    }

    [Fact]
    public void G12_TransportRideCarriesGuestsBetweenItsTwoStations()
    {
        StartPark(System.IO.Path.Combine(Application.streamingAssetsPath, "Scenarios/Empty Park.scenario"), GameController.GameMode.NORMAL,
            new ParkSettings { researchEnabled = false });
        Park.settings.resourcesEnabled = false;
        float h = Park.defaultLandHeight;

        // a mini monorail along the park's front: its first station with its entrance beside it, straight on west to the
        // second station, round and back
        TrackedRide monorail = BuildCoaster(new Vector3(45.5f, h, 10.5f), "SSSSSSSTTLLSSSSSSSSSSSLL", Prefabs.MiniMonorail);
        AttractionInfoWindow window = Object.FindObjectOfType<AttractionInfoWindow>();
        // Only the first station got an entrance, from BuildCoaster's clicks, and that tells the
        // two apart.
        StationController first = monorail.getStationControllers().Single(s => s.getEntrance() != null);
        StationController second = monorail.getStationControllers().Single(s => s != first);
        // The two adjacent T segments make one station, so there are two in all with the first.
        Assert.Equal(2, monorail.getStationControllersCount());
        // the second station's entrance and exit, from the window's buttons
        foreach (string builder in new[] { "Build Entrance", "Build Exit" })
        {
            window.GetComponentsInChildren<Button>().First(b => b.name == builder).onClick.Invoke();
            // The entrance goes at x 36.5 and the exit at 35.5, on row z 11 beside the second
            // station.
            MouseTo(new Vector3(builder == "Build Entrance" ? 36.5f : 35.5f, h, 11.5f));
            Frames(30);
            Click();
        }
        Assert.NotNull(second.getExit());
        Toggle(window, "Open");
        Assert.Equal(Attraction.State.OPENED, monorail.state);

        // the park entrance's path leads to the first station's entrance; the second station's exit to a burger stall,
        // which no path leads to from the park entrance
        LayPath(new Vector3(50.5f, h, 5.7f), 7, 5);
        LayPath(new Vector3(35.5f, h, 12.7f), 2, 0);
        GameObject.Find("Shops").GetComponent<Toggle>().isOn = true;
        Frames(2);
        ProductShop stall = ScriptableSingleton<AssetManager>.Instance.getPrefab<ProductShop>(Prefabs.BurgerStall);
        Object.FindObjectOfType<ShopBuilderTab>().GetComponentsInChildren<ShopBuilderEntry>().Single(e => e.item == stall).button.onClick.Invoke();
        ClickAt(new Vector3(36.5f, h, 13.5f));
        Assert.Single(Park.getShops());
        AssertNoErrors();

        // a hungry guest rides the monorail from the first station to the second to get to the stall
        GameController.Instance.setGameSpeed(3f);
        Park.setState(Park.State.OPENED);
        RunUntil(() => Park.getGuestCount() > 0, 3600);
        Guest guest = Park.getGuests()[0];
        // Hungry, the guest heads for the stall, which only the monorail reaches.
        guest.Hunger = 0.9f;
        RunUntil(() => guest.getProductsBoughtCount() > 0, 18000);
        var experiences = guest.experienceLog.getExperiences();
        // He entered at the first station and left at the second, so he rode across.
        Assert.Contains(experiences, e => e is EnteredAttractionExperience entered && entered.stationController == first);
        Assert.Contains(experiences, e => e is LeftAttractionExperience left && left.stationController == second);
        // off the train, he is drawn where he walks
        Assert.True(Vector3.Distance(guest.transform.position, guest.currentPosition) < 0.5f, guest.transform.position + " drawn, at " + guest.currentPosition);
        AssertNoErrors();
    }

    // paths laid with the path window (opened and closed by its menu button): the first tile clicked, then built on
    // (turned left before the last ones)
    private static void LayPath(Vector3 first, int straightOn, int afterTurn)
    {
        GameObject.Find("Paths").GetComponent<Toggle>().isOn = true;
        Frames(1);
        PathBuilder builder = Object.FindObjectOfType<PathBuilder>();
        ClickAt(first);
        for (int i = 0; i < straightOn + afterTurn; i++)
        {
            if (i == straightOn)
                builder.GetComponentsInChildren<Button>().First(b => b.name == "Rotate Left").onClick.Invoke();
            builder.GetComponentsInChildren<Button>().First(b => b.name == "Build").onClick.Invoke();
        }
        Frames(2);
        GameObject.Find("Paths").GetComponent<Toggle>().isOn = false;
        Frames(1);
    }

    [Fact]
    public void G13_PricesSettingsColoursAndMusicChangeTheRide()
    {
        Carousel carousel = BuildCarousel(out AttractionInfoWindow window);
        StationController station = carousel.getStationControllers()[0];

        // the entrance fee and the minimum waiting time are typed into the window's fields
        Type(window, "Entrance Fee", "3.5");
        Assert.Equal(3.5f, carousel.entranceFee);
        OpenTab(window, "Settings");
        Type(window.GetComponentsInChildren<RectTransform>().First(t => t.name == "Minimum Wait Time"), "Input", "0");
        Assert.Equal(0, carousel.minimumWaitTime);
        OpenTab(window, "State");
        Toggle(window, "Test");
        RunUntil(() => station.getState() == StationController.State.ACTIVE, 120); // at once, not after the default 10 s
        ListenAtRide(window);

        // a colour picked for the ride in the colour window (opened from the ride's colour slot clicked) paints its parts
        OpenTab(window, "Settings");
        ColorPickerButton rideColors = window.GetComponentsInChildren<ColorPickerButton>().First(p => p.name == "Ride Colors");
        Press(rideColors.GetComponentsInChildren<Toggle>()[0]);
        ColorPickerWindow colorWindow = Object.FindObjectOfType<ColorPickerWindow>();
        Slider[] sliders = colorWindow.GetComponentsInChildren<Slider>();
        // Hue 2/3 (240°) at full saturation and value is pure blue.
        sliders.First(s => s.name == "hueSlider").value = 2f / 3f;
        sliders.First(s => s.name == "saturationSlider").value = 1f;
        sliders.First(s => s.name == "valueSlider").value = 1f;
        Color picked = carousel.GetComponent<CustomColors>().getColors()[0];
        Assert.True(picked == Color.blue, picked.ToString());
        MaterialPropertyBlock block = new MaterialPropertyBlock();
        carousel.mainAxis.GetComponent<Renderer>().GetPropertyBlock(block);
        Assert.Equal(picked, block.GetColor("_CustomColor1"));

        // ride music from the jukebox plays at the ride while it runs (heard with the camera following the ride) and
        // stops when it closes
        TMPro.TMP_Dropdown music = window.GetComponentsInChildren<TMPro.TMP_Dropdown>().First(d => d.name == "Ride Music");
        Assert.Equal(new[] { "None", "Carousel Waltz", "Coaster Rock" }, music.options.Select(o => o.text));
        // Index 1 is "Carousel Waltz", whose reference name drops the space.
        music.value = 1;
        Frames(2);
        Assert.Equal("CarouselWaltz", carousel.rideMusicReferenceName);
        Assert.True(Playing("Carousel Waltz"));
        OpenTab(window, "State");
        Toggle(window, "Close");
        Seconds(1f);
        Assert.False(Playing("Carousel Waltz"));
        AssertNoErrors();
    }

    [Fact]
    public void G33_CustomMp3MusicJoinsTheJukeboxAndPlaysAtTheRide()
    {
        // the park's start loads the player's songs into the jukebox: a second of a 660 Hz tone, 48 kHz stereo, made by
        // ffmpeg (LAME, with its Info frame) under the ID3v2.4 title "Harbour Polka"
        System.IO.Directory.CreateDirectory(GameController.customMusicPath);
        // The song is copied before the park starts, since the start loads the songs.
        System.IO.File.Copy(System.IO.Path.Combine(System.AppContext.BaseDirectory, "Game", "Data", "harbour-polka.mp3"), System.IO.Path.Combine(GameController.customMusicPath, "polka.mp3"));
        Carousel carousel = BuildCarousel(out AttractionInfoWindow window);

        // the ride's window offers it by its title among the songs
        Toggle(window, "Test");
        OpenTab(window, "Settings");
        TMPro.TMP_Dropdown music = window.GetComponentsInChildren<TMPro.TMP_Dropdown>().First(d => d.name == "Ride Music");
        Assert.Equal(new[] { "None", "Carousel Waltz", "Coaster Rock", "Harbour Polka" }, music.options.Select(o => o.text));
        // Index 3 is the player's song, after the two built-in ones.
        music.value = 3;
        Frames(2);
        Jukebox.IPlayableSong song = SoundAssetManager.Instance.rideJukebox.getSong(carousel.rideMusicReferenceName);
        Assert.Equal("Harbour Polka", song.songTitle);
        var cache = (System.Collections.Generic.Dictionary<string, object>)MiniJSON.Json.Deserialize(
            System.IO.File.ReadAllText(System.IO.Path.Combine(GameController.customMusicPath, "cache.json")));
        // The cache is keyed by the song's reference name.
        var data = (System.Collections.Generic.Dictionary<string, object>)cache[song.getReferenceName()]; // counted once, kept for later loads
        Assert.Equal(48000L, System.Convert.ToInt64(data["frequency"]));

        // the song's sound holds the file as a clip streamed from the decoder: the tone at its own pitch, up to the
        // clip's end (its length counts no frame of silence for the Info frame)
        AudioClip clip = (AudioClip)((Caldavo.MPlayable)song.songPlayEvent.mObject).PItems[0].Content;
        // clip.samples counts frames per channel, and the stereo data needs two floats for each
        // frame.
        float[] samples = new float[clip.samples * 2];
        Assert.True(clip.GetData(samples, 0));
        System.Collections.Generic.List<int> crossings = new System.Collections.Generic.List<int>(); // rising, left channel
        // Frames 4800 to 43200 at 48 kHz run from 0.1 s to 0.9 s, which keeps the tone's start and
        // end out of the count.
        for (int frame = 4800; frame < 43200; frame++)
            if (samples[2 * frame - 2] < 0f && samples[2 * frame] >= 0f)
                crossings.Add(frame);
        // Rising crossings n span n - 1 periods, so (n - 1) × 48000 over the frames from first to
        // last gives Hz. A 660 Hz tone has a period of about 72.7 frames and gives about 528
        // crossings in the 0.8 s scanned.
        Assert.InRange((crossings.Count - 1) * (float)clip.frequency / (crossings.Last() - crossings[0]), 655f, 665f);
        // The last float above 0.05 must lie within the final 1152 floats, which is 576 stereo
        // frames or 12 ms at 48 kHz. So the tone lasts up to the clip's end.
        Assert.InRange(System.Array.FindLastIndex(samples, v => System.Math.Abs(v) > 0.05f), samples.Length - 1152, samples.Length);

        // heard at the nearest zoom over the ride, as the built-in songs are
        ListenAtRide(window);
        Assert.True(Playing(clip.name));
        AssertNoErrors();
    }

    // the player zooms in and lets the camera follow the ride, where the ride's music is heard (a voice plays it audibly)
    private static void ListenAtRide(Component window)
    {
        GameController.Instance.cameraController.setZoomPercentage(0f, true);
        window.GetComponentsInChildren<Button>(true).First(b => b.name == "Follow").onClick.Invoke();
        Seconds(2f);
    }

    private static bool Playing(string clipName)
    {
        // A source at volume 0.01 or below counts as silent.
        return Object.FindObjectsOfType<AudioSource>().Any(a => a.isPlaying && a.clip != null && a.clip.name == clipName && a.volume > 0.01f);
    }

    // text typed into an input field of the window, ended as the player leaves the field
    private static void Type(Component window, string field, string text)
    {
        TMPro.TMP_InputField input = window.GetComponentsInChildren<TMPro.TMP_InputField>(true).First(f => f.name == field);
        input.text = text;
        // Setting text does not raise onEndEdit, so it is raised by hand to apply the value.
        input.onEndEdit.Invoke(text);
        Frames(1);
    }

    // the window's tab opened by its button
    private static void OpenTab(Component window, string title)
    {
        // Only buttons under "Tabs" are matched, so a same-named button elsewhere in the window is
        // never pressed.
        Press(window.GetComponentsInChildren<Button>().First(b => b.name == title && b.transform.parent.name == "Tabs"));
    }

    private static void Toggle(Component window, string name)
    {
        window.GetComponentsInChildren<Toggle>(true).First(t => t.name == name).isOn = true;
        Frames(1);
    }
}
