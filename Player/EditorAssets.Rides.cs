// The rides part's editor assets: flat rides (the carousel, its turning axis, horses and seats; a launched drop tower,
// its car, seats and sections; their waypoints and platform tiles), ride entrances and exits with their gates, the
// builders that place them, and the windows of the attraction builder and the ride's info window, put together from
// the game's real components as the editor's prefabs held them. Art is blank.
using System.Collections.Generic;
using Caldavo;
using Parkitect.UI;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static partial class EditorAssets
    {
        /// <summary>
        /// Builds every ride prefab into the dictionary, and the order of the steps matters. The
        /// entrance, exit, platform, cars, boat and Train must exist before the rides that hold
        /// them, and the Train is read back from the dictionary itself. Entries are written with
        /// the indexer, so a key set twice keeps its last value instead of throwing.
        /// </summary>
        static partial void prefabsRides(Dictionary<Prefabs, GameObject> prefabs)
        {
            // One Entrance and one Exit are made here and handed to the carousel, the drop tower,
            // the paddleboats and all three tracked rides, so a change to either shows on every
            // one of those rides.
            Entrance entrance = entranceExit<Entrance>(Prefabs.AttractionEntrance, "Ride Entrance");
            Exit exit = entranceExit<Exit>(Prefabs.AttractionExit, "Ride Exit");
            prefabs[Prefabs.AttractionEntrance] = entrance.gameObject;
            prefabs[Prefabs.AttractionExit] = exit.gameObject;
            // The flat ride platform tile is only stored in the dictionary; neither flat ride
            // below is handed it.
            prefabs[Prefabs.FlatRidePlatform] = flatRidePlatform().gameObject;
            prefabs[Prefabs.Carousel] = carousel(entrance, exit).gameObject;
            prefabs[Prefabs.LaunchedDropTower] = launchedDropTower(entrance, exit).gameObject;

            // The Track and Train prefabs get no further setup here; the Train entry is the one
            // the three tracked rides read back below.
            prefabs[Prefabs.Track] = prefab<Track4>(Prefabs.Track.ToString()).gameObject;
            // Each segment's second argument is its price, passed on to blockPrefab: a station
            // costs 20, a straight 10, a slope or plain curve 12, a left or right curve 14.
            prefabs[Prefabs.Station] = trackSegment<Station>(Prefabs.Station, 20f).gameObject;
            prefabs[Prefabs.Straight] = trackSegment<Straight4>(Prefabs.Straight, 10f).gameObject;
            prefabs[Prefabs.ChangeHeight] = trackSegment<ChangeHeight4>(Prefabs.ChangeHeight, 12f).gameObject;
            prefabs[Prefabs.Curve] = trackSegment<Curve4>(Prefabs.Curve, 12f).gameObject;
            prefabs[Prefabs.LeftCurve] = trackSegment<LeftCurve4>(Prefabs.LeftCurve, 14f).gameObject;
            prefabs[Prefabs.RightCurve] = trackSegment<RightCurve4>(Prefabs.RightCurve, 14f).gameObject;
            prefabs[Prefabs.Train] = prefab<Train>(Prefabs.Train.ToString()).gameObject;
            // Kept in a local because the mesh generators of the mini coaster, the junior coaster
            // and the monorail all point at this one station platform.
            StationPlatform platform = prefab<StationPlatform>(Prefabs.MiniCoasterStationPlatform.ToString());
            prefabs[Prefabs.MiniCoasterStationPlatform] = platform.gameObject;
            // These two cars are shared by the mini and the junior coaster, so both coasters' car
            // sets refer to the same two prefabs.
            Car leadCar = car(Prefabs.MiniCoasterLeadCar);
            Car car2 = car(Prefabs.MiniCoasterCar);
            prefabs[Prefabs.MiniCoasterLeadCar] = leadCar.gameObject;
            prefabs[Prefabs.MiniCoasterCar] = car2.gameObject;
            // The platform and the boat are built before the ride so that paddleboats() can store
            // them; the boat is also kept in the dictionary under its own key.
            BoatRidePlatform boatPlatform = boatRidePlatform();
            prefabs[Prefabs.PaddleboatsRidePlatform] = boatPlatform.gameObject;
            Boat paddleboat = boat(Prefabs.Paddleboat);
            prefabs[Prefabs.Paddleboat] = paddleboat.gameObject;
            prefabs[Prefabs.Paddleboats] = paddleboats(entrance, exit, boatPlatform, paddleboat).gameObject;
            // the clock over the paddleboats' station
            Deco clock = prefab<Deco>(Prefabs.AnalogClock.ToString());
            clock.setDisplayName("Analog Clock");
            prefabs[Prefabs.AnalogClock] = clock.gameObject;
            // The Train is fetched from the entry written above, and the indexer throws
            // KeyNotFoundException if that assignment is moved below this line. Both coasters call
            // miniCoaster with the same parts and differ only in key and name, so each gets its
            // own ride component, mesh generator and car set.
            prefabs[Prefabs.MiniCoaster] = miniCoaster(Prefabs.MiniCoaster, "Mini Coaster", entrance, exit, platform, leadCar, car2, prefabs[Prefabs.Train].GetComponent<Train>()).gameObject;
            // the coaster whose station the tutorial puts down
            prefabs[Prefabs.JuniorCoaster] = miniCoaster(Prefabs.JuniorCoaster, "Junior Coaster", entrance, exit, platform, leadCar, car2, prefabs[Prefabs.Train].GetComponent<Train>()).gameObject;
            // The monorail gets its own lead car and car, but shares the station platform and the
            // Train with the coasters.
            Car monorailLeadCar = car(Prefabs.MiniMonorailLeadCar);
            Car monorailCar = car(Prefabs.MiniMonorailCar);
            prefabs[Prefabs.MiniMonorailLeadCar] = monorailLeadCar.gameObject;
            prefabs[Prefabs.MiniMonorailCar] = monorailCar.gameObject;
            prefabs[Prefabs.MiniMonorail] = miniMonorail(entrance, exit, platform, monorailLeadCar, monorailCar, prefabs[Prefabs.Train].GetComponent<Train>()).gameObject;
        }

        // Paddleboats: boats that guests pedal around the water from the ride's station platform and back.
        private static Paddleboats paddleboats(Entrance entrance, Exit exit, BoatRidePlatform platform, Boat boat)
        {
            GameObject root = blank(Prefabs.Paddleboats.ToString());
            Paddleboats ride = root.AddComponent<Paddleboats>();
            ride.setDisplayName("Paddleboats");
            ride.categoryTag = "Attractions/Water Rides";
            // Price 600 and an entrance fee of 1.5; isStatic is false here as on every ride built
            // in this file.
            ride.price = 600f;
            ride.isStatic = false;
            ride.defaultEntranceFee = 1.5f;
            // The ratings are fixed numbers, unlike the coasters' curves: excitement 0.2,
            // intensity and nausea 0.05 each.
            ride.excitementRating = 0.2f;
            ride.intensityRating = 0.05f;
            ride.nauseaRating = 0.05f;
            ride.entranceGO = entrance;
            ride.exitGO = exit;
            ride.boatRidePlatformGO = platform;
            // Boat rides get the boat ride builder type for their entrance and exit, where flat
            // rides and tracked rides get their own.
            ride.entranceExitBuilderGO = entranceExitBuilder<BoatRideEntranceExitBuilder>();
            // The boat list is a ScriptableObject made in memory with only vehicleGO set; unlike
            // the tracked rides' car set it has no front vehicle and no train lengths, so every
            // boat uses this one prefab.
            CoasterCarInstantiator boats = ScriptableObject.CreateInstance<CoasterCarInstantiator>();
            boats.name = "Paddleboats Boats";
            boats.displayName = "Paddleboat";
            boats.vehicleGO = boat;
            ride.carTypes = new[] { boats };
            return ride;
        }

        private static BoatRidePlatform boatRidePlatform()
        {
            GameObject root = blank(Prefabs.PaddleboatsRidePlatform.ToString());
            // The component added is the paddleboats subclass, returned as its base
            // BoatRidePlatform, which the ride's boatRidePlatformGO field takes.
            BoatRidePlatform platform = root.AddComponent<BoatRidePlatformPaddleboats>();
            // Support pillars come from a prefab, while both handrail pieces are empty objects.
            platform.supportPillarGO = prefab<SupportPillar>("Boat Platform Support").gameObject;
            platform.handrailGO = blank("Boat Platform Handrail");
            platform.handrailEndGO = blank("Boat Platform Handrail End");
            return platform;
        }

        // A boat 0.8 long with two seats, the front one the driver's.
        private static Boat boat(Prefabs type)
        {
            GameObject root = blank(type.ToString());
            root.AddComponent<MeshFilter>();
            root.AddComponent<MeshRenderer>().sharedMaterial = material(type.ToString());
            Boat boat = root.AddComponent<Boat>();
            boat.offsetFront = 0.4f;
            boat.offsetBack = 0.4f;
            // This string must stay equal to the name given to the front seat child in the loop
            // below, since the two are set apart from each other.
            boat.drivingSeatName = "Seat Front";
            foreach (string seatName in new[] { "Seat Front", "Seat Back" })
            {
                // Both seats sit 0.1 above the origin; "Seat Front" is 0.1 forward on z and "Seat
                // Back" 0.1 behind, so they are 0.2 apart.
                child(seatName, root.transform).localPosition = new Vector3(0f, 0.1f, seatName == "Seat Front" ? 0.1f : -0.1f);
            }
            return boat;
        }

        // A tracked ride holding T: its name, category and price, its entrance and exit and their builder, its trains of
        // the given cars (a lead car and cars, two of them by default) and its track's mesh generator with its material
        // and station platform.
        private static T trackedRide<T, TGenerator>(Prefabs type, string displayName, string category, float price, Entrance entrance, Exit exit, Train train, StationPlatform platform, Car leadCar, Car car)
            where T : TrackedRide where TGenerator : MeshGenerator
        {
            T ride = blank(type.ToString()).AddComponent<T>();
            ride.setDisplayName(displayName);
            ride.categoryTag = category;
            ride.price = price;
            ride.isStatic = false;
            // Entrance fee 2 and maintenance 30 apply to every tracked ride; callers change values
            // only after this method returns, as the monorail does with its fee of 1.
            ride.defaultEntranceFee = 2f;
            ride.maintenanceCost = 30f;
            ride.entranceGO = entrance;
            ride.exitGO = exit;
            ride.entranceExitBuilderGO = entranceExitBuilder<TrackedRideEntranceExitBuilder>();
            ride.trainGO = train;
            // A banking limit of 0, while the track builder's banking slider spans -180 to 180
            // degrees; height steps are limited to 2 up and 2 down.
            ride.maxBankingAngle = 0;
            ride.maxDeltaHeightUp = 2f;
            ride.maxDeltaHeightDown = 2f;
            // The TGenerator is set up in the callback handed to PlayerLoopHost.LoadAsset, which
            // captures displayName and platform. With "Mini Coaster" the generator is named "Mini
            // Coaster Mesh Generator" and its materials are "Mini Coaster Track" and "Mini Coaster
            // Lift".
            ride.meshGenerator = PlayerLoopHost.LoadAsset<TGenerator>(generator =>
            {
                generator.name = displayName + " Mesh Generator";
                generator.material = material(displayName + " Track");
                generator.liftMaterial = material(displayName + " Lift");
                generator.stationPlatformGO = platform;
                // Two default custom colours, red then white.
                generator.customColors = new[] { Color.red, Color.white };
            });
            // Each ride gets a new SupportConfiguration with default values, so the rides don't
            // share one.
            ride.supportConfiguration = ScriptableObject.CreateInstance<SupportConfiguration>();
            // The car set is named after the ride, for example "Junior Coaster Cars";
            // frontVehicleGO holds the lead car and vehicleGO the plain car.
            CoasterCarInstantiator cars = ScriptableObject.CreateInstance<CoasterCarInstantiator>();
            cars.name = displayName + " Cars";
            cars.displayName = displayName + " Cars";
            cars.frontVehicleGO = leadCar;
            cars.vehicleGO = car;
            // Train length is counted in cars: 2 by default, from 1 up to 4.
            cars.defaultTrainLength = 2;
            cars.minTrainLength = 1;
            cars.maxTrainLength = 4;
            // This car set is the ride's only entry in carTypes.
            ride.carTypes = new[] { cars };
            return ride;
        }

        // A small coaster: laps to set, trains that wait one behind the other in its station (on up to a third of the
        // track), its ratings from what a test measures.
        private static Coaster miniCoaster(Prefabs type, string displayName, Entrance entrance, Exit exit, StationPlatform platform, Car leadCar, Car car, Train train)
        {
            // Price 400 in the coasters category; the settings after this call only add to what
            // trackedRide set.
            Coaster coaster = trackedRide<Coaster, MiniCoasterMeshGenerator>(type, displayName, "Attractions/Coasters", 400f, entrance, exit, train, platform, leadCar, car);
            coaster.canChangeLaps = true;
            coaster.trackLengthPercentageUsedForTrainSpawns = 0.3f;
            // plain rating curves: the excitement grows with the ride's minutes, direction changes a minute, drops,
            // inversions, seconds of airtime, top speed (m/s), vertical G, acceleration and average lateral G
            coaster.baseExcitement = 0.2f;
            // Each curve is AnimationCurve.Linear(start time, start value, end time, end value).
            // This one rises from 0 at 0 minutes to 0.2 at 2 minutes, so a 1 minute ride evaluates
            // to 0.1.
            coaster.rideLengthTimeContributionExcitement = AnimationCurve.Linear(0f, 0f, 2f, 0.2f);
            coaster.directionChangesPerMinuteContributionExcitement = AnimationCurve.Linear(0f, 0f, 20f, 0.05f);
            coaster.dropsContributionExcitement = AnimationCurve.Linear(0f, 0f, 5f, 0.15f);
            coaster.inversionsContributionExcitement = AnimationCurve.Linear(0f, 0f, 3f, 0.15f);
            coaster.airtimeContributionExcitement = AnimationCurve.Linear(0f, 0f, 5f, 0.1f);
            // Top speed has the largest end value of these curves, 0.3 at 15 m/s; 7.5 m/s gives
            // 0.15.
            coaster.velocityContributionExcitement = AnimationCurve.Linear(0f, 0f, 15f, 0.3f);
            // This is the only curve whose start is not 0: vertical G adds nothing at 1 G, 0.05 at
            // 2 G and 0.1 at 3 G.
            coaster.maxPositiveVertGContributionExcitement = AnimationCurve.Linear(1f, 0f, 3f, 0.1f);
            coaster.accelerationContributionExcitement = AnimationCurve.Linear(0f, 0f, 2f, 0.05f);
            coaster.averageLatGContributionExcitement = AnimationCurve.Linear(0f, 0f, 1f, 0.1f);
            return coaster;
        }

        // A mini monorail: its trains drive themselves between its stations at a steady speed.
        private static TransportRide miniMonorail(Entrance entrance, Exit exit, StationPlatform platform, Car leadCar, Car car, Train train)
        {
            // Price 500 in the transport category; the lines below overwrite trackedRide's fee of
            // 2 with 1 and set powered driving at a target velocity of 3 with an acceleration of
            // 1.
            TransportRide monorail = trackedRide<TransportRide, MiniMonorailMeshGenerator>(Prefabs.MiniMonorail, "Mini Monorail", "Attractions/Transport Rides", 500f, entrance, exit, train, platform, leadCar, car);
            monorail.defaultEntranceFee = 1f;
            monorail.isPowered = true;
            monorail.targetVelocity = 3f;
            monorail.accelerationVelocity = 1f;
            monorail.canHaveLifts = false;
            return monorail;
        }

        private static T trackSegment<T>(Prefabs type, float price) where T : TrackSegment4
        {
            // Segments are block prefabs on the coaster tracks layer; the MeshFilter and
            // MeshRenderer are added with no mesh and no material.
            T segment = blockPrefab<T>(type, type.ToString(), price, LayerMasks.ID_COASTER_TRACKS);
            segment.gameObject.AddComponent<MeshFilter>();
            segment.gameObject.AddComponent<MeshRenderer>();
            return segment;
        }

        // A car with two seats side by side.
        private static Car car(Prefabs type)
        {
            GameObject root = blank(type.ToString());
            // Cars go on the coaster cars layer, apart from the coaster tracks layer that the
            // segments use.
            root.layer = LayerMasks.ID_COASTER_CARS;
            root.AddComponent<MeshFilter>();
            root.AddComponent<MeshRenderer>().sharedMaterial = material(type.ToString());
            Car car = root.AddComponent<Car>();
            car.lengthAxis = 0.5f;
            car.offsetFront = 0.05f;
            car.offsetBack = 0.05f;
            for (int i = 0; i < 2; i++)
            {
                // "Seat 0" is at x -0.12 and "Seat 1" at +0.12, 0.24 apart; both are 0.2 up and
                // 0.25 back from the origin.
                child("Seat " + i, root.transform).localPosition = new Vector3(i == 0 ? -0.12f : 0.12f, 0.2f, -0.25f);
            }
            return car;
        }

        static partial void assetsRides(AssetManager assets)
        {
            assets.flatRideBuilderGO = flatRideBuilder();
            // The flat ride entrance and exit builder is kept on the AssetManager as well as on
            // each flat ride through flatRide().
            assets.flatRideEntranceExitBuilderGO = entranceExitBuilder<FlatRideEntranceExitBuilder>();
            assets.trackedRideBuilderGO = trackedRideBuilder();
            assets.boatRideBuilderGO = boatRideBuilder();
            // The BlueprintRenderer is added to the camera's own GameObject, and that component is
            // what the AssetManager stores.
            BlueprintRenderer blueprintRenderer = blank("Blueprint Camera").AddComponent<Camera>().gameObject.AddComponent<BlueprintRenderer>();
            blueprintRenderer.blueprintQuadGO = blank("Blueprint Quad");
            blueprintRenderer.blueprintQuadGO.AddComponent<MeshFilter>();
            // The blueprint quad gets an empty MeshFilter and a renderer with the "Blueprint"
            // material.
            blueprintRenderer.blueprintQuadGO.AddComponent<MeshRenderer>().sharedMaterial = material("Blueprint");
            assets.blueprintCameraGO = blueprintRenderer;
            assets.buildAreaIndicatorGO = buildAreaIndicator();
            // the pips over objects that need the player's attention (a ride's entrance with no path, a broken ride, ...)
            foreach (System.Reflection.FieldInfo field in typeof(AssetManager).GetFields())
            {
                if (field.FieldType == typeof(InfoPip))
                {
                    InfoPip infoPip = uiPrefab<InfoPip>(field.Name);
                    // Each pip gets an Image child called "Ring", and that image's RectTransform
                    // goes in the pip's ring field.
                    infoPip.ring = Scene.ui<Image>("Ring", infoPip.transform).rectTransform;
                    field.SetValue(assets, infoPip);
                }
            }
        }

        // The border drawn around a flat ride's area while it is placed.
        private static BuildAreaIndicator buildAreaIndicator()
        {
            GameObject root = blank("Build Area Indicator");
            // The four child names must match the BuildAreaIndicator's own field names, because
            // the loop below passes each child's name to Scene.set as the field to fill.
            foreach (string border in new[] { "borderXMin", "borderXMax", "borderZMin", "borderZMax" })
            {
                child(border, root.transform);
            }
            BuildAreaIndicator indicator = root.AddComponent<BuildAreaIndicator>();
            // Enumerating a Transform yields its direct children, which here are just the four
            // borders.
            foreach (Transform border in root.transform)
            {
                Scene.set(indicator, border.name, border.gameObject);
            }
            return indicator;
        }

        static partial void uiAssetsRides(UIAssetManager ui)
        {
            // The window and its shared panels are built first; the world handles and the two
            // helper calls at the end add the ride window's and the track segments' own panels.
            ui.attractionInfoWindowGO = attractionInfoWindow();
            ui.attractionSettingsPanelGO = attractionSettingsPanel();
            // These three panels are created through textPanel from type names held in strings, so
            // renaming or moving those classes breaks them without any compile error.
            ui.attractionTestResultsPanelGO = textPanel("Parkitect.UI.AttractionTestResultsPanel", "Test Results Panel");
            ui.attractionStatsPanelGO = textPanel("Parkitect.UI.AttractionStatsPanel", "Stats Panel");
            ui.attractionFinancePanelGO = textPanel("Parkitect.UI.AttractionFinancePanel", "Finance Panel");
            ui.flatRideColorSettingsPanelGO = flatRideColorsPanel();
            ui.attractionSettingNumberSliderUIGO = numberSliderSetting();
            ui.attractionSettingDurationUIGO = durationSetting();
            ui.attractionSettingToggleUIGO = toggleSetting();
            ui.trackBuilderWindowGO = trackBuilderWindow();
            // the handles in the world over a tower ride's top and a boat ride's station, dragged to raise or lower the
            // tower and to lengthen or shorten the station
            ui.towerRideHeightHandleGO = fillUI(uiPrefab<TowerRideHeightHandle>("Tower Ride Height Handle"));
            ui.boatRidestationLengthHandleGO = fillUI(uiPrefab<BoatRideStationLengthHandle>("Boat Ride Station Length Handle"));
            rideWindowPanels(ui);
            trackSegmentSettings(ui);
        }

        // The track builder: the shape of the next segment (curve, slope, banking, size), the station and the other
        // segment kinds, build and remove, the entrance and exit builders. A selected toggle clicked again builds.
        private static UIWindow trackBuilderWindow()
        {
            // The TrackBuilder component sits on the window object itself, next to a CanvasGroup.
            UIWindow window = window<UIWindow>("Track Builder", "TrackBuilder");
            Transform root = window.transform;
            root.gameObject.AddComponent<CanvasGroup>();
            TrackBuilder builder = root.gameObject.AddComponent<TrackBuilder>();
            ghostMaterials(builder, "Track Builder");
            builder.ghostTrainMaterial = material("Ghost Train");
            builder.currentlySelectedSegmentMaterial = material("Selected Segment");
            builder.buildDirectionIndicatorGO = blank("Build Direction Indicator");
            // coasterGO and ghostGO are plain RectTransform children of the window.
            builder.coasterGO = Scene.ui<RectTransform>("Coaster", root).gameObject;
            builder.ghostGO = Scene.ui<RectTransform>("Ghost", root).gameObject;

            Transform shape = Scene.ui<RectTransform>("Track Shape", root);
            builder.trackShapeModule = shape.gameObject;
            // allowSwitchOff lets the curve group stand with no toggle selected.
            builder.curveToggleGroup = Scene.ui<TrackBuilderToggleGroup>("Curves", shape);
            builder.curveToggleGroup.allowSwitchOff = true;
            List<CurveButton> curves = new List<CurveButton>();
            // The five angles give the toggles "Curve -90", "Curve -45", "Straight", "Curve 45"
            // and "Curve 90", and only Straight starts on. The list keeps this order, so Straight
            // is index 2, which is read below; changing the angle list means moving that index
            // with it.
            foreach (int angle in new[] { -90, -45, 0, 45, 90 })
            {
                CurveButton curve = shapeToggle<CurveButton>(angle == 0 ? "Straight" : "Curve " + angle, builder.curveToggleGroup, builder.onSelectedCurveChanged, angle == 0);
                curve.angle = angle;
                curves.Add(curve);
            }
            builder.curveButtons = curves.ToArray();
            // curves[2].toggle is the field that shapeToggle filled through Scene.set.
            builder.straightToggle = curves[2].toggle;
            builder.slopeToggleGroup = Scene.ui<TrackBuilderToggleGroup>("Slopes", shape);
            builder.slopeToggleGroup.allowSwitchOff = true;
            List<SlopeButton> slopes = new List<SlopeButton>();
            // Seven heights, with "Flat" for 0 at index 3, which is read below as flatToggle; the
            // same ordering rule as for the curves holds.
            foreach (float deltaHeight in new[] { -1f, -0.5f, -0.25f, 0f, 0.25f, 0.5f, 1f })
            {
                SlopeButton slope = shapeToggle<SlopeButton>(deltaHeight == 0f ? "Flat" : "Slope " + deltaHeight, builder.slopeToggleGroup, builder.onSelectedSlopeChanged, deltaHeight == 0f);
                slope.deltaHeight = deltaHeight;
                slopes.Add(slope);
            }
            builder.slopeButtons = slopes.ToArray();
            builder.flatToggle = slopes[3].toggle;

            Transform banking = Scene.ui<RectTransform>("Banking", root);
            builder.bankingModule = banking.gameObject;
            UIBankingAngleSlider bankingSlider = Scene.ui<UIBankingAngleSlider>("Banking Angle", banking);
            // The slider, with a range of -180 to 180 degrees, and the angle text go into the
            // angle slider's fields by name.
            Scene.set(bankingSlider, "slider", slider("Slider", bankingSlider.transform, -180f, 180f));
            Scene.set(bankingSlider, "angleText", Scene.ui<TextMeshProUGUI>("Angle", bankingSlider.transform));
            builder.resetBankingAngleButton = button("Reset Banking", banking, builder.resetBankingAngle);

            Transform modifiers = Scene.ui<RectTransform>("Segment Modifiers", root);
            // Lift, brake, block brake, holding brake and launch share this group, so at most one
            // of them is on, and allowSwitchOff lets all five be off. Station, car rotation, train
            // velocity and cannon aim lock join no group and switch on their own.
            builder.segmentModifiersToggleGroup = modifiers.gameObject.AddComponent<ToggleGroup>();
            builder.segmentModifiersToggleGroup.allowSwitchOff = true;
            ToggleGroup group = builder.segmentModifiersToggleGroup;
            builder.stationToggle = trackBuilderToggle("Station", modifiers, builder.changeUseStation);
            // The station toggle gets a second persistent listener, generateNewGhost, added after
            // changeUseStation.
            UnityEventTools.AddPersistentListener(builder.stationToggle.onValueChanged, builder.generateNewGhost);
            builder.liftToggle = trackBuilderToggle("Lift", modifiers, builder.changeUseLift, group);
            builder.brakeToggle = trackBuilderToggle("Brake", modifiers, builder.changeUseBrake, group);
            builder.blockBrakeToggle = trackBuilderToggle("Block Brake", modifiers, builder.changeUseBlockBrake, group);
            builder.holdingBrakeToggle = trackBuilderToggle("Holding Brake", modifiers, null, group);
            builder.launchToggle = trackBuilderToggle("Launch", modifiers, builder.changeUseLaunch, group);
            builder.changeCarRotationToggle = trackBuilderToggle("Car Rotation", modifiers, builder.changeUseChangeCarRotation);
            builder.changeTrainTargetVelocityToggle = trackBuilderToggle("Train Velocity", modifiers, builder.changeUseChangeTrainTargetVelocity);
            builder.changeCannonAimLockToggle = trackBuilderToggle("Cannon Aim Lock", modifiers, builder.changeUseChangeCannonAimLock);
            builder.buildSplashBattleTargetButton = button("Splash Battle Target", modifiers, builder.startBuildingSplashBattleTarget);

            Transform special = Scene.ui<RectTransform>("Special Segments", root);
            builder.specialSegmentModule = special.gameObject;
            // The entries group's own transform serves as specialSegmentContentPanel.
            builder.specialSegmentToggleGroup = Scene.ui<TrackBuilderToggleGroup>("Entries", special);
            builder.specialSegmentToggleGroup.allowSwitchOff = true;
            builder.specialSegmentContentPanel = builder.specialSegmentToggleGroup.transform;
            builder.specialSegmentSettingsPanel = Scene.ui<RectTransform>("Settings", special);
            // The entry is a separate UI prefab, not placed in the window. It carries a tooltip
            // and the TrackBuilderSpecialSegmentEntry component, and that component is what the
            // builder stores.
            TrackBuilderToggle entry = uiPrefab<TrackBuilderToggle>("Special Segment Entry");
            entry.gameObject.AddComponent<TrackBuilderTooltip>();
            builder.specialSegmentEntryGO = entry.gameObject.AddComponent<TrackBuilderSpecialSegmentEntry>();

            Transform size = Scene.ui<RectTransform>("Size", root);
            builder.segmentSizeInputField = Scene.ui<InputField>("Segment Size", size);
            // onEndEdit fires when an edit of the size field is finished, not on each keystroke.
            UnityEventTools.AddPersistentListener(builder.segmentSizeInputField.onEndEdit, builder.onChangeSegmentSize);
            builder.increaseSegmentSizeButton = Scene.ui<Button>("Increase Size", size);
            // Both buttons call changeSegmentSize through persistent int listeners: the increase
            // button passes 1 and the decrease button -1.
            UnityEventTools.AddIntPersistentListener(builder.increaseSegmentSizeButton.onClick, builder.changeSegmentSize, 1);
            builder.decreaseSegmentSizeButton = Scene.ui<Button>("Decrease Size", size);
            UnityEventTools.AddIntPersistentListener(builder.decreaseSegmentSizeButton.onClick, builder.changeSegmentSize, -1);

            // The remove button sits inside the removePanel CanvasGroup, not directly in the
            // window.
            builder.removePanel = Scene.ui<CanvasGroup>("Remove", root);
            button("Remove Segment", builder.removePanel.transform, builder.remove);
            // These three buttons are wired to the builder but kept in no field.
            button("Build Entrance", root, builder.startBuildingEntrance);
            button("Build Exit", root, builder.startBuildingExit);
            button("Follow", root, builder.follow);
            builder.showHeightMarksToggle = toggle("Show Heightmarks", root, builder.changeShowHeightmarks);
            builder.showGhostStatsToggle = toggle("Show Ghost Stats", root, builder.changeShowGhostStats);
            // The control is made as a TMP_Dropdown, and the stored value is the
            // TrackedRideVisualizerSelectionDropdown added on top of it.
            builder.visualizerSelectionDropdown = Scene.ui<TMP_Dropdown>("Visualizer", root).gameObject.AddComponent<TrackedRideVisualizerSelectionDropdown>();
            return window;
        }

        // A toggle of the track builder with its tooltip (titled by its name), which tells why it is greyed out.
        private static TrackBuilderToggle trackBuilderToggle(string name, Transform parent, UnityEngine.Events.UnityAction<bool> onChanged, ToggleGroup group = null, bool isOn = false)
        {
            // The tooltip's title is the same name the toggle carries.
            TrackBuilderToggle toggle = toggle<TrackBuilderToggle>(name, parent, onChanged, group, isOn);
            toggle.gameObject.AddComponent<TrackBuilderTooltip>().title = name;
            return toggle;
        }

        private static T shapeToggle<T>(string name, ToggleGroup group, UnityEngine.Events.UnityAction<bool> onChanged, bool isOn) where T : Component
        {
            // The toggle is made under the group's own transform and joined to the group, and T
            // goes on the same GameObject. Scene.set writes the toggle into T's field "toggle",
            // which trackBuilderWindow reads back as .toggle.
            TrackBuilderToggle toggle = trackBuilderToggle(name, group.transform, onChanged, group, isOn);
            T button = toggle.gameObject.AddComponent<T>();
            Scene.set(button, "toggle", toggle);
            return button;
        }

        // The window of an attraction with its tabs: its state (open, test, close, entrance fee, entrance and exit
        // builders), its settings panels and its stats panels, each a tab the window hands the attraction to.
        private static AttractionInfoWindow attractionInfoWindow()
        {
            // Three tabs are made, in order State, Settings, Stats, from the tab strip and content
            // area that tabGroup returns through its out parameters.
            AttractionInfoWindow window = window<AttractionInfoWindow>("Attraction Info Window", "Attraction", "AttractionInfoWindow");
            Transform root = window.transform;
            // Scene.set stores the button's GameObject here, not the Button itself.
            Scene.set(window, "trackedRideGraphsButton", Scene.ui<Button>("Graphs", root).gameObject);
            RectTransform tabs;
            RectTransform content;
            tabGroup(window, out tabs, out content);

            AttractionStateTab state = tab<AttractionStateTab>(tabs, content, "State");
            Scene.set(state, "infoText", Scene.ui<TextMeshProUGUI>("Info", state.transform));
            Scene.set(state, "entranceFeeInput", priceField("Entrance Fee", state.transform, state.onChangeEntranceFee, 100f));
            AttractionStatusToggles toggles = Scene.ui<AttractionStatusToggles>("Status", state.transform);
            // Open, Test and Close share one ToggleGroup, so only one of them can be on at a time.
            ToggleGroup group = toggles.gameObject.AddComponent<ToggleGroup>();
            Scene.set(toggles, "openedToggle", toggle("Open", group.transform, toggles.onChangeOpened, group));
            Scene.set(toggles, "testingToggle", toggle("Test", group.transform, toggles.onChangeTesting, group));
            Scene.set(toggles, "closedToggle", toggle("Close", group.transform, toggles.onChangeClosed, group));
            Scene.set(state, "attractionStatusToggles", toggles);
            // Each of these buttons calls its handler on the state tab and is also stored in a
            // named field of the tab; the Follow button below is wired but not stored.
            Scene.set(state, "buildEntranceButton", button("Build Entrance", state.transform, state.buildEntrance));
            Scene.set(state, "buildExitButton", button("Build Exit", state.transform, state.buildExit));
            Scene.set(state, "demolishButton", button("Demolish", state.transform, state.demolish));
            Scene.set(state, "saveBlueprintButton", button("Save Blueprint", state.transform, state.saveBlueprint));
            Scene.set(state, "editRideButton", button("Edit Ride", state.transform, state.editRide));
            button("Follow", state.transform, state.follow);
            Scene.set(state, "statusText", Scene.ui<TextMeshProUGUI>("Status Text", state.transform));
            Scene.set(state, "statusBackground", Scene.ui<Image>("Status Background", state.transform));

            // The settings and stats tabs each get only an empty "Content" RectTransform.
            AttractionSettingsTab settingsTab = tab<AttractionSettingsTab>(tabs, content, "Settings");
            Scene.set(settingsTab, "content", Scene.ui<RectTransform>("Content", settingsTab.transform));
            AttractionStatsTab statsTab = tab<AttractionStatsTab>(tabs, content, "Stats");
            Scene.set(statsTab, "content", Scene.ui<RectTransform>("Content", statsTab.transform));
            return window;
        }

        // The panels that a tracked or boat ride's window adds to its settings and stats tabs (colours, trains or boats
        // and laps, the coaster's measurements), the entries of the stations a station waits for, their lines in the
        // world, and the labels of a coaster's measurements along its track. The vehicle panels' sliders get their
        // listeners from the panels themselves.
        private static void rideWindowPanels(UIAssetManager ui)
        {
            // The tracked rides' colours panel gets two pickers, vehicle and track, while the boat
            // rides' panel gets only the vehicle picker.
            ui.trackedRideColorsSettingsPanelGO = vehicleColorsPanel<TrackedRideColorsPanel>("Tracked Ride Colors Panel", "vehicleColorPickerButton", "trackColorPickerButton");
            ui.boatRideColorsSettingsPanelGO = vehicleColorsPanel<VehicleRideColorsPanel>("Boat Ride Colors Panel", "vehicleColorPickerButton");
            ui.trackedRideTrainSettingsPanelGO = vehicleSettingsPanel<TrackedRideTrainSettingsPanel>("Tracked Ride Train Settings Panel");
            ui.boatRideBoatSettingsPanelGO = vehicleSettingsPanel<VehicleRideVehicleSettingsPanel>("Boat Ride Boat Settings Panel");
            TrackedRideLapsSettingsPanel laps = fillUI(uiPrefab<TrackedRideLapsSettingsPanel>("Tracked Ride Laps Settings Panel"));
            // The laps slider feeds onLapsCountChanged over a range of 1 to 10.
            wireSlider(laps, "lapsCountSlider", laps.onLapsCountChanged, 1f, 10f);
            ui.trackedRideLapsSettingsPanelGO = (RectTransform)laps.transform;
            ui.trackedRideStatsPanelGO = (RectTransform)fillUI(uiPrefab<TrackedRideStatsPanel>("Tracked Ride Stats Panel")).transform;

            SynchronizedStationEntry entry = uiPrefab<SynchronizedStationEntry>("Synchronized Station Entry");
            // The button's child name is the field name "otherStationSelectButton" as well.
            Scene.set(entry, "otherStationSelectButton", button("otherStationSelectButton", entry.transform, entry.onStartSelectingOtherStation));
            wireDropdown(fillUI(entry), "attractionStationSelectDropdown", entry.onChangeAttractionStation);
            button("Delete", entry.transform, entry.onDelete);
            ui.synchronizedStationEntryGO = entry;
            SynchronizedStationsVisualization visualization = prefab<SynchronizedStationsVisualization>("Synchronized Stations Visualization");
            // GetComponent returns null when the component is absent, and the next line uses the
            // result directly, so the visualization prefab must also carry a
            // ConnectionsVisualization.
            ConnectionsVisualization connections = visualization.GetComponent<ConnectionsVisualization>();
            connections.connectionLineMaterial = material("Synchronized Stations Line");
            connections.positionMarkerGO = blank("Synchronized Station Marker");
            ui.synchronizedStationsVisualizationGO = visualization;
            ui.coasterStatLabelGO = fillUI(uiPrefab<CoasterStatLabel>("Coaster Stat Label"));
        }

        // a vehicle ride's colours panel with its colour pickers (the cars', a tracked ride's track's)
        private static RectTransform vehicleColorsPanel<T>(string name, params string[] pickers) where T : VehicleRideColorsPanel
        {
            T panel = uiPrefab<T>(name);
            // Each name in pickers serves both as the picker's child name and as the panel field
            // it is stored in, so the strings must match the panel's field names.
            foreach (string picker in pickers)
            {
                Scene.set(panel, picker, colorPickerButton(picker, panel.transform));
            }
            return (RectTransform)fillUI(panel).transform;
        }

        // a vehicle ride's vehicles panel: the car type, how many trains or boats (and a tracked ride's train length),
        // the note that the ride has to be closed first
        private static RectTransform vehicleSettingsPanel<T>(string name) where T : VehicleRideVehicleSettingsPanel
        {
            T panel = uiPrefab<T>(name);
            // The close-first note is built and filled before the panel itself is filled and its
            // car type dropdown wired.
            Scene.set(panel, "closeFirstInfoPanel", fillUI(Scene.ui<CloseAttractionInfoPanel>("closeFirstInfoPanel", panel.transform)));
            wireDropdown(fillUI(panel), "vehicleTypesDropdown", panel.onCarTypeChanged);
            return (RectTransform)panel.transform;
        }

        // The settings in the world at a special track segment's end: a car rotation's angle, a train's target speed, a
        // launch's speed (and a linear motor launch's acceleration), a holding brake's time.
        private static void trackSegmentSettings(UIAssetManager ui)
        {
            // Each settings object is stored on the UI asset manager as its component.
            ChangeCarRotationSettingsUI carRotation = uiPrefab<ChangeCarRotationSettingsUI>("Change Car Rotation Settings");
            Scene.set(carRotation, "angleSlider", fillUI(Scene.ui<UIBankingAngleSlider>("angleSlider", carRotation.transform)));
            ui.changeCarRotationSettingsUIGO = carRotation;
            ChangeTrainTargetVelocitySettingsUI velocity = uiPrefab<ChangeTrainTargetVelocitySettingsUI>("Change Train Target Velocity Settings");
            UIUnitInputField speed = unitField<UIUnitInputField>("speedInput", velocity, "inputValidator");
            // The speed field's TMP_InputField onValueChanged feeds velocity.onValueChanged; the
            // launch fields below get no listener here.
            UnityEventTools.AddPersistentListener(speed.GetComponent<TMP_InputField>().onValueChanged, velocity.onValueChanged);
            ui.changeTrainTargetVelocitySettingsUIGO = velocity;
            LaunchSpeedSettingsUI launch = uiPrefab<LaunchSpeedSettingsUI>("Launch Speed Settings");
            // The return value is not needed, because unitField has already stored the field and
            // its validator in the settings object.
            unitField<UIVelocityInputField>("targetSpeedInput", launch, "inputValidator");
            ui.launchSpeedSettingsUIGO = launch;
            LSMLaunchSpeedSettingsUI lsmLaunch = uiPrefab<LSMLaunchSpeedSettingsUI>("LSM Launch Speed Settings");
            // The LSM settings keep two validators under different field names, one for each
            // input.
            unitField<UIVelocityInputField>("targetSpeedInput", lsmLaunch, "speedInputValidator");
            unitField<UIVelocityInputField>("targetAccelerationInput", lsmLaunch, "accelerationInputValidator");
            ui.lsmLaunchSpeedSettingsUIGO = lsmLaunch;
            HoldingBrakeSettingsUI holdingBrake = uiPrefab<HoldingBrakeSettingsUI>("Holding Brake Settings");
            // holdingDurationInput is a public field and is assigned directly.
            holdingBrake.holdingDurationInput = numberField("holdingDurationInput", holdingBrake.transform);
            ui.holdingBrakeSettingsUIGO = holdingBrake;
        }

        // a number field T of the settings (its input with the validator that keeps it in range) set to their fields
        private static T unitField<T>(string field, Component settings, string validatorField) where T : UIUnitInputField
        {
            // The field argument names both the child input and the member of settings that
            // receives T; validatorField names the member that receives the
            // InputFieldValidatorFloat. Both components sit on the input's own GameObject.
            TMP_InputField input = Scene.ui<TMP_InputField>(field, settings.transform);
            Scene.set(settings, validatorField, input.gameObject.AddComponent<InputFieldValidatorFloat>());
            T unitField = input.gameObject.AddComponent<T>();
            Scene.set(settings, field, unitField);
            return unitField;
        }

        // The general settings of an attraction: ride music and its volume, waiting times, maintenance.
        private static RectTransform attractionSettingsPanel()
        {
            RectTransform root = uiPrefab("Attraction Settings Panel");
            // The panel component goes on the root, and each control is a child of root stored
            // into one of the panel's fields by name.
            AttractionSettingsPanel panel = root.gameObject.AddComponent<AttractionSettingsPanel>();
            Scene.set(panel, "rideMusicDropdown", dropdown("Ride Music", root, panel.onRideMusicChanged));
            // Ride music volume runs from 0 to 20.
            Slider volume = slider("Ride Music Volume", root, 0f, 20f);
            UnityEventTools.AddPersistentListener(volume.onValueChanged, (UnityEngine.Events.UnityAction)panel.onRideMusicVolumeChanged);
            Scene.set(panel, "rideMusicVolumeSlider", volume);
            Scene.set(panel, "rideMusicVolumeValue", Scene.ui<TextMeshProUGUI>("Ride Music Volume Value", root));
            Scene.set(panel, "maintenanceIntervalInput", numberField("Maintenance Interval", root, panel.onMaintenanceIntervalChanged));
            // The safety slider's colour gradient is a new in-memory PaletteGradient that wraps an
            // empty Gradient.
            PaletteGradient safetyGradient = ScriptableObject.CreateInstance<PaletteGradient>();
            safetyGradient.gradient = new Gradient();
            Scene.set(panel, "safetySliderColorPaletteGradient", safetyGradient);
            // The 0 to 1 safety slider gets no listener here, unlike the volume, chain lift and
            // budget sliders.
            Scene.set(panel, "safetySlider", slider("Safety", root, 0f, 1f));
            Scene.set(panel, "safetyLabel", Scene.ui<TextMeshProUGUI>("Safety Label", root));
            // The two wait-time inputs share the child name "Input" but sit under different
            // parents, and each parent is stored as well.
            RectTransform minimumWaitTime = Scene.ui<RectTransform>("Minimum Wait Time", root);
            Scene.set(panel, "minimumWaitTimeInput", numberField("Input", minimumWaitTime, panel.onMinimumWaitTimeChanged));
            Scene.set(panel, "minimumWaitTimeContent", minimumWaitTime);
            RectTransform maximumWaitTime = Scene.ui<RectTransform>("Maximum Wait Time", root);
            Scene.set(panel, "maximumWaitTimeInput", numberField("Input", maximumWaitTime, panel.onMaximumWaitTimeChanged));
            Scene.set(panel, "maximumWaitTimeContent", maximumWaitTime);
            Scene.set(panel, "additionalSafetyInfoText", Scene.ui<TextMeshProUGUI>("Safety Info", root));
            // The Maintain button calls triggerMaintenance and carries a JobStatusButton, and that
            // JobStatusButton is the stored value.
            Scene.set(panel, "maintainButton", button("Maintain", root, panel.triggerMaintenance).gameObject.AddComponent<JobStatusButton>());
            Scene.set(panel, "fillAmountWaitDropdown", dropdown("Fill Amount Wait", root, panel.onFillAmountWaitChanged));
            Scene.set(panel, "synchronizedStationsContent", Scene.ui<RectTransform>("Synchronized Stations", root));
            RectTransform chainLift = Scene.ui<RectTransform>("Chain Lift Speed", root);
            Scene.set(panel, "chainLiftSpeedSlider", slider("Slider", chainLift, 0f, 20f, panel.onChainLiftSpeedChanged));
            Scene.set(panel, "chainLiftSpeedContent", chainLift);
            Scene.set(panel, "chainLiftSpeedValue", Scene.ui<TextMeshProUGUI>("Value", chainLift));
            // With wholeNumbers on, the budget moves over 0 to 8 in whole steps, nine values in
            // all.
            Slider budget = slider("Maintenance Budget", root, 0f, 8f);
            budget.wholeNumbers = true;
            UnityEventTools.AddPersistentListener(budget.onValueChanged, panel.onBudgetChanged);
            Scene.set(panel, "maintenanceBudgetSlider", budget);
            Scene.set(panel, "maintenanceBudgetValue", Scene.ui<TextMeshProUGUI>("Maintenance Budget Value", root));
            return root;
        }

        // The colours of a flat ride, its fences and its lights.
        private static RectTransform flatRideColorsPanel()
        {
            RectTransform root = uiPrefab("Flat Ride Colors Panel");
            FlatRideColorsPanel panel = root.gameObject.AddComponent<FlatRideColorsPanel>();
            Scene.set(panel, "rideColorPickerButton", colorPickerButton("Ride Colors", root));
            Scene.set(panel, "disableFencesToggle", toggle("Disable Fences", root, panel.onDisableFencesChanged));
            // The light picker and the disable-lights toggle are children of "Light Colors", and
            // that panel is itself stored.
            RectTransform lights = Scene.ui<RectTransform>("Light Colors", root);
            Scene.set(panel, "lightColorSettingsPanel", lights);
            Scene.set(panel, "lightColorPickerButton", colorPickerButton("Light Color Picker", lights));
            Scene.set(panel, "disableLightsToggle", toggle("Disable Lights", lights, panel.onDisableLightsChanged));
            return root;
        }

        // The slider of a number setting of an attraction (e.g. its rounds).
        private static AttractionSettingNumberSliderUI numberSliderSetting()
        {
            RectTransform root = uiPrefab("Attraction Setting Number Slider");
            AttractionSettingNumberSliderUI setting = root.gameObject.AddComponent<AttractionSettingNumberSliderUI>();
            Scene.set(setting, "labelText", Scene.ui<TextMeshProUGUI>("Label", root));
            Scene.set(setting, "numberText", Scene.ui<TextMeshProUGUI>("Number", root));
            // As built, whole steps over 0 to 1 leave only the values 0 and 1.
            Slider numberSlider = slider("Slider", root, 0f, 1f);
            numberSlider.wholeNumbers = true;
            UnityEventTools.AddPersistentListener(numberSlider.onValueChanged, setting.onValueChanged);
            Scene.set(setting, "numberSlider", numberSlider);
            return setting;
        }

        // The slider of an attraction's ride duration, in steps of 15 seconds.
        private static AttractionSettingDurationUI durationSetting()
        {
            RectTransform root = uiPrefab("Attraction Setting Duration");
            AttractionSettingDurationUI setting = root.gameObject.AddComponent<AttractionSettingDurationUI>();
            Scene.set(setting, "labelText", Scene.ui<TextMeshProUGUI>("Label", root));
            Scene.set(setting, "durationText", Scene.ui<TextMeshProUGUI>("Duration", root));
            // Unlike the number slider, this slider takes continuous values from 0 to 1.
            Scene.set(setting, "durationSlider", slider("Slider", root, 0f, 1f, setting.onDurationChanged));
            return setting;
        }

        // The switch of an on/off setting of an attraction.
        private static AttractionSettingToggleUI toggleSetting()
        {
            RectTransform root = uiPrefab("Attraction Setting Toggle");
            AttractionSettingToggleUI setting = root.gameObject.AddComponent<AttractionSettingToggleUI>();
            Scene.set(setting, "labelText", Scene.ui<TextMeshProUGUI>("Label", root));
            Scene.set(setting, "toggle", toggle("Toggle", root, setting.onValueChanged));
            return setting;
        }

        // a panel that writes its attraction's figures into one text (some of these classes are internal to the game)
        private static RectTransform textPanel(string typeName, string name)
        {
            RectTransform root = uiPrefab(name);
            // internalType turns the full type name into the type handed to AddComponent, so the
            // strings passed in must be exact full names.
            Component panel = root.gameObject.AddComponent(internalType(typeName));
            Scene.set(panel, "statsText", Scene.ui<TextMeshProUGUI>("Text", root));
            return root;
        }

        // The ride jukebox: the game's own songs (placeholder tunes) that rides can play; custom MP3 songs join them.
        static partial void soundAssetsRides(SoundAssetManager sound)
        {
            // The mixer group is read from sound before the jukebox is made, so
            // rideMusicMixerGroup must already be set when this runs; the callback and both songs
            // capture this value.
            MMixerGroup rideMusic = sound.rideMusicMixerGroup;
            sound.rideJukebox = PlayerLoopHost.LoadAsset<Jukebox>(jukebox =>
            {
                jukebox.name = "Ride Jukebox";
                jukebox.rideMusicMixerGroup = rideMusic;
                // The two songs pass 392 and 330 as tone's frequency.
                Scene.set(jukebox, "songs", new[] { song("Carousel Waltz", 392f, rideMusic), song("Coaster Rock", 330f, rideMusic) });
            });
        }

        private static Jukebox.Song song(string title, float frequency, MMixerGroup group)
        {
            // The Song key is the title with its spaces removed, so "Carousel Waltz" becomes
            // "CarouselWaltz", while title keeps the spaces.
            Jukebox.Song song = new Jukebox.Song(title.Replace(" ", string.Empty));
            song.title = title;
            song.songEvent = soundEvent(title, tone(title, frequency, 8f), true, group);
            return song;
        }

        // A flat ride of 4x4 tiles holding T: its name, category, price, entrance fee and ride duration, its entrance and
        // exit and their builder, a ring of points around its middle that people walk along to and from their seats,
        // its build volume.
        private static T flatRide<T>(Prefabs type, string displayName, string category, float price, float entranceFee, float duration, Entrance entrance, Exit exit) where T : FlatRide
        {
            GameObject root = blank(type.ToString());
            // Flat rides go on the flat rides layer.
            root.layer = LayerMasks.ID_FLAT_RIDES;
            Waypoints waypoints = root.AddComponent<Waypoints>();
            // Eight waypoints lie 45 degrees apart on a circle of radius 1.7: i=0 is at (0, 0,
            // 1.7), i=1 at about (1.2, 0, 1.2) and i=2 at (1.7, 0, 0). Each links to its two
            // neighbours, (i+1)%8 and (i+7)%8, so 0 links to 1 and 7, and 7 links to 0 and 6,
            // which closes the ring.
            for (int i = 0; i < 8; i++)
            {
                Waypoint waypoint = new Waypoint();
                waypoint.localPosition = Quaternion.Euler(0f, i * 45f, 0f) * new Vector3(0f, 0f, 1.7f);
                waypoint.connectedTo.Add((i + 1) % 8);
                waypoint.connectedTo.Add((i + 7) % 8);
                waypoints.waypoints.Add(waypoint);
            }
            T ride = root.AddComponent<T>();
            ride.setDisplayName(displayName);
            ride.categoryTag = category;
            ride.price = price;
            ride.isStatic = false;
            // collidesWith covers the build volume and terrain layers.
            ride.collidesWith = BoundingVolume.Layers.Buildvolume | BoundingVolume.Layers.Terrain;
            // 4 by 4 tiles. The bounding box below is 3.98 wide each way, 0.02 under that size,
            // and is centred 1 up with a height of 2, so it spans 0 to 2.
            ride.xSize = 4;
            ride.zSize = 4;
            ride.defaultEntranceFee = entranceFee;
            ride.approximateRideDuration = duration;
            ride.maintenanceCost = 20f;
            ride.entranceGO = entrance;
            ride.exitGO = exit;
            ride.entranceExitBuilderGO = entranceExitBuilder<FlatRideEntranceExitBuilder>();
            // This box is on both the build volume and the selectable layers.
            boundingBox(root, BoundingVolume.Layers.Buildvolume | BoundingVolume.Layers.Selectable, new Vector3(0f, 1f, 0f), new Vector3(3.98f, 2f, 3.98f));
            return ride;
        }

        // The carousel: a turning axis with four horses, each with a seat.
        private static Carousel carousel(Entrance entrance, Exit exit)
        {
            // Price 1600, fee 1.5 and ride duration 25, in the calm rides category.
            Carousel carousel = flatRide<Carousel>(Prefabs.Carousel, "Carousel", "Attractions/Calm Rides", 1600f, 1.5f, 25f, entrance, exit);
            carousel.excitementRating = 0.25f;
            carousel.intensityRating = 0.1f;
            carousel.nauseaRating = 0.15f;

            Transform axis = child("Main Axis", carousel.transform);
            carousel.mainAxis = axis;
            axis.gameObject.AddComponent<MeshFilter>();
            // The axis material is a new Material on the shader found by the name
            // "Parkitect/CustomColorsDiffuse". The CustomColors on the ride root gets two default
            // colours, a red and a yellow.
            axis.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Parkitect/CustomColorsDiffuse")) { name = "Carousel" };
            CustomColors colors = carousel.gameObject.AddComponent<CustomColors>();
            Scene.set(colors, "customColors", new[] { new Color(0.8f, 0.1f, 0.1f), new Color(0.9f, 0.8f, 0.2f) });
            List<Transform> even = new List<Transform>();
            List<Transform> odd = new List<Transform>();
            for (int i = 0; i < 4; i++)
            {
                Transform horse = child("Horse " + i, axis);
                // Horses sit 1.2 from the axis and 0.4 up, 90 degrees apart. Each is turned a
                // further 90 degrees, so horse 0 at (0, 0.4, 1.2) faces +x, along the circle
                // rather than outward.
                horse.localPosition = Quaternion.Euler(0f, i * 90f, 0f) * new Vector3(0f, 0.4f, 1.2f);
                horse.localRotation = Quaternion.Euler(0f, i * 90f + 90f, 0f);
                // Each seat is 0.3 above its horse.
                child("Seat", horse).localPosition = new Vector3(0f, 0.3f, 0f);
                (i % 2 == 0 ? even : odd).Add(horse);
            }
            // Horses 0 and 2 go in evenHorses and horses 1 and 3 in oddHorses, so each array holds
            // an opposite pair.
            carousel.evenHorses = even.ToArray();
            carousel.oddHorses = odd.ToArray();
            return carousel;
        }

        // A launched drop tower: a car with four seats facing out around the tower, launched up and dropped; the tower
        // is built of sections, as high as its height handle sets it while the ride is tested.
        private static LaunchedDropTower launchedDropTower(Entrance entrance, Exit exit)
        {
            // Price 2400, fee 2.5 and duration 30, in the thrill rides category.
            LaunchedDropTower tower = flatRide<LaunchedDropTower>(Prefabs.LaunchedDropTower, "Launched Drop Tower", "Attractions/Thrill Rides", 2400f, 2.5f, 30f, entrance, exit);
            tower.excitementRating = 0.55f;
            tower.intensityRating = 0.7f;
            tower.nauseaRating = 0.3f;
            Transform car = child("Car", tower.transform);
            for (int i = 0; i < 4; i++)
            {
                Transform seat = child("Seat " + i, car);
                // Seats are 0.8 out and 0.3 up, each turned by the same angle as its position, so
                // seat 0 at (0, 0.3, 0.8) faces +z, away from the tower.
                seat.localPosition = Quaternion.Euler(0f, i * 90f, 0f) * new Vector3(0f, 0.3f, 0.8f);
                seat.localRotation = Quaternion.Euler(0f, i * 90f, 0f);
            }
            // The car, the top section, the list of mid sections (one here) and the tower box go
            // into the tower's fields by name.
            Scene.set(tower, "car", car);
            Scene.set(tower, "topSectionGO", blank("Launched Drop Tower Top"));
            Scene.set(tower, "midSectionsGOs", new[] { blank("Launched Drop Tower Section") });
            // The tower box is 0.98 across, one tile, and is centred 1.55 up with a height of 2.9,
            // spanning about 0.1 to 3.0. It is on the build volume layer only, unlike the ride's
            // own box, which is also selectable.
            Scene.set(tower, "towerBoundingBox", boundingBox(tower.gameObject, BoundingVolume.Layers.Buildvolume, new Vector3(0f, 1.55f, 0f), new Vector3(0.98f, 2.9f, 0.98f)));
            return tower;
        }

        // A tile of a flat ride's platform: guests stand on it; entrances and exits are placed next to it.
        private static FlatRidePlatform flatRidePlatform()
        {
            GameObject root = blank(Prefabs.FlatRidePlatform.ToString());
            FlatRidePlatform platform = root.AddComponent<FlatRidePlatform>();
            platform.hasFences = false;
            return platform;
        }

        private static T entranceExit<T>(Prefabs type, string displayName) where T : EntranceExit
        {
            // Entrances and exits cost 50, and no layer is passed here, unlike for the track
            // segments.
            T entranceExit = blockPrefab<T>(type, displayName, 50f);
            entranceExit.gateGO = prefab<AttractionGate>(displayName + " Gate");
            // The as casts pick the pieces by kind: an Entrance gets a booth and a fence, an Exit
            // only a fence. Each piece is an empty object named after displayName, such as "Ride
            // Entrance Booth".
            Entrance entrance = entranceExit as Entrance;
            if (entrance != null)
            {
                entrance.boothGO = blank(displayName + " Booth");
                entrance.fenceGO = blank(displayName + " Fence");
            }
            Exit exit = entranceExit as Exit;
            if (exit != null)
            {
                exit.fenceGO = blank(displayName + " Fence");
            }
            // The box is one tile, 0.98 across and 1 high with its centre 0.5 up, so it spans 0 to
            // 1, on the build volume and selectable layers.
            boundingBox(entranceExit.gameObject, BoundingVolume.Layers.Buildvolume | BoundingVolume.Layers.Selectable, new Vector3(0f, 0.5f, 0f), new Vector3(0.98f, 1f, 0.98f));
            return entranceExit;
        }

        // the flat ride builder with its blueprint sprites and no-build indicator
        private static FlatRideBuilder flatRideBuilder()
        {
            FlatRideBuilder builder = builder<FlatRideBuilder>("Flat Ride Builder");
            // The three sprite and indicator pieces are empty objects named for their roles.
            builder.blueprintSpriteGO = blank("Blueprint Sprite");
            builder.blueprintNoBuildSpriteGO = blank("Blueprint No Build Sprite");
            builder.noBuildIndicatorGO = blank("No Build Indicator");
            return builder;
        }

        // the builder that places a tracked ride's first station, with its build indicators
        private static TrackedRideBuilder trackedRideBuilder()
        {
            TrackedRideBuilder builder = builder<TrackedRideBuilder>("Tracked Ride Builder");
            // The tracked ride builder and the boat ride builder get build indicators with the
            // same two names.
            builder.buildIndicatorGO = blank("Build Indicator");
            builder.buildIndicatorNoBuildGO = blank("Build Indicator No Build");
            return builder;
        }

        // the builder that places a boat ride's station on the water, with its build indicators
        private static BoatRideBuilder boatRideBuilder()
        {
            BoatRideBuilder builder = builder<BoatRideBuilder>("Boat Ride Builder");
            builder.buildIndicatorGO = blank("Build Indicator");
            builder.buildIndicatorNoBuildGO = blank("Build Indicator No Build");
            return builder;
        }

        /// <summary>The builder of a ride's entrances and exits, holding the builder T.</summary>
        private static T entranceExitBuilder<T>() where T : BlockBuilder
        {
            // All three kinds of entrance and exit builder are made under the same name, and
            // callers pick the kind through T. This is called from flatRide, trackedRide,
            // paddleboats and assetsRides.
            return blockBuilder<T>("Entrance Exit Builder");
        }
    }
}
