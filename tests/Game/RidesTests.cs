using System.Linq;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// G10 flat rides, G11 coasters, G12 boat and transport rides, G13 operating attractions, G33 ride music
public class RidesTests : GameTest
{
    // The stand-in engine has no mouse and no physics: these builders stand for the player's click, with the
    // mouse ray hitting the terrain (or the water on it) at Target. Everything else runs through the game's own builder code.
    private static Vector3 Target;
    private static bool Click;

    private static BuilderMousePositionInfo TerrainHit()
    {
        bool water = GameController.Instance.park.getTerrain(Target).hasWater();
        return new BuilderMousePositionInfo { hitSomething = true, hitPosition = Target, hitNormal = Vector3.up, hitLayerMask = 1 << (water ? LayerMasks.ID_WATER : LayerMasks.ID_TERRAIN) };
    }

    private class ClickingFlatRideBuilder : FlatRideBuilder
    {
        protected override bool checkIsMouseDown() { return Click; }
        protected override bool checkIsMouseUp() { bool up = Click; Click = false; return up; }
        protected override BuilderMousePositionInfo getHitInfo(Vector3 mousePosition, int layerMask) { return TerrainHit(); }
    }

    private class ClickingEntranceExitBuilder : FlatRideEntranceExitBuilder
    {
        protected override bool checkIsMouseDown() { return Click; }
        protected override bool checkIsMouseUp() { bool up = Click; Click = false; return up; }
        protected override BuilderMousePositionInfo getHitInfo(Vector3 mousePosition) { return TerrainHit(); }
    }

    private class ClickingBoatRideBuilder : BoatRideBuilder
    {
        protected override bool checkIsMouseDown() { return Click; }
        protected override bool checkIsMouseUp() { bool up = Click; Click = false; return up; }
        protected override BuilderMousePositionInfo getHitInfo(Vector3 mousePosition, int layerMask) { return TerrainHit(); }
    }

    private class ClickingBoatEntranceExitBuilder : BoatRideEntranceExitBuilder
    {
        protected override bool checkIsMouseDown() { return Click; }
        protected override bool checkIsMouseUp() { bool up = Click; Click = false; return up; }
        protected override BuilderMousePositionInfo getHitInfo(Vector3 mousePosition, int layerMask) { return TerrainHit(); }
    }

    // the menu bar's attractions button opens the attraction builder window
    private static AttractionBuilderTab OpenAttractionBuilder()
    {
        GameObject.Find("Attractions").GetComponent<Toggle>().isOn = true;
        Frames(2);
        return Object.FindObjectsOfType<AttractionBuilderTab>().First(t => t.isActiveAndEnabled);
    }

    // a click on a UI control, as the event system sends it
    private static void Press(Component control)
    {
        UnityEngine.EventSystems.ExecuteEvents.Execute(control.gameObject,
            new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left },
            UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
        Frames(1);
    }

    // selects the track builder's toggle, then clicks it again to build the segment
    private static void BuildSegment(Toggle toggle)
    {
        if (!toggle.isOn)
            Press(toggle);
        Press(toggle);
    }

    private static void ClickAt(Vector3 target)
    {
        LandPatch patch = Park.getTerrain(target);
        target.y = patch.hasWater() ? patch.WaterHeight : patch.getHighestHeight();
        Target = target;
        Frames(5);
        Click = true;
        Frames(2);
    }

    // builds a carousel through the attraction builder, with its entrance and exit, as the player places them
    private Carousel BuildCarousel(out AttractionInfoWindow window)
    {
        StartPark(mode: GameController.GameMode.NORMAL, settings: new ParkSettings { researchEnabled = false });
        AssetManager assets = ScriptableSingleton<AssetManager>.Instance;
        assets.flatRideBuilderGO = Player.EditorAssets.flatRideBuilder<ClickingFlatRideBuilder>();
        Carousel prefab = assets.getPrefab<Carousel>(Prefabs.Carousel);
        prefab.entranceExitBuilderGO = Player.EditorAssets.entranceExitBuilder<ClickingEntranceExitBuilder>();
        float money = Park.parkInfo.money;

        OpenAttractionBuilder().GetComponentsInChildren<AttractionBuilderEntry>().Single(e => e.item == prefab).button.onClick.Invoke();
        ClickAt(new Vector3(20f, 0f, 20f));
        AssertNoErrors();
        Carousel carousel = Park.getAttractions().OfType<Carousel>().Single();
        Assert.True(Park.parkInfo.money < money);

        // the ride's window opened and asks for the entrance, then the exit, next to the platform
        window = Object.FindObjectOfType<AttractionInfoWindow>();
        Assert.NotNull(window);
        Assert.False(carousel.canOpen(out string message));
        ClickAt(new Vector3(20.5f, 0f, 17.5f));
        ClickAt(new Vector3(19.5f, 0f, 17.5f));
        AssertNoErrors();
        Assert.True(carousel.canOpen(out message), message);
        return carousel;
    }

    [Fact]
    public void G10_FlatRideIsBuiltTestedAndOpened()
    {
        Carousel carousel = BuildCarousel(out AttractionInfoWindow window);
        StationController station = carousel.getStationControllers()[0];
        Assert.NotNull(station.getEntrance());
        Assert.NotNull(station.getExit());

        // fewer rounds in the settings tab; testing: happy bots ride, the axis turns over game time, the cycle is timed
        window.GetComponentInChildren<AttractionSettingNumberSliderUI>(true).GetComponentInChildren<Slider>(true).value = 2;
        GameController.Instance.setGameSpeed(3f);
        Toggle(window, "Test");
        Assert.Equal(Attraction.State.TESTING, carousel.state);
        Assert.Equal(4, Object.FindObjectsOfType<HappyBot>().Length); // one on each seat
        Quaternion rest = carousel.mainAxis.localRotation;
        RunUntil(() => station.getState() == StationController.State.ACTIVE, 600);
        Seconds(1f);
        Assert.NotEqual(rest, carousel.mainAxis.localRotation);
        RunUntil(() => !carousel.statsAreOutdated, 1500);
        Assert.InRange(carousel.duration, 45f, 65f); // two rounds at 15 degrees a second, with speeding up and braking
        Assert.True(Quaternion.Angle(rest, carousel.mainAxis.localRotation) < 1f);
        AssertNoErrors();

        Toggle(window, "Open");
        Assert.Equal(Attraction.State.OPENED, carousel.state);
        AssertNoErrors();
    }

    // The mini coaster, built as the player builds it with the mouse: the station placed through the attraction builder
    // on the ground in the middle of the tile, then a loop of eight segments built on from it with the track builder's own buttons;
    // the closed track opens the ride's window, which asks for the entrance and exit beside the station.
    internal static TrackedRide BuildMiniCoaster(Vector3 station)
    {
        TrackedRide prefab = ScriptableSingleton<AssetManager>.Instance.getPrefab<TrackedRide>(Prefabs.MiniCoaster);
        OpenAttractionBuilder().GetComponentsInChildren<AttractionBuilderEntry>().Single(e => e.item == prefab).button.onClick.Invoke();
        GameTest.ClickAt(station);
        TrackBuilder trackBuilder = Object.FindObjectOfType<TrackBuilder>();
        BuildSegment(trackBuilder.stationToggle);
        trackBuilder.stationToggle.isOn = false;
        Frames(1);
        Toggle left = trackBuilder.curveButtons.First(c => c.angle == -90).toggle;
        foreach (Toggle segment in new[] { left, left, trackBuilder.straightToggle, trackBuilder.straightToggle, left, left })
            BuildSegment(segment);
        foreach (Vector3 beside in new[] { station + Vector3.forward, station + new Vector3(-1f, 0f, 1f) })
        {
            // the ghost eases over to the mouse, turned to the station, before the click
            MouseTo(beside);
            Frames(30);
            GameTest.Click();
        }
        return Park.getAttractions().OfType<TrackedRide>().Single();
    }

    [Fact]
    public void G11_CoasterIsBuiltFromSegmentsTestedAndRated()
    {
        StartPark(mode: GameController.GameMode.NORMAL, settings: new ParkSettings { researchEnabled = false });
        float money = Park.parkInfo.money;
        TrackedRide coaster = BuildMiniCoaster(new Vector3(30.5f, Park.defaultLandHeight, 20.5f));
        AssertNoErrors();
        Assert.True(coaster.Track.isClosedTrack);
        Assert.Equal(8, coaster.Track.trackSegments.Count);
        Assert.True(Park.parkInfo.money < money - coaster.price);
        AttractionInfoWindow window = Object.FindObjectOfType<AttractionInfoWindow>();
        Assert.NotNull(window);
        Assert.True(coaster.canOpen(out string message), message);

        // testing: the train runs its laps and the ride is rated from what it measured
        GameController.Instance.setGameSpeed(3f);
        Toggle(window, "Test");
        Assert.Equal(Attraction.State.TESTING, coaster.state);
        Assert.Single(coaster.Track.trains);
        Train train = coaster.Track.trains[0];
        float position = train.currentTrackPosition;
        RunUntil(() => train.velocity > 0.5f, 900); // after the station's waiting time
        Assert.NotEqual(position, train.currentTrackPosition);
        RunUntil(() => !coaster.statsAreOutdated, 3600);
        Assert.InRange(coaster.stats.ratingExcitement, 0.001f, 1f);
        Assert.InRange(coaster.stats.ratingIntensity, 0.001f, 1f);
        Assert.InRange(coaster.stats.ratingNausea, 0f, 1f);
        Assert.True(coaster.stats.maxVelocity > 0f && coaster.stats.rideLengthDistance > 5f);
        AssertNoErrors();

        Toggle(window, "Open");
        Assert.Equal(Attraction.State.OPENED, coaster.state);
        AssertNoErrors();
    }

    // Paddleboats on a pond dug a unit deep into the land, the tiles within reach of the tile (43, 9), filled up to the
    // brim: the station goes on the water there, the entrance and exit beside its platform.
    private BoatRide BuildPaddleboats(int reach)
    {
        StartPark(mode: GameController.GameMode.NORMAL, settings: new ParkSettings { researchEnabled = false });
        for (int x = 43 - reach; x <= 43 + reach; x++)
            for (int z = 9 - reach; z <= 9 + reach; z++)
            {
                Park.getTerrain(x, z).h = new[] { 0f, 0f, 0f, 0f };
                Park.getTerrain(x, z).HeightDirty = true;
            }
        Frames(1);
        WaterFlooding.flood(new Vector3(43.5f, 1f, 9.5f));
        Assert.Equal(1f, Park.getTerrain(43 - reach, 9 + reach).WaterHeight);
        AssetManager assets = ScriptableSingleton<AssetManager>.Instance;
        assets.boatRideBuilderGO = Player.EditorAssets.boatRideBuilder<ClickingBoatRideBuilder>();
        BoatRide prefab = assets.getPrefab<BoatRide>(Prefabs.Paddleboats);
        prefab.entranceExitBuilderGO = Player.EditorAssets.entranceExitBuilder<ClickingBoatEntranceExitBuilder>();

        OpenAttractionBuilder().GetComponentsInChildren<AttractionBuilderEntry>().Single(e => e.item == prefab).button.onClick.Invoke();
        ClickAt(new Vector3(43.5f, 0f, 9.5f));
        Seconds(1f); // it lands
        AssertNoErrors();
        BoatRide ride = Park.getAttractions().OfType<BoatRide>().Single();
        Assert.True(ride.isPlacedOnWater());
        Assert.False(ride.canOpen(out string message));
        ClickAt(new Vector3(44.5f, 0f, 9.5f));
        ClickAt(new Vector3(42.5f, 0f, 9.5f));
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
        BuildPath(45, 9, 45, 9, Prefabs.Queue);
        Park.setState(Park.State.OPENED);
        RunUntil(() => ride.getGuestsOnRideCount() > 0 && !boat.isWaitingForPassengers(), 60 * 300);
        Vector3 docked = boat.transform.position;
        Seconds(10f);
        Assert.True(Vector3.Distance(boat.transform.position, docked) > 1f);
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
        Assert.StartsWith("No valid leavePosition on navmesh", Errors.Single());
        Errors.Clear();
        Assert.False(ride.canOpen(out string message));
        Assert.Contains("not enough space on the water", message);
    }

    [Fact]
    public void G13_PricesSettingsColoursAndMusicChangeTheRide()
    {
        Carousel carousel = BuildCarousel(out AttractionInfoWindow window);
        StationController station = carousel.getStationControllers()[0];

        // the entrance fee and the minimum waiting time are typed into the window's fields
        Type(window, "Entrance Fee", "3.5");
        Assert.Equal(3.5f, carousel.entranceFee);
        Type(window.GetComponentsInChildren<RectTransform>(true).First(t => t.name == "Minimum Wait Time"), "Input", "0");
        Assert.Equal(0, carousel.minimumWaitTime);
        Toggle(window, "Test");
        RunUntil(() => station.getState() == StationController.State.ACTIVE, 120); // at once, not after the default 10 s

        // a colour picked for the ride in the colour window (opened from the ride's colour slot clicked) paints its parts
        ColorPickerButton rideColors = window.GetComponentsInChildren<ColorPickerButton>(true).First(p => p.name == "Ride Colors");
        Assert.True(rideColors.isActiveAndEnabled);
        Press(rideColors.GetComponentsInChildren<Toggle>()[0]);
        ColorPickerWindow colorWindow = Object.FindObjectOfType<ColorPickerWindow>();
        Slider[] sliders = colorWindow.GetComponentsInChildren<Slider>();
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
        ListenAtRide(window);
        TMPro.TMP_Dropdown music = window.GetComponentsInChildren<TMPro.TMP_Dropdown>(true).First(d => d.name == "Ride Music");
        Assert.Equal(new[] { "None", "Carousel Waltz", "Coaster Rock" }, music.options.Select(o => o.text));
        music.value = 1;
        Frames(2);
        Assert.Equal("CarouselWaltz", carousel.rideMusicReferenceName);
        Assert.True(Playing("Carousel Waltz"));
        Toggle(window, "Close");
        Seconds(1f);
        Assert.False(Playing("Carousel Waltz"));
        AssertNoErrors();
    }

    [Fact]
    public void G33_CustomMp3MusicJoinsTheJukeboxAndPlaysAtTheRide()
    {
        // the park's start loads the player's songs into the jukebox
        System.IO.Directory.CreateDirectory(GameController.customMusicPath);
        System.IO.File.WriteAllBytes(System.IO.Path.Combine(GameController.customMusicPath, "tune.mp3"), Mp3("Test Tune", 40));
        Carousel carousel = BuildCarousel(out AttractionInfoWindow window);

        Jukebox.IPlayableSong song = SoundAssetManager.Instance.rideJukebox.getSongs().Single(s => s.songTitle == "Test Tune"); // the title from its ID3 tag
        var cache = (System.Collections.Generic.Dictionary<string, object>)MiniJSON.Json.Deserialize(
            System.IO.File.ReadAllText(System.IO.Path.Combine(GameController.customMusicPath, "cache.json")));
        var data = (System.Collections.Generic.Dictionary<string, object>)cache[song.getReferenceName()]; // counted once, kept for later loads
        Assert.Equal(40L * 1152, System.Convert.ToInt64(data["lengthSamples"]));
        Assert.Equal(44100L, System.Convert.ToInt64(data["frequency"]));

        // the ride's window offers it among the songs; chosen, the ride plays the decoded file
        Toggle(window, "Test");
        TMPro.TMP_Dropdown music = window.GetComponentsInChildren<TMPro.TMP_Dropdown>(true).First(d => d.name == "Ride Music");
        music.value = music.options.FindIndex(o => o.text == "Test Tune");
        Frames(2);
        Assert.Equal(song.getReferenceName(), carousel.rideMusicReferenceName);
        // the song's sound holds the file as a clip streamed from the decoder (heard within the listener's range)
        AudioClip clip = (AudioClip)((Caldavo.MPlayable)song.songPlayEvent.mObject).PItems[0].Content;
        Assert.Equal("Test Tune", clip.name);
        Assert.Equal(40 * 1152, clip.samples);
        float[] samples = new float[1152];
        Assert.True(clip.GetData(samples, 0));
        Assert.All(samples, v => Assert.Equal(0f, v)); // the frames hold silence
        AssertNoErrors();
    }

    // an MPEG-1 layer III file of silent mono frames (44.1 kHz, 128 kbit/s) behind an ID3v2.3 title tag
    private static byte[] Mp3(string title, int frames)
    {
        var bytes = new System.Collections.Generic.List<byte>();
        byte[] text = System.Text.Encoding.ASCII.GetBytes(title);
        int frameSize = text.Length + 1;
        bytes.AddRange(new byte[] { (byte)'I', (byte)'D', (byte)'3', 3, 0, 0, 0, 0, 0, (byte)(10 + frameSize) });
        bytes.AddRange(new byte[] { (byte)'T', (byte)'I', (byte)'T', (byte)'2', 0, 0, 0, (byte)frameSize, 0, 0, 0 });
        bytes.AddRange(text);
        for (int i = 0; i < frames; i++)
        {
            byte[] frame = new byte[417];
            frame[0] = 0xFF;
            frame[1] = 0xFB;
            frame[2] = 0x90;
            frame[3] = 0xC0;
            bytes.AddRange(frame);
        }
        return bytes.ToArray();
    }

    // the player zooms in and lets the camera follow the ride, where the ride's music is heard
    private static void ListenAtRide(Component window)
    {
        GameController.Instance.cameraController.setZoomPercentage(0f, true);
        window.GetComponentsInChildren<Button>(true).First(b => b.name == "Follow").onClick.Invoke();
        Seconds(2f);
    }

    private static bool Playing(string clipName)
    {
        return Object.FindObjectsOfType<AudioSource>().Any(a => a.isPlaying && a.clip != null && a.clip.name == clipName);
    }

    // text typed into an input field of the window, ended as the player leaves the field
    private static void Type(Component window, string field, string text)
    {
        TMPro.TMP_InputField input = window.GetComponentsInChildren<TMPro.TMP_InputField>(true).First(f => f.name == field);
        input.text = text;
        input.onEndEdit.Invoke(text);
        Frames(1);
    }

    private static void Toggle(Component window, string name)
    {
        window.GetComponentsInChildren<Toggle>(true).First(t => t.name == name).isOn = true;
        Frames(1);
    }
}
