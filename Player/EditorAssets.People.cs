// The people part's editor assets: the guest and staff prefabs with their skeleton, body parts and baked
// animations; the park entrance and the guest spawn; a food shop with its products and ingredients; the utility
// buildings of the supply chain (depot, deliveries building, trash chute) with their pads. They are put together
// from the game's real components as the editor's prefabs held them; art (meshes, materials) is blank.
using System.Collections.Generic;
using UnityEngine;

namespace Player
{
    public static partial class EditorAssets
    {
        private static readonly string[] skeleton = { "Hips", "Spine", "Head", "Hand.L", "Hand.R", "Butt" };

        static partial void prefabsPeople(Dictionary<Prefabs, GameObject> prefabs)
        {
            prefabs[Prefabs.Guest] = person<Guest>(Prefabs.Guest).gameObject;
            prefabs[Prefabs.ParkEntranceSmall] = building<ParkEntranceBuildingSmall>(Prefabs.ParkEntranceSmall, "Park Entrance", 1, 2, false).gameObject;
            prefabs[Prefabs.ParkEntrance] = building<ParkEntranceBuildingBig>(Prefabs.ParkEntrance, "Big Park Entrance", 5, 2, false).gameObject;
            prefabs[Prefabs.GuestEntrance] = guestEntrance();
            prefabs[Prefabs.UtilityBuildingPlatform] = block<UtilityBuildingPlatform>(Prefabs.UtilityBuildingPlatform).gameObject;
            Spawn spawn = block<Spawn>(Prefabs.Spawn);
            Scene.set(spawn, "spawnIndicatorGO", blank("Spawn Indicator"));
            Scene.set(spawn, "spawnIndicatorOffset", new Vector3(0f, 0.5f, 0f));
            prefabs[Prefabs.Spawn] = spawn.gameObject;

            prefabs[Prefabs.ParkTicket] = item<ParkTicket>(Prefabs.ParkTicket, "Park Ticket").gameObject;
            prefabs[Prefabs.BackpackHome] = wearable<Backpack>(Prefabs.BackpackHome, "Backpack", WearableProduct.BodyLocation.BACK).gameObject;
            prefabs[Prefabs.BackpackPark] = wearable<Backpack>(Prefabs.BackpackPark, "Park Backpack", WearableProduct.BodyLocation.BACK).gameObject;
            prefabs[Prefabs.BackpackPuglie] = wearable<Backpack>(Prefabs.BackpackPuglie, "Puglie Backpack", WearableProduct.BodyLocation.BACK).gameObject;
            Trash friesTrash = item<Trash>(Prefabs.FriesTrash, "Fries Box");
            prefabs[Prefabs.FriesTrash] = friesTrash.gameObject;
            ConsumableProduct hamburger = food(Prefabs.Hamburger, "Hamburger", 4f, null,
                ingredient(resource("Bun", 0.3f, ConsumableEffect.AffectedStat.HUNGER, -0.4f)),
                ingredient(resource("Meat", 0.8f, ConsumableEffect.AffectedStat.HUNGER, -0.5f)));
            ConsumableProduct fries = food(Prefabs.Fries, "Fries", 2.5f, friesTrash,
                ingredient(resource("Potato", 0.2f, ConsumableEffect.AffectedStat.HUNGER, -0.3f)));
            prefabs[Prefabs.Hamburger] = hamburger.gameObject;
            prefabs[Prefabs.Fries] = fries.gameObject;
            ResourceDelivery delivery = item<ResourceDelivery>(Prefabs.ResourceDelivery, "Delivery");
            GameObject sticker = bone("Sticker", delivery.transform).gameObject;
            sticker.AddComponent<MeshRenderer>();
            delivery.sticker = sticker;
            prefabs[Prefabs.ResourceDelivery] = delivery.gameObject;
            prefabs[Prefabs.BurgerStall] = productShop(Prefabs.BurgerStall, "Burger Stall", 250f, hamburger, fries).gameObject;

            prefabs[Prefabs.Shopkeeper] = employee<Shopkeeper>(Prefabs.Shopkeeper, 0).gameObject;
            prefabs[Prefabs.Janitor] = employee<Janitor>(Prefabs.Janitor, 200).gameObject;
            prefabs[Prefabs.Mechanic] = employee<Mechanic>(Prefabs.Mechanic, 300).gameObject;
            prefabs[Prefabs.Handyman] = employee<Handyman>(Prefabs.Handyman, 200).gameObject;
            prefabs[Prefabs.Security] = employee<Security>(Prefabs.Security, 250).gameObject;
            prefabs[Prefabs.Entertainer] = employee<Entertainer>(Prefabs.Entertainer, 250).gameObject;
        }

        static partial void assetsPeople(AssetManager assets)
        {
            assets.maleGuestBodyparts = bodyParts("Male Guest");
            assets.femaleGuestBodyparts = bodyParts("Female Guest");
            assets.defaultPersonMeshAnimations = meshAnimations("Person");
            assets.peopleFacePartsGO = faceParts();
            assets.skinColorPalette = ScriptableObject.CreateInstance<Palette>();
            assets.skinColorPalette.colors = new[] { new Color(0.96f, 0.8f, 0.69f), new Color(0.55f, 0.38f, 0.26f) };
            assets.forenamesMale = names("Forenames Male", "Adam", "Ben", "Carl", "Dan");
            assets.forenamesFemale = names("Forenames Female", "Ann", "Beth", "Clara", "Dora");
            assets.surnames = names("Surnames", "Miller", "Smith", "Taylor", "Wood");
            assets.broomGO = item<ToolItem>("Broom", "Broom");
            assets.wrenchGO = item<ToolItem>("Wrench", "Wrench");
            PlayerLoopHost.LoadAsset<VOAssetManager>(vo =>
            {
                vo.maleVOs = new[] { ScriptableObject.CreateInstance<VOContainer>() };
                vo.femaleVOs = new[] { ScriptableObject.CreateInstance<VOContainer>() };
            });
        }

        // An item people carry: a blank mesh with its name.
        private static T item<T>(Prefabs type, string displayName) where T : Item
        {
            return item<T>(type.ToString(), displayName);
        }

        private static T item<T>(string name, string displayName) where T : Item
        {
            GameObject prefab = blank(name);
            prefab.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = name };
            prefab.AddComponent<MeshRenderer>();
            T item = prefab.AddComponent<T>();
            Scene.set(item, "displayName", displayName);
            return item;
        }

        private static T wearable<T>(Prefabs type, string displayName, WearableProduct.BodyLocation bodyLocation) where T : WearableProduct
        {
            T wearable = item<T>(type, displayName);
            wearable.bodyLocation = bodyLocation;
            wearable.ingredients = new Ingredient[0];
            return wearable;
        }

        private static ConsumableProduct food(Prefabs type, string displayName, float price, Trash trash, params Ingredient[] ingredients)
        {
            ConsumableProduct food = item<ConsumableProduct>(type, displayName);
            food.defaultPrice = price;
            food.trash = trash;
            food.ingredients = ingredients;
            return food;
        }

        private static Ingredient ingredient(Resource resource)
        {
            return new Ingredient { resource = resource, defaultAmount = 1f, tweakable = true };
        }

        // A resource shops stock (and haulers deliver) for the products made of it, with its effect on who consumes it.
        private static Resource resource(string name, float costs, ConsumableEffect.AffectedStat stat, float amount)
        {
            Resource resource = ScriptableObject.CreateInstance<Resource>();
            resource.name = name + "Resource";
            Scene.set(resource, "displayName", name);
            Scene.set(resource, "costs", costs);
            resource.resourceTexture = new Texture2D(2, 2) { name = name };
            resource.effects = new[] { new ConsumableEffect { affectedStat = stat, amount = amount } };
            return resource;
        }

        // A shop selling its products over the counter at its front, which connects to the path there.
        private static ProductShop productShop(Prefabs type, string displayName, float price, params Product[] products)
        {
            GameObject prefab = blank(type.ToString());
            prefab.layer = LayerMasks.ID_SHOPS;
            ProductShop shop = prefab.AddComponent<ProductShop>();
            shop.setDisplayName(displayName);
            shop.price = price;
            shop.walkableFlag = Block.WalkableFlagType.FORWARD;
            shop.products = products;
            Scene.set(shop, "maintenanceCost", 20f);
            BoundingBox bounds = prefab.AddComponent<BoundingBox>();
            bounds.layers = BoundingVolume.Layers.Buildvolume | BoundingVolume.Layers.Selectable;
            bounds.setBounds(new Bounds(new Vector3(0f, 1f, 0f), new Vector3(0.98f, 2f, 0.98f)));
            return shop;
        }

        // A member of staff in the costume of the job, at the monthly wage.
        private static T employee<T>(Prefabs type, int wage) where T : Employee
        {
            T employee = person<T>(type);
            employee.wage = wage;
            EmployeeCostume costume = ScriptableObject.CreateInstance<EmployeeCostume>();
            costume.name = type + "Costume";
            costume.costumeName = type.ToString();
            costume.customColors = new[] { new Color(0.2f, 0.3f, 0.7f), new Color(0.9f, 0.9f, 0.9f) };
            costume.guestThoughtAboutCostume = "What a funny costume!";
            employee.costumes = new[] { costume };
            return employee;
        }

        // A buildable object on its own tile(s), with the bounding box that keeps other objects off them.
        private static T block<T>(Prefabs type) where T : BuildableObject
        {
            GameObject prefab = blank(type.ToString());
            T block = prefab.AddComponent<T>();
            block.setDisplayName(type.ToString());
            return block;
        }

        // A utility building xSize by zSize tiles, employees walking in at entranceX, entranceZ if it has an entrance.
        private static T building<T>(Prefabs type, string displayName, int xSize, int zSize, bool hasEntrance) where T : UtilityBuilding
        {
            GameObject prefab = blank(type.ToString());
            prefab.layer = LayerMasks.ID_SHOPS;
            T building = prefab.AddComponent<T>();
            building.setDisplayName(displayName);
            building.xSize = xSize;
            building.zSize = zSize;
            building.hasEntrance = hasEntrance;
            BoundingBox bounds = prefab.AddComponent<BoundingBox>();
            bounds.layers = BoundingVolume.Layers.Buildvolume | BoundingVolume.Layers.Selectable;
            bounds.setBounds(new Bounds(new Vector3(0f, 1f, 0f), new Vector3(xSize - 0.02f, 2f, zSize - 0.02f)));
            return building;
        }

        // The park entrance's path tile on the park's side: a path guests enter the park on.
        private static GameObject guestEntrance()
        {
            GameObject prefab = blank(Prefabs.GuestEntrance.ToString());
            prefab.layer = LayerMasks.ID_PATHS;
            GuestEntrance path = prefab.AddComponent<GuestEntrance>();
            path.setDisplayName("Park Entrance Path");
            BoundingBox bounds = prefab.AddComponent<BoundingBox>();
            bounds.layers = BoundingVolume.Layers.Buildvolume | BoundingVolume.Layers.Selectable;
            bounds.setBounds(new Bounds(new Vector3(0f, 0.05f, 0f), new Vector3(0.98f, 0.1f, 0.98f)));
            return prefab;
        }

        // A person: the animated body with the bones the code reaches (head, hands, butt, spine), its renderer and
        // the visual interest other people take in it.
        private static T person<T>(Prefabs type) where T : Person
        {
            GameObject prefab = blank(type.ToString());
            prefab.layer = LayerMasks.ID_PEOPLE;
            prefab.AddComponent<Animator>();
            prefab.AddComponent<SkinnedMeshRenderer>();
            prefab.AddComponent<VisuallyInterestingObject>();
            CustomColors customColors = prefab.AddComponent<CustomColors>();
            Scene.set(customColors, "customColors", new[] { Color.black, Color.white, Color.gray, Color.gray });
            customColors.slot2Initialization = CustomColors.InitializationOption.RANDOMIZE_SATURATED;
            customColors.slot3Initialization = CustomColors.InitializationOption.RANDOMIZE_SATURATED;
            Transform hips = bone("Hips", prefab.transform);
            Transform spine = bone("Spine", hips);
            T person = prefab.AddComponent<T>();
            person.head = bone("Head", spine);
            person.leftHandTransform = bone("Hand.L", spine);
            person.rightHandTransform = bone("Hand.R", spine);
            person.butt = bone("Butt", hips);
            Guest guest = person as Guest;
            if (guest != null)
            {
                guest.spine = spine;
            }
            return person;
        }

        private static Transform bone(string name, Transform parent)
        {
            Transform bone = new GameObject(name).transform;
            bone.SetParent(parent, false);
            return bone;
        }

        // One head, torso and legs, each a skinned blank mesh on the skeleton's bones, and one hairstyle.
        private static BodyPartsContainer bodyParts(string name)
        {
            BodyPartsContainer container = ScriptableObject.CreateInstance<BodyPartsContainer>();
            container.name = name;
            container.heads = new[] { bodyPart(name + " Head") };
            container.torsos = new[] { bodyPart(name + " Torso") };
            container.legs = new[] { bodyPart(name + " Legs") };
            container.hairstyles = new[] { blank(name + " Hair") };
            return container;
        }

        private static GameObject bodyPart(string name)
        {
            GameObject part = blank(name);
            Transform[] bones = new Transform[skeleton.Length];
            for (int i = 0; i < skeleton.Length; i++)
            {
                bones[i] = bone(skeleton[i], part.transform);
            }
            SkinnedMeshRenderer renderer = part.AddComponent<SkinnedMeshRenderer>();
            renderer.sharedMesh = new Mesh { name = name };
            renderer.sharedMaterial = new Material(Shader.Find("Standard")) { name = name };
            renderer.bones = bones;
            renderer.rootBone = bones[0];
            return part;
        }

        // The baked animations for people drawn without an animator: one blank frame each.
        private static MeshAnimationCollection meshAnimations(string name)
        {
            MeshAnimationCollection collection = ScriptableObject.CreateInstance<MeshAnimationCollection>();
            collection.name = name;
            collection.material = new Material(Shader.Find("Standard")) { name = name };
            collection.materialInstanced = collection.material;
            foreach (System.Reflection.FieldInfo field in typeof(MeshAnimationCollection).GetFields())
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

        private static GameObject faceParts()
        {
            GameObject face = blank("Face Parts");
            foreach (string part in new[] { "eyes", "brows", "mouth" })
            {
                Transform partTransform = bone(part, face.transform);
                partTransform.gameObject.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = part };
                partTransform.gameObject.AddComponent<MeshRenderer>();
            }
            return face;
        }

        private static NameList names(string name, params string[] names)
        {
            NameList list = ScriptableObject.CreateInstance<NameList>();
            list.name = name;
            float[] probabilitySums = new float[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                probabilitySums[i] = i;
            }
            list.setValues(names, probabilitySums);
            return list;
        }
    }
}
