// The people part's editor assets: the guest and staff prefabs with their skeleton, body parts and baked
// animations; the park entrance and the guest spawn; a food shop and a drinks shop with their products and
// ingredients, and the shop's window; the utility buildings of the supply chain (depot, deliveries building, trash
// chute) with their pads, their builder and windows; the builders of the park entrance and the guests' spawn; the
// windows of guests, employees and zones with their tabs and entries. They are put together from the game's real
// components as the editor's prefabs held them; art (meshes, materials) is blank.
using System;
using System.Collections.Generic;
using System.Reflection;
using Parkitect.UI;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Player
{
    public static partial class EditorAssets
    {
        /// <summary>
        /// Bone names shared by every body part's skinned renderer, in the order bodyPartPrefab
        /// fills its bones array. Index 0, "Hips", becomes the root bone. personPrefab builds the
        /// same names on the person itself, but as a nested hierarchy.
        /// </summary>
        private static readonly string[] personSkeleton = { "Hips", "Spine", "Head", "Hand.L", "Hand.R", "Butt" };

        /// <summary>
        /// Fills the prefab table keyed by the Prefabs enum. assetsPeople reads
        /// TrashDumpStandalone, DeliveriesPadStandalone and Vomit1 back from the serializable
        /// prefabs container by their enum index, so those entries must be in that container before
        /// it runs. Each resource and costume created here is queued in referenceables until
        /// registerReferenceables moves it.
        /// </summary>
        static partial void prefabsPeople(Dictionary<Prefabs, GameObject> prefabs)
        {
            // The guest goes straight through personPrefab, without the wage and costume that
            // employeePrefab adds for staff.
            prefabs[Prefabs.Guest] = personPrefab<Guest>(Prefabs.Guest).gameObject;
            // Both entrances are sized in tiles (1 by 2 and 7 by 2), have no employee entrance and
            // cost 0, so utilityBuildingPrefab gives them a maintenance cost of 0 / 20 = 0.
            prefabs[Prefabs.ParkEntranceSmall] = utilityBuildingPrefab<ParkEntranceBuildingSmall>(Prefabs.ParkEntranceSmall, "Park Entrance", 1, 2, false, 0f).gameObject;
            prefabs[Prefabs.ParkEntrance] = utilityBuildingPrefab<ParkEntranceBuildingBig>(Prefabs.ParkEntrance, "Big Park Entrance", 7, 2, false, 0f).gameObject;
            prefabs[Prefabs.GuestEntrance] = guestEntrancePrefab();
            prefabs[Prefabs.UtilityBuildingPlatform] = blockPrefab<UtilityBuildingPlatform>(Prefabs.UtilityBuildingPlatform, "Platform", 0f).gameObject;
            // The spawn is kept in a local because the builder below takes the Spawn component
            // itself, not only its GameObject.
            Spawn spawn = blockPrefab<Spawn>(Prefabs.Spawn, "Spawn", 0f);
            // Scene.set writes the component's fields by name. Here the indicator object and an
            // offset that lifts it half a unit above the spawn are set.
            Scene.set(spawn, "spawnIndicatorGO", blank("Spawn Indicator"));
            Scene.set(spawn, "spawnIndicatorOffset", new Vector3(0f, 0.5f, 0f));
            prefabs[Prefabs.Spawn] = spawn.gameObject;
            // The builder is published through spawnBuilderGO, and its spawnGO points at the spawn
            // prefab built just above.
            spawnBuilderGO = builder<SpawnBuilder>("Spawn Builder");
            spawnBuilderGO.spawnGO = spawn;

            prefabs[Prefabs.ParkTicket] = itemPrefab<ParkTicket>(Prefabs.ParkTicket, "Park Ticket").gameObject;
            // The three backpacks share the Backpack component and the BACK location. They differ
            // only by enum key and display name, and wearablePrefab gives each an empty ingredient
            // list.
            prefabs[Prefabs.BackpackHome] = wearablePrefab<Backpack>(Prefabs.BackpackHome, "Backpack", WearableProduct.BodyLocation.BACK).gameObject;
            prefabs[Prefabs.BackpackPark] = wearablePrefab<Backpack>(Prefabs.BackpackPark, "Park Backpack", WearableProduct.BodyLocation.BACK).gameObject;
            prefabs[Prefabs.BackpackPuglie] = wearablePrefab<Backpack>(Prefabs.BackpackPuglie, "Puglie Backpack", WearableProduct.BodyLocation.BACK).gameObject;
            // The fries box is made first because the Fries product below takes it as its trash.
            // The hamburger and the drinks pass null for trash.
            Trash friesTrash = itemPrefab<Trash>(Prefabs.FriesTrash, "Fries Box");
            prefabs[Prefabs.FriesTrash] = friesTrash.gameObject;
            Vomit vomit = itemPrefab<Vomit>(Prefabs.Vomit1, "Vomit");
            // The vomit item also carries a decal projection renderer from the LlockhamIndustries
            // decals library.
            vomit.gameObject.AddComponent<LlockhamIndustries.Decals.ProjectionRenderer>();
            prefabs[Prefabs.Vomit1] = vomit.gameObject;
            // Each ingredient wraps a new Resource asset. "Bun" becomes the asset "BunResource"
            // with cost 0.3 and a hunger effect of -0.4, and it is queued in referenceables for
            // registration.
            ConsumableProduct hamburger = foodPrefab(Prefabs.Hamburger, "Hamburger", 4f, null,
                ingredientOf(resourceAsset("Bun", 0.3f, ConsumableEffect.AffectedStat.HUNGER, -0.4f)),
                ingredientOf(resourceAsset("Meat", 0.8f, ConsumableEffect.AffectedStat.HUNGER, -0.5f)));
            // Fries has one ingredient, so its params array holds a single entry. A product with
            // no ingredient arguments would get an empty array.
            ConsumableProduct fries = foodPrefab(Prefabs.Fries, "Fries", 2.5f, friesTrash,
                ingredientOf(resourceAsset("Potato", 0.2f, ConsumableEffect.AffectedStat.HUNGER, -0.3f)));
            prefabs[Prefabs.Hamburger] = hamburger.gameObject;
            prefabs[Prefabs.Fries] = fries.gameObject;
            ResourceDelivery delivery = itemPrefab<ResourceDelivery>(Prefabs.ResourceDelivery, "Delivery");
            // The crate gets a "Sticker" child with its own MeshRenderer, and the ResourceDelivery
            // references it directly through its sticker field.
            GameObject sticker = child("Sticker", delivery.transform).gameObject;
            sticker.AddComponent<MeshRenderer>();
            delivery.sticker = sticker;
            prefabs[Prefabs.ResourceDelivery] = delivery.gameObject;
            // a food stall gets dirty as it sells (a janitor cleans it); one serving poisoned food gives off a dirt fog
            ProductShop burgerStall = productShopPrefab(Prefabs.BurgerStall, "Burger Stall", 250f, hamburger, fries);
            burgerStall.needsCleaning = true;
            // The fog is a particle system prefab created here for this stall. The drinks stall
            // below gets none and keeps needsCleaning at its default.
            burgerStall.dirtyFogGO = prefab<ParticleSystem>("Dirty Fog").gameObject;
            prefabs[Prefabs.BurgerStall] = burgerStall.gameObject;
            // The drinks affect THIRST instead of HUNGER. "Soft Drink" loses its space in the
            // asset name ("SoftDrinkResource") but keeps it in its display name.
            ConsumableProduct softDrink = foodPrefab(Prefabs.SoftDrink, "Soft Drink", 2f, null,
                ingredientOf(resourceAsset("Soft Drink", 0.3f, ConsumableEffect.AffectedStat.THIRST, -0.6f)));
            ConsumableProduct tea = foodPrefab(Prefabs.Tea, "Iced Tea", 2f, null,
                ingredientOf(resourceAsset("Tea", 0.25f, ConsumableEffect.AffectedStat.THIRST, -0.5f)));
            prefabs[Prefabs.SoftDrink] = softDrink.gameObject;
            prefabs[Prefabs.Tea] = tea.gameObject;
            // The drinks stall costs 200 to build, against 250 for the burger stall; both get the
            // same maintenance cost of 20 in productShopPrefab.
            prefabs[Prefabs.SoftDrinkStall] = productShopPrefab(Prefabs.SoftDrinkStall, "Soft Drink Stall", 200f, softDrink, tea).gameObject;

            prefabs[Prefabs.StaffRoom] = staffRoomPrefab().gameObject;
            prefabs[Prefabs.TrainingRoom] = trainingRoomPrefab().gameObject;
            // The transport system block costs 8. Its connector, the pads and the dumps below cost
            // 0.
            prefabs[Prefabs.TransportSystem] = blockPrefab<TransportSystem>(Prefabs.TransportSystem, "Transport System", 8f).gameObject;
            prefabs[Prefabs.TransportSystemConnector] = blockPrefab<TransportSystemConnector>(Prefabs.TransportSystemConnector, "Transport System Connector", 0f).gameObject;
            // Three pad prefabs and two dump prefabs share a component and a display name and are
            // told apart only by their Prefabs key. The standalone ones are the entries
            // assetsPeople reads back.
            prefabs[Prefabs.DeliveriesPadDeliveriesBuilding] = blockPrefab<DeliveriesPad>(Prefabs.DeliveriesPadDeliveriesBuilding, "Deliveries", 0f).gameObject;
            prefabs[Prefabs.DeliveriesPadDepot] = blockPrefab<DeliveriesPad>(Prefabs.DeliveriesPadDepot, "Deliveries", 0f).gameObject;
            prefabs[Prefabs.DeliveriesPadStandalone] = blockPrefab<DeliveriesPad>(Prefabs.DeliveriesPadStandalone, "Deliveries", 0f).gameObject;
            prefabs[Prefabs.TrashDump] = blockPrefab<TrashDump>(Prefabs.TrashDump, "Trash Dump", 0f).gameObject;
            prefabs[Prefabs.TrashDumpStandalone] = blockPrefab<TrashDump>(Prefabs.TrashDumpStandalone, "Trash Dump", 0f).gameObject;
            prefabs[Prefabs.DeliveriesBuilding] = deliveriesBuildingPrefab().gameObject;
            // A depot is 2 by 1 tiles with an entrance at price 600, so its maintenance cost is
            // 600 / 20 = 30. The connector position is local to the building.
            Depot depot = utilityBuildingPrefab<Depot>(Prefabs.Depot, "Depot", 2, 1, true, 600f);
            depot.transportSystemConnectorLocalPosition = new Vector3(-0.5f, 0f, -1f);
            // connectorPiece adds a new child to this depot, so each building owns its own piece
            // and renderer.
            depot.transportSystemConnectorPiece = connectorPiece(depot.transform);
            prefabs[Prefabs.Depot] = depot.gameObject;
            // A chute is 1 by 1 with an entrance at price 400, giving a maintenance cost of 20.
            // Its connector sits at local z = -1.
            TrashChute chute = utilityBuildingPrefab<TrashChute>(Prefabs.TrashChute, "Trash Chute", 1, 1, true, 400f);
            chute.transportSystemConnectorLocalPosition = new Vector3(0f, 0f, -1f);
            chute.transportSystemConnectorPiece = connectorPiece(chute.transform);
            prefabs[Prefabs.TrashChute] = chute.gameObject;
            TrashBag trashBag = itemPrefab<TrashBag>(Prefabs.TrashBag, "Trash Bag");
            // A trash bag has one carried state and two dropped states, each a plain child
            // transform of the bag.
            trashBag.carriedState = child("Carried", trashBag.transform);
            trashBag.droppedStates = new[] { child("Dropped", trashBag.transform), child("Dropped Flat", trashBag.transform) };
            prefabs[Prefabs.TrashBag] = trashBag.gameObject;

            // Monthly wages: shopkeeper 0, janitor and handyman 200, security and entertainer 250,
            // mechanic 300. Each employee also gets one costume, which is queued for registration.
            prefabs[Prefabs.Shopkeeper] = employeePrefab<Shopkeeper>(Prefabs.Shopkeeper, 0).gameObject;
            prefabs[Prefabs.Janitor] = employeePrefab<Janitor>(Prefabs.Janitor, 200).gameObject;
            prefabs[Prefabs.Mechanic] = employeePrefab<Mechanic>(Prefabs.Mechanic, 300).gameObject;
            prefabs[Prefabs.Handyman] = employeePrefab<Handyman>(Prefabs.Handyman, 200).gameObject;
            prefabs[Prefabs.Security] = employeePrefab<Security>(Prefabs.Security, 250).gameObject;
            prefabs[Prefabs.Entertainer] = employeePrefab<Entertainer>(Prefabs.Entertainer, 250).gameObject;
        }

        /// <summary>
        /// Fills the asset manager with people's shared assets and builders, and reads some prefabs
        /// back from the serializable container by Prefabs index. It ends by registering the queued
        /// resources and costumes, so every resourceAsset and employeePrefab call must come before
        /// the registerReferenceables call here.
        /// </summary>
        static partial void assetsPeople(AssetManager assets)
        {
            // Male and female guests each get one blank head, torso, legs and hairstyle from
            // bodyPartsAsset.
            assets.maleGuestBodyparts = bodyPartsAsset("Male Guest");
            assets.femaleGuestBodyparts = bodyPartsAsset("Female Guest");
            assets.defaultPersonMeshAnimations = meshAnimationsAsset("Person");
            assets.peopleFacePartsGO = facePartsPrefab();
            assets.skinColorPalette = ScriptableObject.CreateInstance<Palette>();
            // The palette holds only two skin colours, a light tone and a dark tone.
            assets.skinColorPalette.colors = new[] { new Color(0.96f, 0.8f, 0.69f), new Color(0.55f, 0.38f, 0.26f) };
            // Each list has four names, and nameListAsset gives them the rising sums 0, 1, 2, 3.
            assets.forenamesMale = nameListAsset("Forenames Male", "Adam", "Ben", "Carl", "Dan");
            assets.forenamesFemale = nameListAsset("Forenames Female", "Ann", "Beth", "Clara", "Dora");
            assets.surnames = nameListAsset("Surnames", "Miller", "Smith", "Taylor", "Wood");
            // blockBuilder uses its default name, so its indicators are named "Block Builder Build
            // Indicator" and so on.
            assets.blockBuilderGO = blockBuilder<BlockBuilder>();
            assets.utilityBuildingBuilderGO = utilityBuildingBuilder<UtilityBuildingBuilder>("Utility Building Builder");
            // the trash dump and deliveries pad the scenario editor places on their own
            GameObject[] prefabs = Scene.get<GameObjectContainer>(assets, "serializablePrefabs").gameObjects;
            // The fields take the components, not the GameObjects, so GetComponent picks them off
            // the stored prefabs.
            assets.trashDumpGO = prefabs[(int)Prefabs.TrashDumpStandalone].GetComponent<TrashDump>();
            assets.deliveriesPadGo = prefabs[(int)Prefabs.DeliveriesPadStandalone].GetComponent<DeliveriesPad>();
            // what a sick guest leaves: vomit on the path, the particles at his mouth, the footprints of those who step in it
            assets.vomit = new[] { prefabs[(int)Prefabs.Vomit1].GetComponent<Vomit>() };
            assets.vomitParticlesGO = blank("Vomit Particles");
            // The footprint is a decal projection prefab with VomitFootprint added on top, and the
            // field takes the VomitFootprint component.
            assets.vomitFootprintGO = prefab<LlockhamIndustries.Decals.ProjectionRenderer>("Vomit Footprint").gameObject.AddComponent<VomitFootprint>();
            // Broom and wrench use the string overload of itemPrefab because they have no Prefabs
            // key. Their object name and display name are the same text.
            assets.broomGO = itemPrefab<ToolItem>("Broom", "Broom");
            assets.wrenchGO = itemPrefab<ToolItem>("Wrench", "Wrench");
            assets.parkEntranceBuilderGO = utilityBuildingBuilder<ParkEntranceBuilder>("Park Entrance Builder");
            // The zone rectangle: a "Projection" child carries the decal renderer, and two length
            // markers are attached for x and z.
            TerrainAreaHighlightRectangleDecal zoneRectangle = blank("Terrain Area Highlight Rectangle Decal").AddComponent<TerrainAreaHighlightRectangleDecal>();
            child("Projection", zoneRectangle.transform).gameObject.AddComponent<LlockhamIndustries.Decals.ProjectionRenderer>();
            zoneRectangle.lengthMarkerX = lengthMarker(zoneRectangle.transform, "Length X");
            zoneRectangle.lengthMarkerZ = lengthMarker(zoneRectangle.transform, "Length Z");
            assets.terrainAreaHighlightRectangleDecalGO = zoneRectangle;
            assets.zoneMarkerGO = prefab<LlockhamIndustries.Decals.ProjectionRenderer>("Zone Marker");
            assets.zoneMarkerBorderGO = prefab<LlockhamIndustries.Decals.ProjectionRenderer>("Zone Marker Border");
            // This call empties referenceables when it is done, so any resource or costume queued
            // after it would not be registered.
            registerReferenceables(assets);
            // The callback gives the voice-over manager's male and female lists one empty
            // VOContainer each.
            PlayerLoopHost.LoadAsset<VOAssetManager>(vo =>
            {
                vo.maleVOs = new[] { ScriptableObject.CreateInstance<VOContainer>() };
                vo.femaleVOs = new[] { ScriptableObject.CreateInstance<VOContainer>() };
            });
        }

        // The resources and costumes made for the prefabs above go into the editor's list of referenceable assets, at
        // their place in the ScriptableObjectPrefab enum: the asset manager registers them by name, so that saved
        // stock, crates and supply events find their resources again.
        private static readonly List<ReferenceableScriptableObject> referenceables = new List<ReferenceableScriptableObject>();

        /// <summary>
        /// Rebuilds the scriptable object list as an array with one slot per ScriptableObjectPrefab
        /// value. Old entries are copied up to the shorter length: extra old entries are dropped,
        /// and missing ones stay null. Then each queued asset whose name parses as an enum member
        /// overwrites that slot. For example, a costume named "JanitorCostume" lands at
        /// (int)ScriptableObjectPrefab.JanitorCostume if that member exists. Names that don't parse
        /// are skipped.
        /// </summary>
        private static void registerReferenceables(AssetManager assets)
        {
            ScriptableObjectContainer container = Scene.get<ScriptableObjectContainer>(assets, "scriptableObjectPrefabs");
            // The array length is the number of enum values, so each value cast to int indexes a
            // valid slot.
            ScriptableObject[] byType = new ScriptableObject[Enum.GetValues(typeof(ScriptableObjectPrefab)).Length];
            // Math.Min keeps the copy in range whether the old array is longer or shorter than the
            // enum.
            Array.Copy(container.scriptableObjects, byType, Math.Min(container.scriptableObjects.Length, byType.Length));
            foreach (ReferenceableScriptableObject referenceable in referenceables)
            {
                ScriptableObjectPrefab type;
                // Enum.TryParse without the ignoreCase argument is case-sensitive, so
                // "BunResource" matches only a member spelled exactly so.
                if (Enum.TryParse(referenceable.name, out type))
                {
                    byType[(int)type] = referenceable;
                }
            }
            container.scriptableObjects = byType;
            // Clearing the list means a second call finds nothing queued and cannot register the
            // same assets twice.
            referenceables.Clear();
        }

        // An item people carry: a blank mesh with its name.
        private static T itemPrefab<T>(Prefabs type, string displayName) where T : Item
        {
            // The enum value's name becomes the GameObject name: Prefabs.FriesTrash gives
            // "FriesTrash".
            return itemPrefab<T>(type.ToString(), displayName);
        }

        /// <summary>
        /// Creates the blank object with a fresh named mesh and a renderer, adds the item
        /// component, and sets its displayName field by name. Every item prefab in this part goes
        /// through here.
        /// </summary>
        private static T itemPrefab<T>(string name, string displayName) where T : Item
        {
            GameObject prefab = blank(name);
            // Each item gets its own new, empty mesh named after the object, not a shared one.
            prefab.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = name };
            prefab.AddComponent<MeshRenderer>();
            T item = prefab.AddComponent<T>();
            Scene.set(item, "displayName", displayName);
            return item;
        }

        private static T wearablePrefab<T>(Prefabs type, string displayName, WearableProduct.BodyLocation bodyLocation) where T : WearableProduct
        {
            T wearable = itemPrefab<T>(type, displayName);
            wearable.bodyLocation = bodyLocation;
            // Wearables have no ingredients, and the list is set to an empty array.
            wearable.ingredients = new Ingredient[0];
            return wearable;
        }

        /// <summary>
        /// The price is the product's default sale price. trash may be null for products given no
        /// trash object, and the ingredients are kept in the order passed.
        /// </summary>
        private static ConsumableProduct foodPrefab(Prefabs type, string displayName, float price, Trash trash, params Ingredient[] ingredients)
        {
            ConsumableProduct food = itemPrefab<ConsumableProduct>(type, displayName);
            food.defaultPrice = price;
            food.trash = trash;
            food.ingredients = ingredients;
            return food;
        }

        private static Ingredient ingredientOf(Resource resource)
        {
            // Every ingredient starts at an amount of 1 and is marked tweakable. The ingredient
            // entry's amount slider in uiAssetsPeople is built with a range of 0 to 2.
            return new Ingredient { resource = resource, defaultAmount = 1f, tweakable = true };
        }

        // A resource shops stock (and haulers deliver) for the products made of it, with its effect on who consumes it.
        private static Resource resourceAsset(string name, float costs, ConsumableEffect.AffectedStat stat, float amount)
        {
            Resource resource = ScriptableObject.CreateInstance<Resource>();
            // Spaces are stripped from the asset name and "Resource" is appended. The display name
            // set next keeps the original text.
            resource.name = name.Replace(" ", "") + "Resource";
            Scene.set(resource, "displayName", name);
            Scene.set(resource, "costs", costs);
            // The resource texture is a new 2 by 2 texture named after the resource.
            resource.resourceTexture = new Texture2D(2, 2) { name = name };
            // Each resource has one effect: the stat it changes and by how much, such as -0.4
            // hunger for the bun.
            resource.effects = new[] { new ConsumableEffect { affectedStat = stat, amount = amount } };
            // The resource is queued here. registerReferenceables keeps it only if its name
            // matches a ScriptableObjectPrefab member.
            referenceables.Add(resource);
            return resource;
        }

        // A shop selling its products over the counter at its front, which connects to the path there; the mouse picks it by
        // its box.
        private static ProductShop productShopPrefab(Prefabs type, string displayName, float price, params Product[] products)
        {
            // Shops go on the shops layer, as the utility buildings do.
            ProductShop shop = blockPrefab<ProductShop>(type, displayName, price, LayerMasks.ID_SHOPS);
            // The collider box and the bounding box below are the same size, 0.98 by 2 by 0.98,
            // which is 0.02 narrower than a tile. The bounding box is centred at y = 1, so it
            // spans from the ground to 2 units up.
            box(shop.gameObject, new Vector3(0.98f, 2f, 0.98f));
            shop.walkableFlag = Block.WalkableFlagType.FORWARD;
            shop.products = products;
            // Every product shop costs 20 in maintenance, whatever its price (250 or 200 here).
            Scene.set(shop, "maintenanceCost", 20f);
            boundingBox(shop.gameObject, BoundingVolume.Layers.Buildvolume | BoundingVolume.Layers.Selectable, new Vector3(0f, 1f, 0f), new Vector3(0.98f, 2f, 0.98f));
            return shop;
        }

        // A member of staff in the costume of the job, at the monthly wage.
        private static T employeePrefab<T>(Prefabs type, int wage) where T : Employee
        {
            // The employee gets the same person setup as the guest, then its wage and one costume.
            T employee = personPrefab<T>(type);
            employee.wage = wage;
            EmployeeCostume costume = ScriptableObject.CreateInstance<EmployeeCostume>();
            // The costume asset is named after the enum value plus "Costume", for example
            // "MechanicCostume", while costumeName is the bare enum name.
            costume.name = type + "Costume";
            costume.costumeName = type.ToString();
            // Every job gets the same two custom colours, a blue and a near white.
            costume.customColors = new[] { new Color(0.2f, 0.3f, 0.7f), new Color(0.9f, 0.9f, 0.9f) };
            costume.guestThoughtAboutCostume = "What a funny costume!";
            employee.costumes = new[] { costume };
            referenceables.Add(costume);
            return employee;
        }

        // A utility building xSize by zSize tiles, employees walking in at entranceX, entranceZ if it has an entrance.
        private static T utilityBuildingPrefab<T>(Prefabs type, string displayName, int xSize, int zSize, bool hasEntrance, float price) where T : UtilityBuilding
        {
            // Utility buildings share the shops layer with product shops.
            T building = blockPrefab<T>(type, displayName, price, LayerMasks.ID_SHOPS);
            GameObject prefab = building.gameObject;
            prefab.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = displayName };
            prefab.AddComponent<MeshRenderer>();
            // Maintenance is a twentieth of the price: the staff room at 800 pays 40, the training
            // room at 1500 pays 75, and free buildings pay 0.
            Scene.set(building, "maintenanceCost", price / 20f);
            building.xSize = xSize;
            building.zSize = zSize;
            building.hasEntrance = hasEntrance;
            // The box is 0.02 smaller than the footprint on x and z, 2 high and centred at y = 1.
            // The 6 by 4 deliveries building gets 5.98 by 2 by 3.98.
            boundingBox(prefab, BoundingVolume.Layers.Buildvolume | BoundingVolume.Layers.Selectable, new Vector3(0f, 1f, 0f), new Vector3(xSize - 0.02f, 2f, zSize - 0.02f));
            return building;
        }

        // Where tired staff take a break; the fan turns while its entrance is connected.
        private static StaffRoom staffRoomPrefab()
        {
            // The staff room is 2 by 2 with an entrance, at price 800.
            StaffRoom room = utilityBuildingPrefab<StaffRoom>(Prefabs.StaffRoom, "Staff Room", 2, 2, true, 800f);
            // The fan is a plain child transform named "fan" that the room references.
            room.fan = child("fan", room.transform);
            return room;
        }

        // Where staff train at seats, reached along the room's waypoints from its entrance.
        private static TrainingRoom trainingRoomPrefab()
        {
            // The training room is 3 by 3 with an entrance, at price 1500, and its entranceX is
            // set to 1.
            TrainingRoom room = utilityBuildingPrefab<TrainingRoom>(Prefabs.TrainingRoom, "Training Room", 3, 3, true, 1500f);
            room.entranceX = 1;
            Waypoints waypoints = room.gameObject.AddComponent<Waypoints>();
            // Four local points: 0 at z = 1, 1 at the centre, and 2 and 3 to the left and right at
            // z = -0.5.
            Vector3[] points = { new Vector3(0f, 0f, 1f), new Vector3(0f, 0f, 0f), new Vector3(-1f, 0f, -0.5f), new Vector3(1f, 0f, -0.5f) };
            // The loop links the points as a star around point 1. Point 0 connects to 1, and point
            // 1 connects to 0, 2 and 3. Points 2 and 3 first get 0 added, which is then
            // overwritten with 1. So any route between two other points passes point 1.
            for (int i = 0; i < points.Length; i++)
            {
                Waypoint waypoint = new Waypoint { localPosition = points[i] };
                waypoint.connectedTo.Add(i == 0 ? 1 : 0);
                if (i == 1)
                {
                    waypoint.connectedTo.Add(2);
                    waypoint.connectedTo.Add(3);
                }
                else if (i > 1)
                {
                    // This replaces the 0 added two lines above, so points 2 and 3 each keep a
                    // single link, to point 1.
                    waypoint.connectedTo[0] = 1;
                }
                waypoints.waypoints.Add(waypoint);
            }
            // The seat and the treadmill sit exactly on the two end waypoints, 2 and 3.
            child("seat1", room.transform).localPosition = points[2];
            child("treadmill1", room.transform).localPosition = points[3];
            return room;
        }

        // The piece of a building that the transport system joins, lit up while a transport system is built.
        private static GameObject connectorPiece(Transform building)
        {
            GameObject piece = child("Transport System Connector Piece", building).gameObject;
            // The piece gets a MeshRenderer with the transport system connector material.
            piece.AddComponent<MeshRenderer>().sharedMaterial = material("Transport System Connector");
            return piece;
        }

        // The building at the park's border where delivery trucks bring crates (onto its pad) and take the trash bags
        // (from its dump); its transport system connector links it to the depots and trash chutes in the park.
        private static DeliveriesBuilding deliveriesBuildingPrefab()
        {
            // The deliveries building is 6 by 4 tiles, has no employee entrance and costs 0.
            DeliveriesBuilding building = utilityBuildingPrefab<DeliveriesBuilding>(Prefabs.DeliveriesBuilding, "Deliveries Building", 6, 4, false, 0f);
            // A RestraintRotationController on the building itself is set to start closed and open
            // to -80 degrees about x. A child named "restraint" is placed next at (0.5, 1.5, 0.2).
            RestraintRotationController lid = building.gameObject.AddComponent<RestraintRotationController>();
            lid.startClosed = true;
            lid.openAngles = new Vector3(-80f, 0f, 0f);
            child("restraint", building.transform).localPosition = new Vector3(0.5f, 1.5f, 0.2f);
            // The trash spawn point has the restraint's x and y, but is 0.2 less on z.
            building.trashSpawnPoint = child("Trash Spawn", building.transform);
            building.trashSpawnPoint.localPosition = new Vector3(0.5f, 1.5f, 0f);
            // Each building has its own connector offset: depot (-0.5, 0, -1), chute (0, 0, -1),
            // and here (-2.5, 0, 1.5).
            building.transportSystemConnectorLocalPosition = new Vector3(-2.5f, 0f, 1.5f);
            building.transportSystemConnectorPiece = connectorPiece(building.transform);
            return building;
        }

        // The park entrance's path tile on the park's side: a path guests enter the park on.
        private static GameObject guestEntrancePrefab()
        {
            // The guest entrance is a block prefab at price 0.
            GameObject prefab = blockPrefab<GuestEntrance>(Prefabs.GuestEntrance, "Park Entrance Path", 0f).gameObject;
            // The bounding box is flat, 0.1 high and centred at 0.05, so it covers only the tile's
            // surface, unlike the 2-high boxes of shops and buildings.
            boundingBox(prefab, BoundingVolume.Layers.Buildvolume | BoundingVolume.Layers.Selectable, new Vector3(0f, 0.05f, 0f), new Vector3(0.98f, 0.1f, 0.98f));
            return prefab;
        }

        /// <summary>The builder of a guest spawn, which the scenario editor's spawn tab starts.</summary>
        public static SpawnBuilder spawnBuilderGO { get; private set; }

        // The builder of utility buildings (T): the building's tiles marked out, an arrow at its entrance.
        private static T utilityBuildingBuilder<T>(string name) where T : UtilityBuildingBuilder
        {
            // Makes the base builder first, then adds the blueprint tiles and indicators as blank
            // objects. The indicator names are prefixed by the builder's name, so the park
            // entrance builder gets "Park Entrance Builder Build Indicator". The two blueprint
            // tiles have fixed names.
            T builder = builder<T>(name);
            builder.blueprintSpriteGO = blank("Blueprint Tile");
            builder.blueprintNoBuildSpriteGO = blank("Blueprint Tile No Build");
            builder.buildIndicatorGO = blank(name + " Build Indicator");
            builder.buildIndicator4WayGO = blank(name + " Build Indicator 4 Way");
            builder.noBuildIndicatorGO = blank(name + " No Build Indicator");
            return builder;
        }

        /// <summary>The builder of single-tile blocks (shops, a ride's entrances and exits and the like), holding the builder T.</summary>
        private static T blockBuilder<T>(string name = "Block Builder") where T : BlockBuilder
        {
            // Follows the same pattern as utilityBuildingBuilder, without blueprint tiles. Its
            // no-build indicator goes into a field named buildIndicatorNoBuildGO.
            T builder = builder<T>(name);
            builder.buildIndicatorGO = blank(name + " Build Indicator");
            builder.buildIndicator4WayGO = blank(name + " Build Indicator 4 Way");
            builder.buildIndicatorNoBuildGO = blank(name + " No Build Indicator");
            return builder;
        }

        /// <summary>
        /// Builds the people UI prefabs and assigns them to the UI asset manager. Most component
        /// prefabs get their own child controls first and then pass through fillUI.
        /// </summary>
        static partial void uiAssetsPeople(UIAssetManager ui)
        {
            ui.employeeEntryGO = employeeEntryPrefab();

            // the shop's window and the panels and entries it is filled with; the tooltip of the shop builder's entries
            ui.shopInfoWindowGO = shopInfoWindow();
            ShopInfoPanel infoPanel = uiPrefab<ShopInfoPanel>("Shop Info Panel");
            // The dirtiness slider is coloured by a palette gradient, as the person status bars
            // are.
            Scene.set(infoPanel, "sliderColorPaletteGradient", paletteGradient());
            Scene.set(infoPanel, "dirtinessSlider", slider("Dirtiness", infoPanel.transform));
            // The field is typed RectTransform, so the filled panel's transform is cast to it.
            ui.shopInfoPanelGO = (RectTransform)fillUI(infoPanel).transform;
            ui.shopStatsPanelGO = textPanel("Parkitect.UI.ShopStatsPanel", "Shop Stats Panel");
            ui.shopFinancePanelGO = textPanel("Parkitect.UI.ShopFinancePanel", "Shop Finance Panel");
            ui.shopProductInfoEntryGO = productInfoEntry();
            ProductIngredientEntry ingredient = uiPrefab<ProductIngredientEntry>("Product Ingredient Entry");
            // The amount slider runs from 0 to 2 and calls onPercentageChanged. Ingredients
            // default to an amount of 1, the middle of that range.
            Scene.set(ingredient, "amountSlider", slider("Amount", ingredient.transform, 0f, 2f, ingredient.onPercentageChanged));
            ui.productIngredientEntryGO = fillUI(ingredient);
            ui.productProfitPerSaleEntryGO = fillUI(uiPrefab<ProductProfitPerSaleEntry>("Product Profit Per Sale Entry"));
            ui.shopProductsWindow = fillUI(window<ProductSelectWindow>("Product Select Window", "Products", null));
            ProductSelectEntry select = uiPrefab<ProductSelectEntry>("Product Select Entry");
            // The entry's toggle calls select.select and is stored in the entry's toggle field.
            Scene.set(select, "toggle", toggle("Toggle", select.transform, select.select));
            ui.shopProductSelectEntry = fillUI(select);
            ui.shopInfoTooltipGO = fillUI(uiPrefab<ShopInfoTooltip>("Shop Info Tooltip"));
            ui.shopProductEffectsInfoEntryGO = fillUI(uiPrefab<ShopProductEffectsInfoEntry>("Shop Product Effects Info Entry"));
            ui.productEffectEntryGO = fillUI(uiPrefab<ProductEffectEntry>("Product Effect Entry"));
            ui.productEffectEntryMoreGO = uiPrefab<TextMeshProUGUI>("Product Effect Entry More");
            // Built by the same helper as the depot's connections visualization, only under a
            // different name, so it gets its own material and marker.
            ui.connectionsVisualizationResourceDeliveriesGO = connectionsVisualization("Resource Deliveries Visualization");

            // the utility buildings' builder and windows
            ui.utilityBuildingBuilderWindowGO = utilityBuildingBuilderWindow();
            ui.utilityBuildingStatsPanelGO = textPanel("Parkitect.UI.UtilityBuildingStatsPanel", "Utility Building Stats Panel");
            ui.utilityBuildingFinancePanelGO = textPanel("Parkitect.UI.UtilityBuildingFinancePanel", "Utility Building Finance Panel");
            ui.depotInfoWindowGO = utilityBuildingInfoWindow("Depot", typeof(DepotInfoTab));
            // The panel is looked up anywhere under the depot window, inactive children included.
            // It then gets its "Shops" list and an "Add Shop" button that calls
            // onStartSelectingShop.
            ConnectedShopsPanel connectedShops = ui.depotInfoWindowGO.GetComponentInChildren<ConnectedShopsPanel>(true);
            connectedShops.shopList = Scene.ui<RectTransform>("Shops", connectedShops.transform);
            button("Add Shop", connectedShops.transform, connectedShops.onStartSelectingShop);
            ConnectedShopEntry connectedShop = uiPrefab<ConnectedShopEntry>("Connected Shop Entry");
            // The delete button is also stored in a field, while the focus button is only wired to
            // onFocus.
            Scene.set(connectedShop, "deleteButton", button("Delete", connectedShop.transform, connectedShop.onDelete));
            button("Focus", connectedShop.transform, connectedShop.onFocus);
            ui.connectedShopEntryGO = fillUI(connectedShop);
            ui.connectionsVisualizationGO = connectionsVisualization("Connections Visualization");
            // The trash chute passes null, so its window has only the Stats tab.
            ui.trashChuteInfoWindowGO = utilityBuildingInfoWindow("Trash Chute", null);
            ui.staffRoomInfoWindowGO = utilityBuildingInfoWindow("Staff Room", typeof(StaffRoomInfoTab));
            ui.trainingRoomInfoWindowGO = utilityBuildingInfoWindow("Training Room", typeof(TrainingRoomInfoTab));

            ui.titlebarFavoriteToggleGO = uiPrefab<Toggle>("Titlebar Favorite Toggle");
            // The favourite toggle's graphic is a "Star" image child.
            ui.titlebarFavoriteToggleGO.graphic = Scene.ui<Image>("Star", ui.titlebarFavoriteToggleGO.transform);
            ui.statusbarPanToButtonGO = uiPrefab<Button>("Statusbar Pan To Button");
            // The pan-to button gets an "Icon" image child, which nothing keeps a reference to
            // here.
            Scene.ui<Image>("Icon", ui.statusbarPanToButtonGO.transform);
            ui.personHighlighterGO = blank("Person Highlighter");
            child("Ring", ui.personHighlighterGO.transform).gameObject.AddComponent<SpriteRenderer>();
            // The chain adds an Image to the CanvasGroup's object, then EmotiFloat to the same
            // object, and the field holds the EmotiFloat.
            ui.emotiFloatGO = uiPrefab<CanvasGroup>("EmotiFloat").gameObject.AddComponent<Image>().gameObject.AddComponent<EmotiFloat>();
            Thought.Emotion[] emotions = (Thought.Emotion[])Enum.GetValues(typeof(Thought.Emotion));
            // One icon per Thought.Emotion, in the order Enum.GetValues returns them, each a
            // sprite named after its value.
            ui.thoughtEmotionIcons = Array.ConvertAll(emotions, emotion => sprite(emotion.ToString()));
            ui.personPathDrawerGO = prefab<BezierPath>("Person Path Drawer");
            // The path drawer gets a material, and an arrow object whose "Sprite" child carries a
            // SpriteRenderer.
            ui.personPathDrawerGO.material = material("Person Path");
            ui.personPathDrawerGO.arrowSpriteGO = blank("Person Path Arrow");
            child("Sprite", ui.personPathDrawerGO.arrowSpriteGO.transform).gameObject.AddComponent<SpriteRenderer>();

            // the marker of a thought where it was thought, which opens the thinker's window when clicked
            Button marker = uiPrefab<Button>("Person Thought Marker");
            // The marker component goes on the button's own object.
            ui.personThoughtMarkerGO = fillUI(marker.gameObject.AddComponent<PersonThoughtMarker>());
            // The persistent listener is saved with the prefab, so a click on any copy calls that
            // copy's marker onClick.
            UnityEventTools.AddPersistentListener(marker.onClick, ui.personThoughtMarkerGO.onClick);
            ui.personThoughtTooltipGO = fillUI(uiPrefab<PersonThoughtTooltip>("Person Thought Tooltip"));
            ui.personExperienceTooltipGO = fillUI(uiPrefab<PersonExperienceTooltip>("Person Experience Tooltip"));
            ui.personExperienceLogEntryGO = fillUI(uiPrefab<PersonExperienceLogEntry>("Person Experience Log Entry"));
            PersonInventoryItemMoneyEntry money = fillUI(uiPrefab<PersonInventoryItemMoneyEntry>("Person Inventory Item Money Entry"));
            // Three money sprites are stored on the entry: little, medium and lots.
            money.moneyLittle = sprite("Money Little");
            money.moneyMedium = sprite("Money Medium");
            money.moneyLots = sprite("Money Lots");
            ui.personInventoryItemMoneyEntryGO = money;
            PersonRenameWindow rename = fillUI(window<PersonRenameWindow>("Person Rename Window", "Rename", "PersonRenameWindow"));
            // Confirm calls rename.confirm, and Cancel calls rename.close.
            button("Confirm", rename.transform, rename.confirm);
            button("Cancel", rename.transform, rename.close);
            ui.personRenameWindowGO = rename;

            ui.guestInfoWindowGO = guestInfoWindow();
            ui.employeeInfoWindowGO = employeeInfoWindow();
            // The lambdas receive the freshly made panel, so each handler is bound to that
            // instance. tasksPanel derives each toggle's name from the handler's method name.
            ui.tasksJanitorPanelGO = tasksPanel<TasksJanitorPanel>("Tasks Janitor Panel", panel => new UnityAction<bool>[] { panel.onSweepPathsChanged, panel.onEmptyTrashBinsChanged, panel.onCleanShopsChanged });
            ui.tasksMechanicPanelGO = tasksPanel<TasksMechanicPanel>("Tasks Mechanic Panel", panel => new UnityAction<bool>[] { panel.onMaintainRidesChanged, panel.onRepairRidesChanged, panel.onRepairVandalismChanged });
            JobEntry job = uiPrefab<JobEntry>("Job Entry");
            // The job entry's button calls onClickJobState and is stored as jobEntryButton.
            Scene.set(job, "jobEntryButton", button("Job State", job.transform, job.onClickJobState));
            ui.jobEntryGO = fillUI(job);

            ui.zoneEntryGO = fillUI(uiPrefab<ZoneEntry>("Zone Entry"));
            ui.zoneInfoWindowGO = zoneInfoWindow();
        }

        // The window of a shop: its state, its products with their prices and ingredients, its stats and sales graphs,
        // each a tab the window hands the shop to (shops without products hide the products and graphs tabs).
        private static ShopInfoWindow shopInfoWindow()
        {
            // The window has four tabs, in the order Shop, Products, Stats, Graphs. It does not
            // call hideLaterTabs, unlike the guest, employee and zone windows.
            ShopInfoWindow window = window<ShopInfoWindow>("Shop Info Window", "Shop", "ShopInfoWindow");
            RectTransform tabs;
            RectTransform content;
            tabGroup(window, out tabs, out content);

            ShopInfoTab info = tab<ShopInfoTab>(tabs, content, "Shop");
            Transform panel = info.transform;
            // The entrance fee group is its own RectTransform holding the fee input and the sync
            // toggle. The tab stores the group as entranceFeePanel.
            RectTransform feePanel = Scene.ui<RectTransform>("Entrance Fee", panel);
            Scene.set(info, "entranceFeePanel", feePanel);
            Scene.set(info, "entranceFeeInput", moneyField("Entrance Fee Input", feePanel, info.onEntranceFeeChanged));
            Scene.set(info, "syncedPriceToggle", toggle("Synchronize Price", feePanel, info.onSyncPrice));
            ShopStatusToggles status = Scene.ui<ShopStatusToggles>("Status", panel);
            // Open and Close share one ToggleGroup on the status object, so turning one on turns
            // the other off.
            ToggleGroup group = status.gameObject.AddComponent<ToggleGroup>();
            Scene.set(status, "openedToggle", toggle("Open", status.transform, status.onChangeOpened, group));
            Scene.set(status, "closedToggle", toggle("Close", status.transform, status.onChangeClosed, group));
            Scene.set(info, "shopStatusToggles", status);
            // The clean button carries a JobStatusButton next to its Button, and the tab stores
            // that component.
            Scene.set(info, "cleanButton", button("Clean", panel, info.clean).gameObject.AddComponent<JobStatusButton>());
            fillUI(info);

            ShopProductsInfo products = tab<ShopProductsInfo>(tabs, content, "Products");
            Scene.set(products, "mirroredShopSelectionDropdown", dropdown("Mirrored Shop", products.transform, products.onMirroredShopValueChanged));
            button("Select Products", products.transform, products.selectProducts);
            // The resource deliveries visualization is added to the products tab's own object.
            fillUI(products).gameObject.AddComponent<ResourceDeliveriesVisualization>();
            // Tab buttons are looked up by their title under tabs, so the titles passed to tab()
            // and to Find must match.
            window.inventoryTabButton = tabs.Find("Products").GetComponent<Button>();

            // The Stats tab needs no controls of its own before fillUI.
            fillUI(tab<ShopStatsTab>(tabs, content, "Stats"));

            ShopSalesGraphsTab graphs = tab<ShopSalesGraphsTab>(tabs, content, "Graphs");
            Toggle graphType = uiPrefab<Toggle>("Graph Type Toggle");
            Scene.ui<TextMeshProUGUI>("Label", graphType.transform);
            Scene.set(graphs, "graphTypeToggleGO", graphType);
            // The spacer and the label are separate prefabs the graphs tab stores.
            Scene.set(graphs, "graphSpacerGO", uiPrefab("Graph Spacer"));
            Scene.set(graphs, "graphLabelGO", uiPrefab<TextMeshProUGUI>("Graph Label"));
            fillUI(graphs);
            window.graphsTabButton = tabs.Find("Graphs").GetComponent<Button>();
            return window;
        }

        // A product the shop sells: its price (up to $20), ingredients and sales, whether its price is the same in all
        // shops, its colours.
        private static ShopProductInfoEntry productInfoEntry()
        {
            ShopProductInfoEntry entry = uiPrefab<ShopProductInfoEntry>("Shop Product Info Entry");
            Transform root = entry.transform;
            Scene.set(entry, "priceInput", priceField("Price", root, entry.onPriceChanged, 20f));
            // Price sync and custom colours are two toggles, each stored in its own field with its
            // own handler.
            Scene.set(entry, "synchronizedPricesToggle", toggle("Synchronize Prices", root, entry.onSynchronizePriceChanged));
            Scene.set(entry, "customColorsToggle", toggle("Custom Colors", root, entry.onCustomColorsToggleChanged));
            Scene.set(entry, "colorPickerButton", colorPickerButton("Colors", root));
            return fillUI(entry);
        }

        // The lines drawn between a place and what it is connected to (a depot's shops, a shop's crates on their way).
        private static ConnectionsVisualization connectionsVisualization(string name)
        {
            // The material and the marker are named after the visualization, for example
            // "Connections Visualization Marker".
            ConnectionsVisualization visualization = prefab<ConnectionsVisualization>(name);
            visualization.connectionLineMaterial = material(name);
            visualization.positionMarkerGO = blank(name + " Marker");
            return visualization;
        }

        // The utility buildings' builder: the list of buildings, and the transport system builder that joins depots and
        // trash chutes to the deliveries building (its tab shown once the park has one).
        private static UtilityBuildingBuilderWindow utilityBuildingBuilderWindow()
        {
            // Unlike the info windows, this window is given the bottom-menu spawn location.
            UtilityBuildingBuilderWindow window = window<UtilityBuildingBuilderWindow>("Utility Buildings", "UtilityBuildingBuilderWindow", UIWindowSettings.SpawnLocation.BottomMenu);
            RectTransform tabs;
            RectTransform content;
            tabGroup(window, out tabs, out content);
            UtilityBuildingBuilderTab buildings = tab<UtilityBuildingBuilderTab>(tabs, content, "Buildings");
            // The buildings tab shows its builders in a categorized list, with the category tag
            // "Utility Buildings".
            Scene.set(buildings, "builderListPanel", categorizedList(buildings.transform));
            buildings.categoryTag = "Utility Buildings";
            buildings.builderItemEntryGO = itemEntry<UtilityBuildingBuilderEntry>("Utility Building Entry");
            // The transport tab carries the TRANSPORT_SYSTEM_BUILDER tab tag.
            // connectedBlockBuilder then sets it up under the same name.
            TransportSystemBuilder transportSystem = tab<TransportSystemBuilder>(tabs, content, "Transport System", UITabSettings.TabTag.TRANSPORT_SYSTEM_BUILDER);
            connectedBlockBuilder(transportSystem, transportSystem.transform, "Transport System");
            transportSystem.transportSystemHighlightMaterial = material("Transport System Highlight");
            // The window keeps the transport tab's button transform, found by its title.
            Scene.set(window, "transportSystemBuilderButton", tabs.Find("Transport System"));
            return window;
        }

        // The window of a utility building: its own tab if it has one (a depot's connected shops, the staff in a staff
        // or training room), its stats and costs.
        private static UtilityBuildingInfoWindow utilityBuildingInfoWindow(string name, Type infoTab)
        {
            // The window's title is the building's name, and its object name adds " Info Window".
            UtilityBuildingInfoWindow window = window<UtilityBuildingInfoWindow>(name + " Info Window", name, "UtilityBuildingInfoWindow");
            RectTransform tabs;
            RectTransform content;
            tabGroup(window, out tabs, out content);
            // When given, the tab type is added with AddComponent(Type), so it must be a Component
            // type. Otherwise Unity refuses to add it.
            if (infoTab != null)
            {
                // The building's own tab comes first, titled with the building's name, before
                // Stats.
                fillUI(tab<RectTransform>(tabs, content, name).gameObject.AddComponent(infoTab));
            }
            fillUI(tab<UtilityBuildingStatsTab>(tabs, content, "Stats"));
            return window;
        }

        // An employee in the staff window's lists: name and status, the zone to work in, experience and training.
        private static EmployeeEntry employeeEntryPrefab()
        {
            // The root is made as a plain RectTransform and the entry added afterwards, unlike
            // uiPrefab<T>. It does not pass through fillUI.
            RectTransform root = uiPrefab("Employee Entry");
            EmployeeEntry entry = root.gameObject.AddComponent<EmployeeEntry>();
            Scene.set(entry, "nameText", Scene.ui<TextMeshProUGUI>("Name", root));
            Scene.set(entry, "statusText", Scene.ui<TextMeshProUGUI>("Status", root));
            // Choosing a zone in this entry calls entry.setAssignedZone.
            Scene.set(entry, "zoneSelectionDropdown", zoneSelection(root, entry.setAssignedZone));
            Scene.set(entry, "employeeExperienceLevelBar", experienceLevelBar(root));
            Scene.set(entry, "employeeTrainingToggle", trainingToggle(root));
            return entry;
        }

        // The dropdown of the park's zones an employee works in; a choice calls onZoneChanged.
        private static ZoneSelectionDropdown zoneSelection(Transform parent, UnityAction<Zone> onZoneChanged)
        {
            // The TMP dropdown's value change calls ZoneSelectionDropdown.onValueChanged. That
            // component's onSelectedZoneChanged event is wired to onZoneChanged. Both listeners
            // are persistent, so they are saved with the prefab.
            TMP_Dropdown zones = Scene.ui<TMP_Dropdown>("Zone", parent);
            ZoneSelectionDropdown zoneSelection = zones.gameObject.AddComponent<ZoneSelectionDropdown>();
            UnityEventTools.AddPersistentListener(zones.onValueChanged, zoneSelection.onValueChanged);
            // Each call makes a new event object, so every entry or tab has its own listener list.
            OnSelectedZoneChanged onSelectedZoneChanged = new OnSelectedZoneChanged();
            UnityEventTools.AddPersistentListener(onSelectedZoneChanged, onZoneChanged);
            Scene.set(zoneSelection, "onSelectedZoneChanged", onSelectedZoneChanged);
            return zoneSelection;
        }

        private static EmployeeExperienceLevelBar experienceLevelBar(Transform parent)
        {
            // The bar holds a "Level" slider and a "Level Text" label, both stored by field name.
            EmployeeExperienceLevelBar experience = Scene.ui<EmployeeExperienceLevelBar>("Experience", parent);
            Scene.set(experience, "experienceSlider", Scene.ui<Slider>("Level", experience.transform));
            Scene.set(experience, "experienceLevelText", Scene.ui<TextMeshProUGUI>("Level Text", experience.transform));
            return experience;
        }

        private static EmployeeTrainingToggle trainingToggle(Transform parent)
        {
            Toggle training = Scene.ui<Toggle>("Training", parent);
            EmployeeTrainingToggle trainingToggle = training.gameObject.AddComponent<EmployeeTrainingToggle>();
            // A change of the toggle calls onTrainingChanged on the component added to the same
            // object.
            UnityEventTools.AddPersistentListener(training.onValueChanged, trainingToggle.onTrainingChanged);
            return trainingToggle;
        }

        // The window of a guest: what the guest does (with the buttons to follow it or pick it up), its thoughts, what it
        // carries, its needs and traits, and the way it went through the park; each a tab the window hands the guest to.
        private static GuestInfoWindow guestInfoWindow()
        {
            // The tabs are Info, Thoughts, Inventory, Stats and Experiences. After they are built,
            // hideLaterTabs deactivates all but Info.
            GuestInfoWindow window = window<GuestInfoWindow>("Guest Info Window", "Guest", "GuestInfoWindow");
            RectTransform tabs;
            RectTransform content;
            tabGroup(window, out tabs, out content);
            GuestInfoTab info = personInfoTab<GuestInfoTab, Guest>(tabs, content);
            // Two guest-only toggles: experience notifications and the ban. Each is stored in its
            // own field with its own handler.
            Scene.set(info, "triggerExperienceNotificationsToggle", toggle("Notify Experiences", info.transform, info.onChangeTriggerExperienceNotifications));
            Scene.set(info, "isBannedToggle", toggle("Banned", info.transform, info.onChangeIsBanned));
            fillUI(info);

            PersonThoughtsTab thoughts = tab<PersonThoughtsTab>(tabs, content, "Thoughts");
            // The thoughts tab gets its entry prefab and the "Thoughts" panel the entries go into.
            thoughts.personThoughtEntryGO = fillUI(uiPrefab<PersonThoughtEntry>("Person Thought Entry"));
            thoughts.thoughtsContentPanel = Scene.ui<RectTransform>("Thoughts", thoughts.transform);

            PersonInventoryTab inventory = tab<PersonInventoryTab>(tabs, content, "Inventory");
            // an entry shows the item's name (no preview picture: the carried items are hidden, the renderer finds none)
            inventory.personInventoryItemEntryGO = itemEntry<PersonInventoryItemEntry>("Person Inventory Item Entry");
            // Items are listed in the "Items" panel of the inventory tab.
            inventory.inventoryContentPanel = Scene.ui<RectTransform>("Items", inventory.transform);

            PersonStatsTab stats = tab<PersonStatsTab>(tabs, content, "Stats");
            PaletteGradient gradient = paletteGradient();
            // Seven needs. Each name is used both as the bar's object name and as the tab's field
            // name: "hunger" fills hungerStatusBar.
            foreach (string need in new[] { "happiness", "tiredness", "hunger", "thirst", "toilet", "nausea", "immersion" })
            {
                PersonStatusBar bar = Scene.ui<PersonStatusBar>(need, stats.transform);
                // All seven bars share the one gradient built above.
                Scene.set(bar, "sliderColorPaletteGradient", gradient);
                Scene.set(bar, "slider", slider("Slider", bar.transform));
                // Only happiness and immersion are marked negativeToPositive. The other five leave
                // it false.
                Scene.set(bar, "negativeToPositive", need == "happiness" || need == "immersion");
                Scene.set(stats, need + "StatusBar", fillUI(bar));
            }
            fillUI(stats);
            fillUI(tab<GuestExperiencesTab>(tabs, content, "Experiences"));
            hideLaterTabs(content);
            return window;
        }

        // The window of an employee: what the employee does, its zone, experience and training, with the buttons to
        // follow it or pick it up; and the tasks of its job, if the job has any.
        private static EmployeeInfoWindow employeeInfoWindow()
        {
            // The tabs are Info and Tasks, and Tasks is deactivated by hideLaterTabs.
            EmployeeInfoWindow window = window<EmployeeInfoWindow>("Employee Info Window", "Employee", "EmployeeInfoWindow");
            RectTransform tabs;
            RectTransform content;
            tabGroup(window, out tabs, out content);
            EmployeeInfoTab info = personInfoTab<EmployeeInfoTab, Employee>(tabs, content);
            // The costume dropdown calls onCostumeChanged, and the zone dropdown calls
            // info.setAssignedZone.
            Scene.set(info, "costumeSelectionDropdown", dropdown("Costume", info.transform, info.onCostumeChanged));
            Scene.set(info, "zoneSelectionDropdown", zoneSelection(info.transform, info.setAssignedZone));
            Scene.set(info, "employeeExperienceLevelBar", experienceLevelBar(info.transform));
            Scene.set(info, "trainingToggle", trainingToggle(info.transform));
            Button fire = button("Fire", info.transform);
            // The listener is wired so a click calls info.fire with the button's own RectTransform
            // as its argument. The zone window's Remove button uses the same pattern.
            UnityEventTools.AddObjectPersistentListener<RectTransform>(fire.onClick, info.fire, (RectTransform)fire.transform);
            fillUI(info);
            EmployeeTasksPanel tasks = tab<EmployeeTasksPanel>(tabs, content, "Tasks");
            // The Tasks tab keeps its own tab button, found by title.
            Scene.set(tasks, "tasksTabButton", tabs.Find("Tasks").GetComponent<Button>());
            fillUI(tasks);
            hideLaterTabs(content);
            return window;
        }

        // The info tab of a person's window (T for the person P) with its follow and pick up buttons.
        private static T personInfoTab<T, P>(Transform tabs, Transform content) where T : PersonInfoTab<P> where P : Person
        {
            // Both person windows get their Info tab titled "Info". T must be the info tab of the
            // same person type P.
            T info = tab<T>(tabs, content, "Info");
            // Follow and Pick Up are wired to the tab's follow and pickUp.
            button("Follow", info.transform, info.follow);
            button("Pick Up", info.transform, info.pickUp);
            return info;
        }

        // The tabs after the first wake only when they are opened, after the window handed them their object.
        private static void hideLaterTabs(Transform content)
        {
            // The loop starts at index 1, so the first content child stays active. With the guest
            // window's five tabs, children 1 to 4 are deactivated.
            for (int i = 1; i < content.childCount; i++)
            {
                content.GetChild(i).gameObject.SetActive(false);
            }
        }

        // The tasks of a job (T) to switch on and off, a toggle for each of the panel's handlers.
        private static RectTransform tasksPanel<T>(string name, Func<T, UnityAction<bool>[]> handlers) where T : ObjectInfoTab<Employee>
        {
            // Builds the panel first, because the handlers function needs the instance to bind its
            // methods.
            T panel = uiPrefab<T>(name);
            foreach (UnityAction<bool> handler in handlers(panel))
            {
                // Cuts the name between the "on" prefix and the "Changed" suffix. The length is
                // the name's length minus 9, since "onChanged" counts both affixes (2 + 7). For
                // "onSweepPathsChanged" (19 characters) that gives 10 characters from index 2:
                // "SweepPaths".
                string task = handler.Method.Name.Substring(2, handler.Method.Name.Length - "onChanged".Length);
                // The toggle is labelled with the task and stored in a field named after it, with
                // the first letter lowercased and "Toggle" appended: "SweepPaths" becomes
                // "sweepPathsToggle". Handler methods must follow the onXChanged naming for this
                // to reach the right field.
                Scene.set(panel, char.ToLower(task[0]) + task.Substring(1) + "Toggle", toggle(task, panel.transform, handler));
            }
            return (RectTransform)panel.transform;
        }

        // The window of a zone: its area and colour, and the staff assigned to it.
        private static ZoneInfoWindow zoneInfoWindow()
        {
            // The tabs are Info and Staff, and Staff is deactivated by hideLaterTabs.
            ZoneInfoWindow window = window<ZoneInfoWindow>("Zone Info Window", "Zone", "ZoneInfoWindow");
            RectTransform tabs;
            RectTransform content;
            tabGroup(window, out tabs, out content);
            ZoneInfoTab info = tab<ZoneInfoTab>(tabs, content, "Info");
            // The zone's colour picker is stored, and Focus calls focusCamera.
            Scene.set(info, "colorPickerButton", colorPickerButton("Color", info.transform));
            button("Focus", info.transform, info.focusCamera);
            Button remove = button("Remove", info.transform);
            // Remove passes its own RectTransform to info.remove, as Fire does in the employee
            // window.
            UnityEventTools.AddObjectPersistentListener<RectTransform>(remove.onClick, info.remove, (RectTransform)remove.transform);
            fillUI(info);
            ZoneStaffListTab staff = tab<ZoneStaffListTab>(tabs, content, "Staff");
            // The staff tab lists employees in an "Employees" UIListPanel.
            Scene.set(staff, "employeeListPanel", Scene.ui<UIListPanel>("Employees", staff.transform));
            hideLaterTabs(content);
            return window;
        }

        // A person: the animated body with the bones the code reaches (head, hands, butt, spine), its renderer, the
        // visual interest other people take in it and the moving box the mouse picks it by.
        private static T personPrefab<T>(Prefabs type) where T : Person
        {
            // The root object is named after the enum value and put on the people layer.
            GameObject prefab = blank(type.ToString());
            prefab.layer = LayerMasks.ID_PEOPLE;
            // The selection box is non-static, 0.3 wide and deep and 0.6 high. It is centred at y
            // = 0.3, so it rises from the feet.
            BoundingBox selection = prefab.AddComponent<BoundingBox>();
            selection.isStatic = false;
            selection.layers = BoundingVolume.Layers.Selectable;
            selection.bounds = new Bounds(new Vector3(0f, 0.3f, 0f), new Vector3(0.3f, 0.6f, 0.3f));
            // Each call builds a new controller through peopleAnimatorController, so person
            // prefabs don't share one.
            prefab.AddComponent<Animator>().runtimeAnimatorController = peopleAnimatorController();
            prefab.AddComponent<SkinnedMeshRenderer>();
            // VisuallyInterestingObject goes on every person, guests and staff alike.
            prefab.AddComponent<VisuallyInterestingObject>();
            CustomColors customColors = prefab.AddComponent<CustomColors>();
            // There are four colour slots: black, white, grey and grey. The slot 2 and slot 3
            // initializations are set to RANDOMIZE_SATURATED.
            Scene.set(customColors, "customColors", new[] { Color.black, Color.white, Color.gray, Color.gray });
            customColors.slot2Initialization = CustomColors.InitializationOption.RANDOMIZE_SATURATED;
            customColors.slot3Initialization = CustomColors.InitializationOption.RANDOMIZE_SATURATED;
            // The hierarchy: Hips under the root, Spine under Hips, Head and both hands under
            // Spine, and Butt under Hips. These match personSkeleton by name, but the chain is
            // nested, while body parts get flat bones.
            Transform hips = child("Hips", prefab.transform);
            Transform spine = child("Spine", hips);
            // The Person component is added once Hips and Spine exist, and its bone fields are
            // filled from new children.
            T person = prefab.AddComponent<T>();
            person.head = child("Head", spine);
            person.leftHandTransform = child("Hand.L", spine);
            person.rightHandTransform = child("Hand.R", spine);
            person.butt = child("Butt", hips);
            // Only guests keep the spine reference, and only handymen get a "Crate" child on the
            // spine. Other person types skip both.
            Guest guest = person as Guest;
            if (guest != null)
            {
                guest.spine = spine;
            }
            Handyman handyman = person as Handyman;
            if (handyman != null)
            {
                handyman.crateAttachment = child("Crate", spine);
            }
            return person;
        }

        // The people's animator controller: its layers, and of its states those the code plays once, with their
        // lengths in seconds and the animation events their clips send (the functions of Guest, Janitor and Mechanic).
        private static RuntimeAnimatorController peopleAnimatorController()
        {
            // The layers are added in the order base, head, right arm, one-off.
            RuntimeAnimatorController controller = new RuntimeAnimatorController { name = "People" };
            foreach (string layer in new[] { "Base Layer", "Head Layer", "Right Arm Layer", "One-Off Animations Layer" })
            {
                controller.AddLayer(layer);
            }
            // Each one-off state is named by its layer path and given its length in seconds. Some
            // also take a second name and an animation event with its time. For example, Vomit
            // lasts 2.5 s and sends OnVomit at 1.2 s, while VomitViolent lasts 4 s and sends it at
            // 1.5 s.
            controller.AddOneOffState("Base Layer.TakePhoto", 3f);
            controller.AddOneOffState("Base Layer.Smash", 2f, null, "OnSmashEvent", 1f);
            controller.AddOneOffState("Base Layer.Vomit", 2.5f, "Vomitting", "OnVomit", 1.2f);
            controller.AddOneOffState("Base Layer.VomitViolent", 4f, "Vomitting", "OnVomit", 1.5f);
            controller.AddOneOffState("Base Layer.SweepPath", 1.5f, null, "OnBroomDownEvent", 0.6f);
            // The repair state is the only one on the one-off layer. It lasts 3 s and sends
            // OnFixEvent at 2 s.
            controller.AddOneOffState("One-Off Animations Layer.RepairingPathAttachment", 3f, null, "OnFixEvent", 2f);
            controller.AddOneOffState("Base Layer.Entertaining", 4f);
            controller.AddOneOffState("Base Layer.BanVandal", 2f);
            controller.AddOneOffState("Base Layer.LookForVandal", 2f);
            // The three consume states play on the right arm layer, each 1 s long with no event.
            controller.AddOneOffState("Right Arm Layer.ConsumeGeneric", 1f);
            controller.AddOneOffState("Right Arm Layer.ConsumeDrinkStraw", 1f);
            controller.AddOneOffState("Right Arm Layer.ConsumeLick", 1f);
            return controller;
        }

        // One head, torso and legs, each a skinned blank mesh on the personSkeleton's bones, and one hairstyle.
        private static BodyPartsContainer bodyPartsAsset(string name)
        {
            // The container holds one entry in each of its four arrays.
            BodyPartsContainer container = ScriptableObject.CreateInstance<BodyPartsContainer>();
            container.name = name;
            container.heads = new[] { bodyPartPrefab(name + " Head") };
            container.torsos = new[] { bodyPartPrefab(name + " Torso") };
            container.legs = new[] { bodyPartPrefab(name + " Legs") };
            // The hairstyle is only a blank object, without renderer or bones.
            container.hairstyles = new[] { blank(name + " Hair") };
            return container;
        }

        /// <summary>
        /// Builds a body part whose bones are direct children in personSkeleton order, with a
        /// skinned renderer over them.
        /// </summary>
        private static GameObject bodyPartPrefab(string name)
        {
            GameObject part = blank(name);
            Transform[] bones = new Transform[personSkeleton.Length];
            for (int i = 0; i < personSkeleton.Length; i++)
            {
                // The bones are flat siblings under the part, not nested like the person's own
                // hierarchy.
                bones[i] = child(personSkeleton[i], part.transform);
            }
            SkinnedMeshRenderer renderer = part.AddComponent<SkinnedMeshRenderer>();
            renderer.sharedMesh = new Mesh { name = name };
            renderer.sharedMaterial = material(name);
            // The bones array follows personSkeleton, so index 0 is "Hips" and becomes rootBone on
            // the next line.
            renderer.bones = bones;
            renderer.rootBone = bones[0];
            return part;
        }

        // The baked animations for people drawn without an animator: one blank frame each.
        private static MeshAnimationCollection meshAnimationsAsset(string name)
        {
            // The plain and the instanced material are the same object.
            MeshAnimationCollection collection = ScriptableObject.CreateInstance<MeshAnimationCollection>();
            collection.name = name;
            collection.material = material(name);
            collection.materialInstanced = collection.material;
            // Type.GetFields() without flags returns the public fields. Each one typed
            // MeshAnimation gets a new animation, named after the field, holding one frame with an
            // empty mesh of that name. Fields of other types are left alone, so a new
            // MeshAnimation field on the collection is filled without changes here.
            foreach (FieldInfo field in typeof(MeshAnimationCollection).GetFields())
            {
                if (field.FieldType == typeof(MeshAnimation))
                {
                    MeshAnimation animation = ScriptableObject.CreateInstance<MeshAnimation>();
                    animation.name = field.Name;
                    animation.frameData = new[] { new MeshAnimation.MeshAnimationFrameData { mesh = new Mesh { name = field.Name } } };
                    field.SetValue(collection, animation);
                }
            }
            return collection;
        }

        private static GameObject facePartsPrefab()
        {
            GameObject face = blank("Face Parts");
            // The face has three children, eyes, brows and mouth, each with its own named mesh and
            // renderer.
            foreach (string part in new[] { "eyes", "brows", "mouth" })
            {
                Transform partTransform = child(part, face.transform);
                partTransform.gameObject.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = part };
                partTransform.gameObject.AddComponent<MeshRenderer>();
            }
            return face;
        }

        private static NameList nameListAsset(string name, params string[] names)
        {
            NameList list = ScriptableObject.CreateInstance<NameList>();
            list.name = name;
            // There is one entry per name, set to its index: four names give 0, 1, 2, 3.
            float[] probabilitySums = new float[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                probabilitySums[i] = i;
            }
            // The names and their sums go to setValues together, in the same order.
            list.setValues(names, probabilitySums);
            return list;
        }
    }
}
