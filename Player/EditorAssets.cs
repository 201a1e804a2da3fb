// The assets that the game's ScriptableObjects (AssetManager, UIAssetManager, SoundAssetManager) and scenes
// refer to. In Unity they are editor-made prefabs and art; here the prefabs are put together in code from
// the game's real components, and art (materials, textures, meshes, sounds) is a blank placeholder.
using System;
using System.Collections.Generic;
using System.Reflection;
using Caldavo;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Player
{
    public static partial class EditorAssets
    {
        public static MConfig audioConfig { get; private set; }

        /// <summary>Fills the asset managers' references, once (again after PlayerLoopHost.Reset destroyed them).</summary>
        public static void setUp()
        {
            if (audioConfig != null)
            {
                return;
            }
            audioConfig = ScriptableObject.CreateInstance<MConfig>();
            fillAudioConfig(audioConfig);

            PlayerLoopHost.LoadAsset<AssetManager>(assetManager =>
            {
                GameObjectContainer serializablePrefabs = ScriptableObject.CreateInstance<GameObjectContainer>();
                serializablePrefabs.gameObjects = prefabsByType();
                Scene.set(assetManager, "serializablePrefabs", serializablePrefabs);
                ScriptableObjectContainer scriptableObjectPrefabs = ScriptableObject.CreateInstance<ScriptableObjectContainer>();
                scriptableObjectPrefabs.scriptableObjects = new ScriptableObject[0];
                Scene.set(assetManager, "scriptableObjectPrefabs", scriptableObjectPrefabs);
                assetManager.terrainTypes = new[] { terrainType("Grass", 0), terrainType("Sand", 1), terrainType("Dirt", 2) };
                assetsStart(assetManager);
                assetsBuilding(assetManager);
                assetsRides(assetManager);
                assetsPeople(assetManager);
                assetsManagement(assetManager);
                assetsSystems(assetManager);
                fillMissing(assetManager, 2, false);
            });
            PlayerLoopHost.LoadAsset<UIAssetManager>(uiAssetManager =>
            {
                fillUIAssets(uiAssetManager);
                uiAssetsStart(uiAssetManager);
                uiAssetsBuilding(uiAssetManager);
                uiAssetsRides(uiAssetManager);
                uiAssetsPeople(uiAssetManager);
                uiAssetsManagement(uiAssetManager);
                uiAssetsSystems(uiAssetManager);
                fillMissing(uiAssetManager, 2, true);
            });
            PlayerLoopHost.LoadAsset<SoundAssetManager>(soundAssetManager =>
            {
                soundAssetsSystems(soundAssetManager);
                soundAssetsRides(soundAssetManager);
                fillMissing(soundAssetManager, 2, false);
            });
        }

        // Each part of the game puts its prefabs and assets together in its own file (EditorAssets.<Part>.cs).
        static partial void fillAudioConfig(MConfig config);
        static partial void prefabsStart(Dictionary<Prefabs, GameObject> prefabs);
        static partial void prefabsBuilding(Dictionary<Prefabs, GameObject> prefabs);
        static partial void prefabsRides(Dictionary<Prefabs, GameObject> prefabs);
        static partial void prefabsPeople(Dictionary<Prefabs, GameObject> prefabs);
        static partial void prefabsManagement(Dictionary<Prefabs, GameObject> prefabs);
        static partial void prefabsSystems(Dictionary<Prefabs, GameObject> prefabs);
        static partial void assetsStart(AssetManager assets);
        static partial void assetsBuilding(AssetManager assets);
        static partial void assetsRides(AssetManager assets);
        static partial void assetsPeople(AssetManager assets);
        static partial void assetsManagement(AssetManager assets);
        static partial void assetsSystems(AssetManager assets);
        static partial void uiAssetsStart(UIAssetManager ui);
        static partial void uiAssetsBuilding(UIAssetManager ui);
        static partial void uiAssetsRides(UIAssetManager ui);
        static partial void uiAssetsPeople(UIAssetManager ui);
        static partial void uiAssetsManagement(UIAssetManager ui);
        static partial void uiAssetsSystems(UIAssetManager ui);
        static partial void soundAssetsSystems(SoundAssetManager sound);
        static partial void soundAssetsRides(SoundAssetManager sound);

        // The serializable prefabs in the order of the Prefabs enum: those that jobs build here are put together
        // from the game's components; the others are blank placeholders of the same name.
        private static GameObject[] prefabsByType()
        {
            Dictionary<Prefabs, GameObject> built = new Dictionary<Prefabs, GameObject>();
            prefabsStart(built);
            prefabsBuilding(built);
            prefabsRides(built);
            prefabsPeople(built);
            prefabsManagement(built);
            prefabsSystems(built);
            Prefabs[] types = (Prefabs[])Enum.GetValues(typeof(Prefabs));
            GameObject[] prefabs = new GameObject[types.Length];
            foreach (Prefabs type in types)
            {
                GameObject prefab;
                prefabs[(int)type] = built.TryGetValue(type, out prefab) ? prefab : blank(type.ToString());
            }
            return prefabs;
        }

        private static TerrainType terrainType(string name, int sortOrder)
        {
            TerrainType terrainType = ScriptableObject.CreateInstance<TerrainType>();
            terrainType.name = name;
            terrainType.sortOrder = sortOrder;
            terrainType.groundTexture = new Texture2D(2, 2) { name = name };
            terrainType.cliffMaterial = material(name + " Cliff");
            return terrainType;
        }

        /// <summary>A blank placeholder prefab for art that is missing.</summary>
        public static GameObject blank(string name)
        {
            GameObject prefab = new GameObject(name);
            PlayerLoopHost.MakePrefab(prefab);
            return prefab;
        }

        /// <summary>A prefab holding the game's component T (and what it requires), as a plain prefab of the editor.</summary>
        public static T prefab<T>(string name) where T : Component
        {
            return (T)prefab(typeof(T), name);
        }

        private static Component prefab(Type type, string name)
        {
            GameObject prefab = blank(name);
            return type == typeof(Transform) ? prefab.transform : prefab.AddComponent(type);
        }

        /// <summary>A blank material (placeholder art).</summary>
        public static Material material(string name)
        {
            return new Material(Shader.Find("Standard")) { name = name };
        }

        /// <summary>A blank sprite (placeholder art).</summary>
        public static Sprite sprite(string name)
        {
            Sprite sprite = Sprite.Create(new Texture2D(2, 2) { name = name }, new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f));
            sprite.name = name;
            return sprite;
        }

        /// <summary>An empty child object of parent (a seat, a bone, a part the code finds or moves).</summary>
        public static Transform child(string name, Transform parent)
        {
            Transform child = new GameObject(name).transform;
            child.SetParent(parent, false);
            return child;
        }

        /// <summary>A buildable object's prefab in its layer, named by its type.</summary>
        public static T blockPrefab<T>(Prefabs type, string displayName, float price, int layer = LayerMasks.ID_PATHS) where T : BuildableObject
        {
            GameObject prefab = blank(type.ToString());
            prefab.layer = layer;
            T block = prefab.AddComponent<T>();
            block.setDisplayName(displayName);
            block.price = price;
            return block;
        }

        /// <summary>The bounding box of a buildable object, in its layers, that keeps other objects off it.</summary>
        public static BoundingBox boundingBox(GameObject prefab, BoundingVolume.Layers layers, Vector3 center, Vector3 size)
        {
            BoundingBox bounds = prefab.AddComponent<BoundingBox>();
            bounds.layers = layers;
            bounds.setBounds(new Bounds(center, size));
            return bounds;
        }

        /// <summary>A builder prefab with its ghost materials.</summary>
        public static T builder<T>(string name) where T : Builder
        {
            T builder = prefab<T>(name);
            ghostMaterials(builder, name);
            return builder;
        }

        /// <summary>The materials a builder draws its ghost with (and a Builder's plop particles).</summary>
        public static void ghostMaterials(BuilderBase builder, string name)
        {
            builder.ghostMaterial = material(name + " Ghost");
            builder.ghostStencilMaterial = material(name + " Ghost Stencil");
            builder.ghostCantBuildMaterial = material(name + " Ghost Can't Build");
            builder.ghostIntersectMaterial = material(name + " Ghost Intersect");
            Builder plopping = builder as Builder;
            if (plopping != null)
            {
                plopping.plopParticlesGO = blank(name + " Plop");
            }
        }

        /// <summary>A class of the game that is internal to it, by its full name.</summary>
        public static Type internalType(string name)
        {
            return typeof(GameController).Assembly.GetType(name, true);
        }

        /// <summary>A handler of the component (one the game keeps private) as a delegate of type T, for an event to call.</summary>
        public static T handler<T>(Component target, string method) where T : class
        {
            return Delegate.CreateDelegate(typeof(T), target, method) as T;
        }

        // Each serialized reference of the asset that the editor would have set and that no code here set
        // gets the plainest working object of its type: a prefab with the component, a new ScriptableObject
        // (filled the same way, to the given depth), blank art. UI prefabs get a RectTransform.
        private static void fillMissing(Object asset, int depth, bool ui)
        {
            for (Type type = asset.GetType(); type != null && type != typeof(ScriptableObject) && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!isSerialized(field) || !typeof(Object).IsAssignableFrom(field.FieldType) || field.FieldType.IsAbstract)
                    {
                        continue;
                    }
                    Object value = field.GetValue(asset) as Object;
                    if (value == null)
                    {
                        value = placeholder(field.FieldType, field.Name, depth, ui);
                        if (value != null)
                        {
                            field.SetValue(asset, value);
                        }
                    }
                }
            }
        }

        private static bool isSerialized(FieldInfo field)
        {
            return !field.IsNotSerialized && !field.IsInitOnly && (field.IsPublic || field.IsDefined(typeof(SerializeField), true));
        }

        private static Object placeholder(Type type, string name, int depth, bool ui)
        {
            if (type == typeof(GameObject))
            {
                return ui ? uiPrefab(name).gameObject : blank(name);
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                return ui ? uiPrefab(name).gameObject.AddComponent(type) : prefab(type, name);
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                ScriptableObject scriptableObject = ScriptableObject.CreateInstance(type);
                scriptableObject.name = name;
                if (depth > 1)
                {
                    fillMissing(scriptableObject, depth - 1, ui);
                }
                return scriptableObject;
            }
            if (type == typeof(Material))
            {
                return material(name);
            }
            if (type == typeof(Texture2D) || type == typeof(Texture))
            {
                return new Texture2D(2, 2) { name = name };
            }
            if (type == typeof(Mesh))
            {
                return new Mesh { name = name };
            }
            return null;
        }
    }
}
