/*
 * Keeps a central registry of the game's assets. It holds prefab, material and particle references
 * assigned in the inspector, and turns the serialized prefab containers into name-keyed lookup
 * tables plus per-type lists of buildable content. OnEnable builds these tables from the
 * containers, default filters and default themes, and registerObject and unregisterObject let mod
 * code add or remove entries later, tagged with modContext. Callers resolve prefabs by reference
 * name or by Prefabs enum value through getPrefab and instantiatePrefab, and old names fall back
 * through a deprecated-name map. onStartGame sets up pools and sorts the deco, shop and attraction
 * lists, so objects registered after it are appended unsorted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.Rendering;
using Random = System.Random;

/// <summary>
/// Every lookup table and category list below is marked NonSerialized and is filled at runtime.
/// Nothing is persisted in the asset, so the contents depend entirely on what OnEnable and later
/// register calls put there.
/// </summary>
public class AssetManager : ScriptableSingleton<AssetManager>, IExtractString
{
    /// <summary>
    /// While non-null, each SerializedMonoBehaviour registered is tied to this mod entry under its
    /// reference name. When it is null, registrations count as built-in content and get no mod
    /// association.
    /// </summary>
    [NonSerialized]
    public ModManager.ModEntry modContext = null;
    
    /// <summary>
    /// This value is only an initial fallback, because onStartGame overwrites it with whatever
    /// RenderSettings.ambientLight holds at that moment.
    /// </summary>
    [NonSerialized]
    public Color defaultAmbientColor = new Color(0.6470588f, 0.6039216f, 0.854902f);

    [ScenarioGUIDProperty] 
    public string tutorialGUID;
    
    public MeshAnimationCollection defaultPersonMeshAnimations;
    public GameObject selectionCubeGO;
    public WireCube selectionOutlineGO;
    public GameObject vomitParticlesGO;
    public GameObject plopParticlesGO;
    public GameObject plopParticlesSmallGO;
    public GameObject footDustParticlesGO;
    public GameObject employeeLevelUpParticlesGO;
    public ParticleSystem drowningSplashesGO;
    public ParticleSystem drowningSplashdownGO;
    public ParticleSystem paintBlobsGO;
    public ParticleSystem zappedSmokeGO;
    public ParticleSystem lightningStrikeGO;
    public ParticleSystem personDeathGhostGO;
    public ParticleSystem grossFoodGO;
    public GameObject scenarioConnectionUnlockParticlesGO;
    public ParticleSystem scenarioConnectionUnlockFinishedParticlesGO;
    public GameObject scenarioCompleteSparklesGO;
    public GameObject selectedScenarioMarkerHighlightGO;
    public Material scenarioMarkerUncompletedMaterial;
    public Material scenarioMarkerCompletedMaterial;
    public Material scenarioMarkerFullyCompletedMaterial;

    public GameObject pathAttachmentRepairParticlesGO;
    public VomitFootprint vomitFootprintGO;
    public GameObject coasterFrictionWheelsGO;
    public GameObject gridCellProjectorGO;
    public GameObject gridCellDiagonalProjectorGO;
    public BuildAreaIndicator buildAreaIndicatorGO;
    public TerrainQuad terrainQuadGO;
    public TerrainAreaHighlight terrainAreaHighlightGO;
    public TerrainAreaHighlightRectangle terrainAreaHighlightRectangleGO;
    public TerrainAreaHighlightRectangleDecal terrainAreaHighlightRectangleDecalGO;
    public SupportRightsLandHighlight supportRightsLandHighlightGO;
    public DeliveryPalette deliveryPaletteGO;
    public Item broomGO;
    public Item wrenchGO;
    public Item smartphoneGO;
    public GameObject pathTunnelFrameGO;
    public GameObject glassPathTunnelFrameGO;
    public GameObject glassPathTunnelTransitionFrameGO;
    public GameObject glassPathTunnelEndCapGO;
    public WaterParticleEffect waterStormWaveGO;
    public WaterParticleEffect waterRainSplashGO;
    public Material waterMaterial;
    public Material waterEdgeMaterial;
    public RainController rainControllerGO;
    public ParticleSystem rainSheetsGO;
    public LightningBolt lightningBoltGO;
    public LightningImpact lightningImpactGO;
    public BodyPartsContainer maleGuestBodyparts;
    public BodyPartsContainer femaleGuestBodyparts;
    public Palette skinColorPalette;
    public PaletteGradient negativeToPositiveColorPalette;
    public PaletteGradient negativeToMediumColorPalette;
    public Palette treesPalette;
    public Palette rocksPalette;
    public GameObject handRailGO;
    public GameObject peopleFacePartsGO;
    public Vomit[] vomit;
    public HappyBot happyBot;
    public InfoPip infoPipNoResources;
    public InfoPip infoPipNoConnection;
    public InfoPip infoPipNoShopsConnected;
    public InfoPip infoPipNoPath;
    public InfoPip infoPipBroken;
    public InfoPip infoPipThunderstorm;
    public InfoPip infoPipJanitor;
    public InfoPip infoPipMechanic;
    public InfoPip infoPipSecurity;
    public InfoPip infoPipHauler;
    public InfoPip infoPipEntertainer;
    public Material selectedObjectMaterial;
    public Material dataViewMaterial;
    public Material dataViewMaterialInstanced;
    public Material trackedRideStatVisualizerMaterial;
    public Material diffuseMaterial;
    public Material specularMaterial;
    public Material undergroundViewTerrainMaterial;
    public Material seeThroughMaterial;
    public Material tvImageMaterial;
    public Material tvImageBrokenMaterial;
    public Material limitedBuildPositionsMaterial;
    public Shader standardShader;
    public BlueprintRenderer blueprintCameraGO;
    public GameObject builderSnapIndicatorGO;
    public BuilderHeightMarker builderHeightMarkerGO;
    public TrackedRideBuilder trackedRideBuilderGO;
    public BoatRideBuilder boatRideBuilderGO;
    public AttractionRepairBox attractionRepairBoxGO;
    public TerrainGridProjector terrainGridProjectorGO;
    public TerrainGridBuilderProjector terrainGridBuilderProjectorGO;
    public Projector terrainHighlightProjectorGO;
    public GameObject[] overhangFlatGOs;
    public GameObject overhangCornerGO;
    public GameObject overhangSlopeLeftGO;
    public GameObject overhangSlopeRightGO;
    public GameObject overhangSlopeLeftHalfGO;
    public GameObject overhangSlopeRightHalfGO;
    public BlockBuilder blockBuilderGO;
    public FenceBuilder fenceBuilderGO;
    public DecoBuilder decoBuilderGO;
    public PathAttachmentBuilder pathAttachmentBuilderGO;
    public FlatRideBuilder flatRideBuilderGO;
    public UtilityBuildingBuilder utilityBuildingBuilderGO;
    public ParkEntranceBuilder parkEntranceBuilderGO;
    public GameObject[] trashBinFillStateGOs;
    public PathTileMapper pathTileMapper;
    public PathTileMapper queueTileMapper;
    public PathTileMapper tunnelTileMapper;
    public PathTileMapper glassTunnelTileMapper;
    public PathTileMapper platformTileMapper;
    public PathTileMapper transportSystemTileMapper;
    public PathStyleContainer pathStyles;
    public PathStyleContainer employeePathStyles;
    public PathStyleContainer queueStyles;
    public PathTextSign defaultQueueSignGO;
    public GameObject transportSystemEndCapGO;
    public Material terrainMaterial;
    public TerrainType[] terrainTypes;
    public RideFenceStyleContainer rideFenceStyles;
    public SpecialSegmentSettings[] specialSegments;
    public Fence parkFenceGO;
    public Buoy parkFenceBuoyGO;
    public Fence[] parkFenceBuyLandGOs;
    public Buoy[] parkFenceBuoyBuyLandGOs;
    public PersonPickUpTool personPickUpToolGO;
    public PreviewRenderer previewRendererGO;
    public RuntimeBatcher runtimeBatcherGO;
    public ParkScreenshotCamera parkScreenshotCameraGO;
    public BlueprintScreenshotCamera blueprintScreenshotCameraGO;
    public BlueprintBuilder blueprintBuilderGO;
    public BirdFlockSpawner birdSpawnerGO;
    public FlySwarm flySwarmGO;
    public ColorCorrectionFilter[] defaultColorCorrectionFilters;
    public NameList forenamesMale;
    public NameList forenamesFemale;
    public NameList surnames;
    public SaveController saveControllerGo;
    public ExceptionWatcher exceptionWatcher;
    public DestructManager destructManagerGO;
    public TrashDump trashDumpGO;
    public DeliveriesPad deliveriesPadGo;
    public LlockhamIndustries.Decals.ProjectionRenderer zoneMarkerGO;
    public LlockhamIndustries.Decals.ProjectionRenderer zoneMarkerBorderGO;
    public Mesh rideLightMesh;
    public Material rideLightMaterial;
    public Mesh guestSittingMesh;
    public Material sceneViewGhostMaterial;
    public GameObject tokenGetGO;
    public GameObject tokenFlashGO;
    public ShaderVariantCollection shaderVariants;
    public FadeTransitionBlackIn fadeTransitionBlackInGO;
    public FadeTransitionBlackOut fadeTransitionBlackOutGO;

    /// <summary>
    /// These themes are registered in OnEnable. Duplicate tags are rejected there with an error
    /// rather than replaced.
    /// </summary>
    [SerializeField] 
    private ThemeContainer[] defaultThemes;
    public Material vertexColorDiffuseMaterial;
    public Material vertexColorSpecularMaterial;
    public Material vertexColorsTransparentMaterial;

    /// <summary>
    /// Indexed directly by getDistinctColor. Indices past the end of this array get a seeded
    /// pseudo-random colour instead.
    /// </summary>
    [Header("Colors")]
    [SerializeField]
    Color[] distinctColors;

    [Header("Object references for mods")]
    public Material[] objectMaterials;
    public Material signTextMaterial;
    public Material tvMaterial;
    public Entrance attractionEntranceGO;
    public Exit attractionExitGO;
    public GameObject rideFenceGO;
    public FlatRideEntranceExitBuilder flatRideEntranceExitBuilderGO;

    /// <summary>
    /// The slot order matters: OnEnable casts a running counter over the non-null slots to a
    /// Prefabs value, so the enum values line up with this order.
    /// </summary>
    [SerializeField] private GameObjectContainer serializablePrefabs;
    /// <summary>
    /// Not read anywhere in this class.
    /// </summary>
    [SerializeField] private GameObjectContainer particleSystemPrefabs;
    /// <summary>
    /// The position of each element is cast to a ScriptableObjectPrefab value in OnEnable. The
    /// counter advances for every element, including ones that are not referenceable.
    /// </summary>
    [SerializeField] private ScriptableObjectContainer scriptableObjectPrefabs;

    /// <summary>
    /// Keyed by getReferenceName(). Registering a second object under the same name replaces the
    /// first one.
    /// </summary>
    [NonSerialized]
    private readonly Dictionary<string, SerializedMonoBehaviour> serializeableMonoBehaviours = new Dictionary<string, SerializedMonoBehaviour>();

    [NonSerialized]
    private readonly Dictionary<string, ReferenceableScriptableObject> referenceableScriptableObjects = new Dictionary<string, ReferenceableScriptableObject>();
        
    /// <summary>
    /// Maps each enum value to its member name. getPrefab then looks that name up among the
    /// reference names, so the enum path only finds a prefab whose reference name equals the enum
    /// member name.
    /// </summary>
    [NonSerialized]
    private readonly Dictionary<Prefabs, string> prefabNameAssoc = new Dictionary<Prefabs, string>(PrefabsComparer.Instance);

    [NonSerialized]
    private readonly Dictionary<ScriptableObjectPrefab, string> scriptableObjectPrefabNameAssoc = new Dictionary<ScriptableObjectPrefab, string>(ScriptableObjectPrefabComparer.Instance);

    /// <summary>
    /// Only holds entries for objects registered while modContext was set. A missing key means the
    /// object is not tied to a mod.
    /// </summary>
    [NonSerialized]
    private Dictionary<string, ModManager.ModEntry> serializeableMonoBehaviourModAssoc = new Dictionary<string, ModManager.ModEntry>();

    /// <summary>
    /// The category lists below are filled independently of each other, so an object that is
    /// several of these types appears in every list it matches.
    /// </summary>
    [NonSerialized]
    private readonly List<BuildableObject> buildableObjects = new List<BuildableObject>();
    [NonSerialized]
    private readonly List<Deco> decoObjects = new List<Deco>();
    [NonSerialized]
    private readonly List<Structure> structureObjects = new List<Structure>();
    [NonSerialized]
    private readonly List<Shop> shopObjects = new List<Shop>();
    [NonSerialized]
    private readonly List<Attraction> attractionObjects = new List<Attraction>();
    [NonSerialized]
    private readonly List<UtilityBuilding> utilityBuildingObjects = new List<UtilityBuilding>();
    [NonSerialized]
    private readonly List<PathAttachment> pathAttachmentObjects = new List<PathAttachment>();
    [NonSerialized]
    private readonly List<Product> productObjects = new List<Product>();
    [NonSerialized]
    private readonly List<Item> itemObjects = new List<Item>();
    /// <summary>
    /// Holds attractions that are flagged uncategorized or whose category tag starts with none of
    /// the attractionCategoryTags prefixes. Every entry here is also in attractionObjects.
    /// </summary>
    [NonSerialized]
    private readonly List<Attraction> uncategorizedAttractions = new List<Attraction>();

    /// <summary>
    /// These wrappers are live views over the lists above and are created in OnEnable. They reflect
    /// later registrations and the sorting in onStartGame, and they are null until OnEnable has
    /// run.
    /// </summary>
    private System.Collections.ObjectModel.ReadOnlyCollection<BuildableObject> buildableObjectsReadOnly;
    private System.Collections.ObjectModel.ReadOnlyCollection<Deco> decoObjectsReadOnly;
    private System.Collections.ObjectModel.ReadOnlyCollection<Structure> structureObjectsReadOnly;
    private System.Collections.ObjectModel.ReadOnlyCollection<Shop> shopObjectsReadOnly;
    private System.Collections.ObjectModel.ReadOnlyCollection<Attraction> attractionObjectsReadOnly;
    private System.Collections.ObjectModel.ReadOnlyCollection<UtilityBuilding> utilityBuildingObjectsReadOnly;
    private System.Collections.ObjectModel.ReadOnlyCollection<PathAttachment> pathAttachmentObjectsReadOnly;
    private System.Collections.ObjectModel.ReadOnlyCollection<Product> productObjectsReadOnly;
    private System.Collections.ObjectModel.ReadOnlyCollection<Item> itemObjectsReadOnly;
    private System.Collections.ObjectModel.ReadOnlyCollection<Attraction> uncategorizedAttractionsReadOnly;

    [NonSerialized]
    private readonly List<ThemeContainer> themes = new List<ThemeContainer>();

    [NonSerialized]
    private readonly List<ColorCorrectionFilter> colorCorrectionFilters = new List<ColorCorrectionFilter>();

    /// <summary>
    /// Filled in OnEnable for five employee types. Any other Prefabs key is absent.
    /// </summary>
    [NonSerialized]
    public readonly Dictionary<Prefabs, InfoPip> employeeTypePips = new Dictionary<Prefabs, InfoPip>();
    
    private System.Collections.ObjectModel.ReadOnlyCollection<ThemeContainer> themesReadOnly;

    /// <summary>
    /// Maps old prefab names to their replacement names for getPrefab. OnEnable flattens chains in
    /// this map, so a single lookup always lands on the last name in a chain.
    /// </summary>
    [NonSerialized]
    private Dictionary<string, string> deprecatedPrefabMapping = new Dictionary<string, string>()
    {
        {"RideEntrance", "AttractionEntrance"},
        {"RideExit", "AttractionExit"},
        {"StationEntrance", "AttractionEntrance"},
        {"StationExit", "AttractionExit"},
        {"HauntedMansionRide", "GhostMansionRide"},
        {"HauntedMansionRideCar", "GhostMansionRideCar"},
        {"RoofCastleFlat", "RoofGenericFlat"},
        {"WallCastleBottom2Nobrick", "WallGeneric"},
        {"WallCastleBottomBrick", "WallCastleMiddleBrick"},
        {"WallCastleBottomNobrick", "WallGeneric"},
        {"WallCastleCornerBottom2Nobrick", "WallGenericCorner"},
        {"WallCastleCornerBottomBrick", "WallCastleCornerMiddleBrick"},
        {"WallCastleCornerBottomNobrick", "WallGenericCorner"},
        {"WallCastleDoorBottom2Nobrick", "WallCastleDoorMiddleNobrick"},
        {"WallCastleDoorBottomBrick", "WallCastleDoorMiddleBrick"},
        {"WallCastleDoorBottomNobrick", "WallCastleDoorMiddleNobrick"},
        {"WallCastleRoundcornerBottom2Nobrick", "WallGenericCornerRound"},
        {"WallCastleRoundcornerBottomNobrick", "WallGenericCornerRound"},
        {"WallCastleWindowBottom2Nobrick", "WallCastleWindowMiddleNobrick"},
        {"WallCastleWindowBottomBrick", "WallCastleWindowMiddleBrick"},
        {"WallCastleWindowBottomNobrick", "WallCastleWindowMiddleNobrick"},
        {"WallCastleCornerMiddleNobrick", "WallGenericCorner"},
        {"WallCastleMiddleNobrick", "WallGeneric"},
        {"WallCastleRoundcornerMiddleNobrick", "WallGenericCornerRound"},
        {"RoofCastleFlatRoundcorner", "RoofGenericFlatRound"},
        {"RoofCastleFlatAnglecorner", "RoofGenericFlatCorner"},
        {"WallCastleCornerTopNobrick", "WallGenericCorner"},
        {"WallCastleCornerTopBrick", "WallCastleCornerMiddleBrick"},
        {"WallCastleDoorTopBrick", "WallCastleDoorMiddleBrick"},
        {"WallCastleDoorTopNobrick", "WallCastleDoorMiddleNobrick"},
        {"WallCastleRoundcornerTopNobrick", "WallGenericCornerRound"},
        {"WallCastleTopBrick", "WallCastleMiddleBrick"},
        {"WallCastleTopNobrick1", "WallGeneric"},
        {"WallCastleWindowTopBrick", "WallCastleWindowMiddleBrick"},
        {"WallCastleWindowTopNobrick", "WallCastleWindowMiddleNobrick"},
        {"RoofCastleBlock", "BlockGenericQuarter"},
        {"FloorCastle", "RoofGenericFlat"},
        {"Deliveries", "DeliveriesPadStandalone"},
        {"TrashDump", "TrashDumpStandalone"}
    };

    /// <summary>
    /// Matched as case-insensitive prefixes, so a tag such as "attractions/coasters/wooden" counts
    /// as categorized under "Attractions/Coasters".
    /// </summary>
    private string[] attractionCategoryTags = { "Attractions/Calm Rides", "Attractions/Thrill Rides", "Attractions/Coasters", "Attractions/Transport Rides", "Attractions/Water Rides" };

    /// <summary>
    /// Should run once registrations are in place. It only sorts what is registered at the time of
    /// the call, and it assumes every pooled prefab field below has been assigned.
    /// </summary>
    public void onStartGame() {
        // Captures the scene's ambient light at game start, replacing the field's hard-coded
        // initial colour.
        defaultAmbientColor = RenderSettings.ambientLight;
        
        broomGO.CreatePool();
        wrenchGO.CreatePool();
        smartphoneGO.CreatePool();
        vomitFootprintGO.CreatePool();
        footDustParticlesGO.CreatePool();
        waterStormWaveGO.CreatePool();
        waterRainSplashGO.CreatePool();
        terrainQuadGO.CreatePool();
        zoneMarkerGO.CreatePool();
        zoneMarkerBorderGO.CreatePool();

        // Sorts by display name. When the names compare equal, or when either object or either
        // name is null, the comparison falls back to each prefab's position in
        // serializablePrefabs. Objects missing from that array get IndexOf -1 and so sort before
        // listed ones at equal names.
        decoObjects.Sort(delegate(Deco s1, Deco s2) {
            int comp = 0;
            if (s1 != null && s2 != null)
            {
               var name1 = s1.getName();
               var name2 = s2.getName();
               if (name1 != null && name2 != null)
               {
                 // string.CompareTo uses the current culture, so the final order can differ
                 // between locales.
                 comp = name1.CompareTo(name2);
               }
            }

            if (comp == 0)
            {
                return Array.IndexOf(serializablePrefabs.gameObjects, s1.gameObject) - Array.IndexOf(serializablePrefabs.gameObjects, s2.gameObject);
            }
            return comp;
        });

        // Unlike the deco sort, these comparisons have no null guard and no tie-breaker. Equal
        // names keep no defined relative order, because List.Sort is not stable.
        shopObjects.Sort(delegate(Shop s1, Shop s2) {
            return s1.getName().CompareTo(s2.getName());
        });

        attractionObjects.Sort(delegate(Attraction s1, Attraction s2) {
            return s1.getName().CompareTo(s2.getName());
        });
    }
    
    /// <summary>
    /// Builds the live read-only wrappers, flattens the deprecated-name map, then registers the
    /// built-in prefabs, scriptable objects, default filters and themes. prefabNameAssoc,
    /// scriptableObjectPrefabNameAssoc and employeeTypePips are filled with Dictionary.Add, which
    /// throws on an existing key, so those maps must be empty when this runs.
    /// </summary>
    public void OnEnable() {
        buildableObjectsReadOnly = buildableObjects.AsReadOnly();
        decoObjectsReadOnly = decoObjects.AsReadOnly();
        structureObjectsReadOnly = structureObjects.AsReadOnly();
        shopObjectsReadOnly = shopObjects.AsReadOnly();
        attractionObjectsReadOnly = attractionObjects.AsReadOnly();
        uncategorizedAttractionsReadOnly = uncategorizedAttractions.AsReadOnly();
        utilityBuildingObjectsReadOnly = utilityBuildingObjects.AsReadOnly();
        pathAttachmentObjectsReadOnly = pathAttachmentObjects.AsReadOnly();
        productObjectsReadOnly = productObjects.AsReadOnly();
        itemObjectsReadOnly = itemObjects.AsReadOnly();
        themesReadOnly = themes.AsReadOnly();
        colorCorrectionFiltersReadOnly = colorCorrectionFilters.AsReadOnly();

        // The loop iterates a copy of the map because it writes new values back into the original.
        // Writing into a dictionary while enumerating it throws.
        foreach (KeyValuePair<string, string> item in new Dictionary<string, string>(deprecatedPrefabMapping))
        {
            string value = item.Value;
            string newValue;
            // Follows the chain of renames as far as it goes. For a hypothetical map A→B, B→C, the
            // entry for A ends with value C. The loop stops when a lookup leads back to the
            // entry's own first target.
            while(deprecatedPrefabMapping.TryGetValue(value, out newValue))
            {
                if(newValue == item.Value)
                {
                    break;
                }
                value = newValue;
            }

            // Writes back only when the chain moved past the original target, so entries that are
            // already final are left untouched.
            if(value != item.Value)
            {
                deprecatedPrefabMapping[item.Key] = value;
            }
        }
        
        int i = 0;
        foreach (GameObject prefab in serializablePrefabs.gameObjects)
        {
            // Null slots are skipped before the counter increments. Every later slot therefore
            // takes the index one lower than its array position.
            if (prefab == null)
            {
                Debug.LogWarning("Prefab doesn't exist anymore. Rebuild prefab list!");
                continue;
            }
            SerializedMonoBehaviour item = prefab.GetComponent<SerializedMonoBehaviour>();
            if (item != null)
            {
                registerObject(item);
                // The counter also advances for non-null prefabs that have no
                // SerializedMonoBehaviour; only those prefabs are left out of the name map.
                Prefabs value = (Prefabs) i;
                prefabNameAssoc.Add(value, value.ToString());
            }
            i++;
        }

        // fill dictionary with ScriptableObjectPrefab < - > name
        i = 0;
        // The `is` test is false for null elements as well as for non-referenceable ones. The
        // counter still advances for both, so enum values track array positions here.
        foreach (var scriptableObject in scriptableObjectPrefabs.scriptableObjects)
        {
            if (scriptableObject is ReferenceableScriptableObject referenceableScriptableObject)
            {
                registerObject(referenceableScriptableObject);
                ScriptableObjectPrefab value = (ScriptableObjectPrefab) i;
                scriptableObjectPrefabNameAssoc.Add(value, value.ToString());
            }
            i++;
        }

        foreach (var colorCorrectionFilter in defaultColorCorrectionFilters)
        {
            registerColorCorrectionFilter(colorCorrectionFilter);
        }

        foreach (var theme in defaultThemes)
        {
            registerTheme(theme);
        }

        employeeTypePips.Add(Prefabs.Janitor, infoPipJanitor);
        employeeTypePips.Add(Prefabs.Handyman, infoPipHauler);
        employeeTypePips.Add(Prefabs.Mechanic, infoPipMechanic);
        employeeTypePips.Add(Prefabs.Security, infoPipSecurity);
        employeeTypePips.Add(Prefabs.Entertainer, infoPipEntertainer);
    }

    /// <summary>
    /// Dispatches on the runtime type. Objects that are neither a SerializedMonoBehaviour nor a
    /// ReferenceableScriptableObject are silently ignored.
    /// </summary>
    public void registerObject(UnityEngine.Object obj) {
        if (obj is SerializedMonoBehaviour) {
            registerSerializedMonoBehaviour((SerializedMonoBehaviour) obj);
        } else if (obj is ReferenceableScriptableObject) {
            registerReferenceableScriptableObject((ReferenceableScriptableObject) obj);
        }
    }

    /// <summary>
    /// Adds the object to the name table, to the mod table if modContext is set, and to each
    /// category list its type matches. An object without a reference name is rejected with an
    /// error, and nothing is added.
    /// </summary>
    private void registerSerializedMonoBehaviour(SerializedMonoBehaviour smb)
    {
        String referenceName = smb.getReferenceName();

        if (referenceName == null) {
            Debug.LogError("Can't register object " + smb.name + ": referenceName is null");
            return;
        }

        // Re-registering a name first fully unregisters the old holder, removing it from every
        // category list as well. Dictionary.Add below would otherwise throw on the duplicate key.
        if (serializeableMonoBehaviours.ContainsKey(referenceName))
        {
            unregisterSerializedMonoBehaviour(referenceName);
        }

        this.serializeableMonoBehaviours.Add(referenceName, smb);

        if (modContext != null) {
            // The old holder's mod entry was removed during the unregister step above, so this Add
            // cannot hit an existing key.
            this.serializeableMonoBehaviourModAssoc.Add(referenceName, modContext);
        }

        if (smb is BuildableObject) {
            buildableObjects.Add((BuildableObject) smb);
        }
        if (smb is Deco) {
            decoObjects.Add((Deco) smb);
        }
        if (smb is Structure) {
            structureObjects.Add((Structure) smb);
        }
        if (smb is Shop) {
            shopObjects.Add((Shop) smb);
        }
        if (smb is Attraction) {
            Attraction attraction = ((Attraction) smb);
            attractionObjects.Add(attraction);

            // An attraction starts as uncategorized. It is moved out only when it is not flagged
            // uncategorized and its tag begins with one of the known category prefixes.
            bool categoryIn = true;

            if (!attraction.isUncategorized()) {
                string categoryTag = attraction.getCategoryTag();
                foreach (string tag in attractionCategoryTags) {
                    // For example, "Attractions/Water Rides/Log" matches "Attractions/Water
                    // Rides", so the attraction stays out of uncategorizedAttractions, while a tag
                    // like "Attractions/Shows" matches no prefix and is added.
                    if (categoryTag.StartsWith(tag, StringComparison.OrdinalIgnoreCase)) {
                        categoryIn = false;
                        break;
                    }
                }
            }

            if (categoryIn) {
                uncategorizedAttractions.Add(attraction);
            }
        }
        if (smb is UtilityBuilding) {
            utilityBuildingObjects.Add((UtilityBuilding) smb);
        }
        if (smb is PathAttachment) {
            pathAttachmentObjects.Add((PathAttachment) smb);
        }
        if (smb is Product) {
            productObjects.Add((Product) smb);
        }
        if (smb is Item) {
            itemObjects.Add((Item) smb);
        }
    }
    
    /// <summary>
    /// Follows the same replace-on-duplicate rule as the MonoBehaviour path, but this kind of
    /// object has no category lists and no mod association.
    /// </summary>
    private void registerReferenceableScriptableObject(ReferenceableScriptableObject referenceableScriptableObject)
    {
        String referenceName = referenceableScriptableObject.getReferenceName();

        if (referenceName == null) {
            Debug.LogError("Can't register object " + referenceableScriptableObject.name + ": referenceName is null");
            return;
        }

        if (referenceableScriptableObjects.ContainsKey(referenceName)) {
            unregisterReferenceableScriptableObject(referenceName);
        }

        this.referenceableScriptableObjects.Add(referenceName, referenceableScriptableObject);
    }

    public void unregisterObject(UnityEngine.Object obj) {
        if (obj is SerializedMonoBehaviour) {
            unregisterSerializedMonoBehaviour((SerializedMonoBehaviour) obj);
        } else if (obj is ReferenceableScriptableObject) {
            unregisterReferenceableScriptableObject((ReferenceableScriptableObject) obj);
        } 
    }
    
    /// <summary>
    /// Uses the dictionary indexer, which throws KeyNotFoundException for an unknown name. The only
    /// caller checks ContainsKey first.
    /// </summary>
    private void unregisterSerializedMonoBehaviour(String referenceName)
    {
        unregisterSerializedMonoBehaviour(this.serializeableMonoBehaviours[referenceName]);
    }

    /// <summary>
    /// Removes the name-table and mod-table entries by the object's reference name, then removes
    /// this instance from each category list that matches its type. List.Remove just returns false
    /// when the instance is not present, so unregistering twice is harmless for the lists.
    /// </summary>
    private void unregisterSerializedMonoBehaviour(SerializedMonoBehaviour smb)
    {
        if (smb == null)
            return;

        String referenceName = smb.getReferenceName();

        serializeableMonoBehaviours.Remove(referenceName);
        serializeableMonoBehaviourModAssoc.Remove(referenceName);

        if (smb is BuildableObject) {
            buildableObjects.Remove((BuildableObject) smb);
        }
        if (smb is Deco) {
            decoObjects.Remove((Deco) smb);
        }
        if (smb is Structure) {
            structureObjects.Remove((Structure) smb);
        }
        if (smb is Shop) {
            shopObjects.Remove((Shop) smb);
        }
        if (smb is Attraction) {
            attractionObjects.Remove((Attraction) smb);
            uncategorizedAttractions.Remove((Attraction) smb);
        }
        if (smb is UtilityBuilding) {
            utilityBuildingObjects.Remove((UtilityBuilding) smb);
        }
        if (smb is PathAttachment) {
            pathAttachmentObjects.Remove((PathAttachment) smb);
        }
        if (smb is Product) {
            productObjects.Remove((Product) smb);
        }
        if (smb is Item) {
            itemObjects.Remove((Item) smb);
        }
    }
    
    private void unregisterReferenceableScriptableObject(string referenceName)
    {
        unregisterReferenceableScriptableObject(referenceableScriptableObjects[referenceName]);
    }

    private void unregisterReferenceableScriptableObject(ReferenceableScriptableObject referenceableScriptableObject)
    {
        if ( referenceableScriptableObject == null )
            return;

        referenceableScriptableObjects.Remove(referenceableScriptableObject.getReferenceName());
    }

    /// <summary>
    /// Returns null for a null argument and for objects registered without a mod context.
    /// </summary>
    public ModManager.ModEntry getModForSerializedMonoBehaviour(SerializedMonoBehaviour smb) {
        if (smb == null) {
            return null;
        }

        this.serializeableMonoBehaviourModAssoc.TryGetValue(smb.getReferenceName(), out ModManager.ModEntry modEntry);

        return modEntry;
    }
    
    private System.Collections.ObjectModel.ReadOnlyCollection<ColorCorrectionFilter> colorCorrectionFiltersReadOnly;

    /// <summary>
    /// Returns the filter whose identifier equals the argument exactly. A null or unmatched
    /// identifier falls back to the first registered filter, and the method returns null only when
    /// no filters are registered.
    /// </summary>
    public ColorCorrectionFilter getColorCorrectionFilter(String identifier) {
        if (colorCorrectionFilters.Count <= 0) {
            return null;
        }

        if (identifier != null) {
            foreach (var colorCorrectionFilter in this.colorCorrectionFilters) {
                if (colorCorrectionFilter.identifier == identifier) {
                    return colorCorrectionFilter;
                }
            }
        }

        return colorCorrectionFilters[0];
    }

    /// <summary>
    /// Filters with the same identifier are replaced, and the newcomer goes to the end of the list.
    /// This can change the fallback: registering A' over filters [A, B] yields [B, A'], so
    /// getColorCorrectionFilter(null) then returns B.
    /// </summary>
    public void registerColorCorrectionFilter(ColorCorrectionFilter colorCorrectionFilter) {
        if (colorCorrectionFilter.identifier == null) {
            Debug.LogError("Can't register color correction filter - identifier property is null.");
            return;
        }

        // Enumerates a ToArray copy because unregistering removes from the list being walked,
        // which a foreach over the live List would reject.
        foreach (var colorCorrectionFilter1 in this.colorCorrectionFilters.ToArray()) {
            if (colorCorrectionFilter1.identifier == colorCorrectionFilter.identifier) {
                this.unregisterColorCorrectionFilter(colorCorrectionFilter1);
            }
        }

        this.colorCorrectionFilters.Add(colorCorrectionFilter);
    }

    /// <summary>
    /// Resolves the identifier through getColorCorrectionFilter, so it is subject to the same
    /// fallback rule before removal.
    /// </summary>
    public void unregisterColorCorrectionFilter(String identifier) {
        unregisterColorCorrectionFilter(getColorCorrectionFilter(identifier));
    }

    public void unregisterColorCorrectionFilter(ColorCorrectionFilter colorCorrectionFilter) {
        this.colorCorrectionFilters.Remove(colorCorrectionFilter);
    }

    /// <summary>
    /// Returns null when no theme has this tag.
    /// </summary>
    public ThemeContainer getTheme(string themeTag) {
        this.themeTagThemeContainerAssoc.TryGetValue(themeTag, out ThemeContainer themeContainer);

        return themeContainer;
    }

    /// <summary>
    /// Unlike filters and prefabs, themes are not replaced on a duplicate tag. The first theme
    /// registered under a tag wins, and later ones are refused with an error.
    /// </summary>
    public void registerTheme(ThemeContainer theme) {
        if (theme == null) {
            Debug.LogError("Can't register theme - is null");
            return;
        }

        if (themeTagThemeContainerAssoc.ContainsKey(theme.themeTag)) {
            Debug.LogError("Can't register theme - a theme with tag " + theme.themeTag + " already exists.");
            return;
        }

        this.themes.Add(theme);
        this.themeTagThemeContainerAssoc.Add(theme.themeTag, theme);
    }

    /// <summary>
    /// The tag entry is removed only if this exact theme was in the list. Passing a different theme
    /// that carries the same tag leaves the registered one intact.
    /// </summary>
    public void unregisterTheme(ThemeContainer theme) {
        if (this.themes.Remove(theme)) {
            this.themeTagThemeContainerAssoc.Remove(theme.themeTag);
        }
    }
    /// <summary>
    /// Kept in step with the themes list by registerTheme and unregisterTheme; getTheme reads only
    /// this map.
    /// </summary>
    [NonSerialized]
    private readonly Dictionary<string, ThemeContainer> themeTagThemeContainerAssoc = new Dictionary<string, ThemeContainer>();

    /// <summary>
    /// Gets the name of the prefab as specified in the Prefabs enum.
    /// </summary>
    /// <param name="prefab"></param>
    /// <returns></returns>
    public String resolvePrefabName(Prefabs prefab) {
        // Returns null for enum values not filled in OnEnable, for example slots that were null or
        // had no SerializedMonoBehaviour.
        prefabNameAssoc.TryGetValue(prefab, out string prefabName);
        return prefabName;
    }

    /// <summary>
    /// Gets the name of the scriptable object prefab.
    /// </summary>
    /// <param name="scriptableObjectPrefab"></param>
    /// <returns></returns>
    public String resolveScriptableObjectName(ScriptableObjectPrefab scriptableObjectPrefab) {
        scriptableObjectPrefabNameAssoc.TryGetValue(scriptableObjectPrefab, out string prefabName);
        return prefabName;
    }

    /// <summary>
    /// Gets the prefab with the specified name.
    /// </summary>
    /// <param name="prefabName">name of the simple nameProperty</param>
    /// <returns></returns>
    public SerializedMonoBehaviour getPrefab(string prefabName) {
        // A null name returns null here. This is also how an unresolved Prefabs value passed
        // through the enum overload ends up.
        if (prefabName == null)
            return null;

        // A direct hit on a current reference name always takes priority over the deprecated
        // mapping.
        if (!this.serializeableMonoBehaviours.TryGetValue(prefabName, out SerializedMonoBehaviour foundBehaviour)) {
            if (!this.deprecatedPrefabMapping.TryGetValue(prefabName, out string newName)) {
                return null;
            }

            // for downward compatibility with old saves 
            Debug.LogWarning($"Deprecated prefab {prefabName} - using {newName}");
            prefabName = newName;
            // Because OnEnable flattened the map, this single second lookup reaches the final
            // replacement name. The result is still null if nothing is registered under that name.
            this.serializeableMonoBehaviours.TryGetValue(prefabName, out foundBehaviour);
        }

        return foundBehaviour;
    }

    /// <summary>
    /// Gets the prefab behaviour with the specified name and specified type
    /// </summary>
    /// <param name="prefabName">name of the simple nameProperty</param>
    /// <returns></returns>
    public T getPrefab<T>(string prefabName) where T : SerializedMonoBehaviour {
        // The `as` cast means a name that exists but belongs to another type yields null rather
        // than throwing.
        return getPrefab(prefabName) as T;
    }

    /// <summary>
    /// gets the prefab by enum Prefab
    /// </summary>
    /// <param name="prefab"></param>
    /// <returns></returns>
    public SerializedMonoBehaviour getPrefab(Prefabs prefab) {
        return getPrefab(resolvePrefabName(prefab));
    }

    /// <summary>
    /// gets the prefab with the specified type with the specified enum Prefab
    /// </summary>
    /// <param name="prefab"></param>
    /// <returns></returns>
    public T getPrefab<T>(Prefabs prefab) where T : SerializedMonoBehaviour {
        return getPrefab(prefab) as T;
    }

    public T getReferenceableScriptableObject<T>(ScriptableObjectPrefab scriptableObjectPrefab) where T : ReferenceableScriptableObject {
        return getReferenceableScriptableObject<T>(resolveScriptableObjectName(scriptableObjectPrefab));
    }

    /// <summary>
    /// No deprecated-name fallback applies to scriptable objects. An unknown name or a wrong type
    /// both give null.
    /// </summary>
    public T getReferenceableScriptableObject<T>(String scriptableObjectPrefabName ) where T : ReferenceableScriptableObject {
        if (scriptableObjectPrefabName == null)
            return null;

        referenceableScriptableObjects.TryGetValue(scriptableObjectPrefabName, out ReferenceableScriptableObject result);

        return result as T;
    }

    public T instantiatePrefab<T>(Prefabs prefab) where T : SerializedMonoBehaviour {
        return instantiatePrefab<T>(prefab, Vector3.zero, Quaternion.identity);
    }

    /// <summary>
    /// Returns null early when the enum value has no registered name, instead of passing a null
    /// name on.
    /// </summary>
    public T instantiatePrefab<T>(Prefabs prefab, Vector3 position, Quaternion rotation) where T : SerializedMonoBehaviour {
        string prefabName = resolvePrefabName(prefab);

        if (prefabName == null)
            return null;

        return instantiatePrefab<T>(prefabName, position, rotation);
    }

    public T instantiatePrefab<T>(string prefabName) where T : SerializedMonoBehaviour {
        return instantiatePrefab<T>(prefabName, Vector3.zero, Quaternion.identity);
    }

    /// <summary>
    /// Uses a hard cast, unlike getPrefab&lt;T&gt;, so a registered prefab of a different type
    /// throws InvalidCastException. An unknown name passes null to Object.Instantiate, which Unity
    /// rejects with an exception.
    /// </summary>
    public T instantiatePrefab<T>(string prefabName, Vector3 position, Quaternion rotation) where T : SerializedMonoBehaviour {
        return (T) UnityEngine.Object.Instantiate(getPrefab(prefabName), position, rotation);
    }

    /// <summary>
    /// Gets all buildableObjects.
    /// </summary>
    public System.Collections.ObjectModel.ReadOnlyCollection<BuildableObject> getBuildableObjects() {
        return buildableObjectsReadOnly;
    }

    /// <summary>
    /// Gets all decoObjects.
    /// </summary>
    public System.Collections.ObjectModel.ReadOnlyCollection<Deco> getDecoObjects() {
        return decoObjectsReadOnly;
    }

    /// <summary>
    /// Gets all structures.
    /// </summary>
    public System.Collections.ObjectModel.ReadOnlyCollection<Structure> getStructureObjects() {
        return structureObjectsReadOnly;
    }

    /// <summary>
    /// Gets all shop objects.
    /// </summary>
    public System.Collections.ObjectModel.ReadOnlyCollection<Shop> getShopObjects() {
        return shopObjectsReadOnly;
    }

    /// <summary>
    /// Gets all attraction objects.
    /// </summary>
    public System.Collections.ObjectModel.ReadOnlyCollection<Attraction> getAttractionObjects() {
        return attractionObjectsReadOnly;
    }

    /// <summary>
    /// Returns the live list built during registration; it is not sorted in onStartGame.
    /// </summary>
    public System.Collections.ObjectModel.ReadOnlyCollection<Attraction> getUncategorizedAttractions() {
        return uncategorizedAttractionsReadOnly;
    }

    /// <summary>
    /// Gets all utilityBuilding objects.
    /// </summary>
    public System.Collections.ObjectModel.ReadOnlyCollection<UtilityBuilding> getUtilityBuildingObjects() {
        return utilityBuildingObjectsReadOnly;
    }

    /// <summary>
    /// Gets all pathAttachment objects.
    /// </summary>
    public System.Collections.ObjectModel.ReadOnlyCollection<PathAttachment> getPathAttachmentObjects() {
        return pathAttachmentObjectsReadOnly;
    }

    /// <summary>
    /// Gets all product objects.
    /// </summary>
    public System.Collections.ObjectModel.ReadOnlyCollection<Product> getProductObjects() {
        return productObjectsReadOnly;
    }

    /// <summary>
    /// Gets all itemObjects objects.
    /// </summary>
    public System.Collections.ObjectModel.ReadOnlyCollection<Item> getItemObjects() {
        return itemObjectsReadOnly;
    }

    public System.Collections.ObjectModel.ReadOnlyCollection<ColorCorrectionFilter> getColorCorrectionFilters() {
        return colorCorrectionFiltersReadOnly;
    }

    public System.Collections.ObjectModel.ReadOnlyCollection<ThemeContainer> getThemes() {
        return themesReadOnly;
    }

    /// <summary>
    /// Yields, in order, theme display names, terrain type names, filter names, the names of the
    /// three path-style sets, and then campaign scenario descriptions. The method is an iterator,
    /// so the campaign cache is refreshed only when enumeration actually reaches that part.
    /// </summary>
    public IEnumerable<object> extractString() {
        foreach (var theme in themes) {
            yield return  theme.displayName;
        }

        foreach (var terrainType in terrainTypes) {
            yield return terrainType.name;
        }

        foreach (var colorCorrectionFilter in colorCorrectionFilters) {
            yield return colorCorrectionFilter.name;
        }

        foreach (PathStyle pathStyle in pathStyles.pathStyles) {
            yield return pathStyle.name;
        }

        foreach (PathStyle pathStyle in queueStyles.pathStyles) {
            yield return pathStyle.name;
        }

        foreach (PathStyle pathStyle in employeePathStyles.pathStyles) {
            yield return pathStyle.name;
        }

        SavegameManager.Campaign.updateCache();
        foreach(var file in SavegameManager.Campaign.getFiles())
        {
            yield return file.savegameHeader.scenario.description;
        }
    }

    /// <summary>
    /// Expects a non-negative index, since a negative value skips the fallback and the array access
    /// then throws. For indices past the palette, the index seeds System.Random, so a given index
    /// yields the same colour on every call. For example, with an 8-colour palette, index 12 always
    /// gives the same seeded colour.
    /// </summary>
    public Color getDistinctColor(int colorIndex) {
        if (colorIndex >= this.distinctColors.Length) {
            Random r = new Random(colorIndex);
            return new Color(r.NextFloat(0f, 1f), r.NextFloat(0f, 1f), r.NextFloat(0f, 1f));
        }

        return distinctColors[colorIndex];
    }
}
