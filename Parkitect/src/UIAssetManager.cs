/*
 * Gathers, on one singleton asset, the UI prefabs, sprites, textures, colors and editor panels
 * from which windows, tooltips and overlays are made. Only onStartGame has behaviour: it creates a
 * pool from the person highlighter object. Every other member is a reference that other code reads
 * by field name.
 */
using Parkitect.UI.Extensions;
using Parkitect.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIAssetManager : ScriptableSingleton<UIAssetManager>
{
	public void onStartGame()
	{
		// The highlighter is a plain GameObject, so the pool is typed on GameObject rather than on
		// a component.
		this.personHighlighterGO.CreatePool<GameObject>();
	}

	/// <summary>
	/// Window controller, skin and shared frame parts: rename button, favorite toggle and pan-to
	/// button for title and status bars.
	/// </summary>
	public UIWindowsController uiWindowsControllerGO;

	public GUISkin guiSkin;

	public UIWindowFrame uiWindowFrameGO;

	public Button titlebarRenameButtonGO;

	public Toggle titlebarFavoriteToggleGO;

	public Button statusbarPanToButtonGO;

	/// <summary>
	/// Info window prefabs, one for each kind of selected thing, such as park, attraction, guest,
	/// employee or shop.
	/// </summary>
	public TutorialWindow tutorialWindowGO;

	public ParkInfoWindow parkInfoWindowGO;

	public ParkFinanceWindow parkFinanceWindowGo;

	public ResearchWindow researchWindowGo;

	public AttractionInfoWindow attractionInfoWindowGO;

	public GuestInfoWindow guestInfoWindowGO;

	public EmployeeInfoWindow employeeInfoWindowGO;

	/// <summary>
	/// The task panels for mechanics and janitors are bare RectTransforms, not typed components.
	/// </summary>
	public RectTransform tasksMechanicPanelGO;

	public RectTransform tasksJanitorPanelGO;

	public ShopInfoWindow shopInfoWindowGO;

	public PathTextSignInfoWindow pathTextSignInfoWindowGO;

	/// <summary>
	/// Shop tooltip and product rows; the entry types list product effects, ingredients and profit
	/// per sale.
	/// </summary>
	public ShopInfoTooltip shopInfoTooltipGO;

	public TextMeshProUGUI productEffectEntryMoreGO;

	public ShopProductInfoEntry shopProductInfoEntryGO;

	public ShopProductEffectsInfoEntry shopProductEffectsInfoEntryGO;

	public ProductEffectEntry productEffectEntryGO;

	public ProductIngredientEntry productIngredientEntryGO;

	public ProductProfitPerSaleEntry productProfitPerSaleEntryGO;

	/// <summary>
	/// Color picker and size changer windows, paired with their button prefabs further down.
	/// </summary>
	public ColorPickerWindow colorPickerWindowGO;

	public ColorPickerPaletteWindow colorPickerPaletteWindowGO;

	public SizeChangerWindow sizeChangerWindowGO;

	public UtilityBuildingBuilderWindow utilityBuildingBuilderWindowGO;

	/// <summary>
	/// The track builder and guest overview windows are typed only as the base UIWindow.
	/// </summary>
	public UIWindow trackBuilderWindowGO;

	public UIWindow guestsOverviewWindowGO;

	/// <summary>
	/// World space helpers: height lines, floating text in plain and centered forms, and coaster
	/// stat labels.
	/// </summary>
	public HeightLineDrawer heightLineDrawerGO;

	public UIWorldSpaceText uiWorldSpaceTextGO;

	public UIWorldSpaceText uiCenteredWorldSpaceTextGO;

	public CoasterStatLabel coasterStatLabelGO;

	public OptionsMenu optionsMenuGO;

	public GameOverMenu gameOverMenuGO;

	public UIColorPickerPalettedButton uiColorPickerPalettedButton;

	public UIColorPaletteButton uiColorPaletteButton;

	public ColorPickerButton colorPickerButton;

	public UISizeChangerButton uiSizeChangerButton;

	/// <summary>
	/// Rows and columns for the finance views.
	/// </summary>
	public FinancesMonthColumn financesMonthColumnGO;

	public MoneyBalanceEntry moneyBalanceEntryGO;

	public CategoryColumnGroup categoryColumnGroupGO;

	public CategoryColumnCategory categoryColumnCategoryGO;

	public MoneyBalanceDetailsEntry moneyBalanceDetailsEntryGO;

	/// <summary>
	/// Pieces of the campaign and scenario map, plus dated devlog rows.
	/// </summary>
	public CampaignEntry campaignEntryGO;

	public ScenarioMarkerTooltip scenarioMarkerTooltipGO;

	public DevlogDateEntry devlogDateEntryGO;

	/// <summary>
	/// Zone drawing, visualization, info window and list entries.
	/// </summary>
	public ZonesDrawer zonesDrawerGO;

	public ZoneVisualization zoneVisualizationGO;

	public ZoneInfoWindow zoneInfoWindowGO;

	public ZoneEntry zoneEntryGO;

	public AttractionListEntry attractionListEntryGO;

	public ShopListEntry shopListEntryGO;

	/// <summary>
	/// Path and connection overlays; two prefabs share the ConnectionsVisualization type, one of
	/// them for resource deliveries.
	/// </summary>
	public BezierPath personPathDrawerGO;

	public SynchronizedStationsVisualization synchronizedStationsVisualizationGO;

	public ConnectionsVisualization connectionsVisualizationGO;

	public ConnectionsVisualization connectionsVisualizationResourceDeliveriesGO;

	/// <summary>
	/// Sprite used as a stripe pattern for visualizations.
	/// </summary>
	public Sprite visualizationPatternStripes;

	/// <summary>
	/// Person inspection pieces: experience tooltip and log, thought tooltip and marker, and money
	/// rows in the inventory.
	/// </summary>
	public PersonExperienceTooltip personExperienceTooltipGO;

	public PersonExperienceLogEntry personExperienceLogEntryGO;

	public PersonThoughtTooltip personThoughtTooltipGO;

	public PersonThoughtMarker personThoughtMarkerGO;

	public PersonInventoryItemMoneyEntry personInventoryItemMoneyEntryGO;

	public EmployeeEntry employeeEntryGO;

	public GuestEntry guestEntryGO;

	/// <summary>
	/// Drag handles for tower ride height and boat ride station length.
	/// </summary>
	public TowerRideHeightHandle towerRideHeightHandleGO;

	public BoatRideStationLengthHandle boatRidestationLengthHandleGO;

	/// <summary>
	/// World tooltips with one line, two lines, a height or an angle.
	/// </summary>
	public WorldTooltip worldTooltipGO;

	public TwoLineWorldTooltip twoLineWorldTooltipGO;

	public HeightTooltip heightTooltipGO;

	public AngleTooltip angleTooltipGO;

	public ParkRatingEntry parkRatingGO;

	/// <summary>
	/// Error, validation, performance, confirmation and message windows and bubbles.
	/// </summary>
	public ErrorWindow errorWindowGO;

	public StacktraceErrorWindow stacktraceErrorWindowGO;

	public FormValidationMessage formValidationErrorMessageGO;

	public PerformanceIssuesWindow performanceIssuesWindowGO;

	public ConfirmationWindow confirmationWindowGO;

	public ConfirmationBubble confirmationBubbleGO;

	public MessageBubble messageBubbleGO;

	public RenameWindow renameWindowGO;

	public PersonRenameWindow personRenameWindowGO;

	public JobEntry jobEntryGO;

	public GameObject personHighlighterGO;

	/// <summary>
	/// Four info windows share the UtilityBuildingInfoWindow type, one for each building kind.
	/// </summary>
	public UtilityBuildingInfoWindow depotInfoWindowGO;

	public UtilityBuildingInfoWindow staffRoomInfoWindowGO;

	public UtilityBuildingInfoWindow trainingRoomInfoWindowGO;

	public UtilityBuildingInfoWindow trashChuteInfoWindowGO;

	/// <summary>
	/// The tooltip ties this array's order to Thought.Emotion, so changing the order of one without
	/// the other mismatches the icons.
	/// </summary>
	[Tooltip("See Thought.Emotion for proper order of this array.")]
	public Sprite[] thoughtEmotionIcons;

	/// <summary>
	/// Floating emotion, ghost and money label prefabs, plus a merger for money labels.
	/// </summary>
	public EmotiFloat emotiFloatGO;

	public PersonGhost personGhostGO;

	public MoneyLabel moneyLabelGO;

	public MoneyLabelMerger moneyLabelMergerGO;

	/// <summary>
	/// Tab panels for attraction, tracked ride, flat ride, boat ride, simulator, cinema, shop and
	/// utility building windows, all of them bare RectTransforms.
	/// </summary>
	public RectTransform attractionSettingsPanelGO;

	public RectTransform attractionStatsPanelGO;

	public RectTransform attractionFinancePanelGO;

	public RectTransform attractionTestResultsPanelGO;

	public RectTransform trackedRideColorsSettingsPanelGO;

	public RectTransform trackedRideTrainSettingsPanelGO;

	public RectTransform trackedRideLapsSettingsPanelGO;

	public RectTransform trackedRideStatsPanelGO;

	public RectTransform flatRideColorSettingsPanelGO;

	public RectTransform boatRideColorsSettingsPanelGO;

	public RectTransform boatRideBoatSettingsPanelGO;

	public RectTransform motionSimulatorSettingsPanelGO;

	public RectTransform cinema4DSettingsPanelGO;

	public RectTransform shopInfoPanelGO;

	public RectTransform shopStatsPanelGO;

	public RectTransform shopFinancePanelGO;

	public RectTransform utilityBuildingStatsPanelGO;

	public RectTransform utilityBuildingFinancePanelGO;

	/// <summary>
	/// Product selection window, its entries, and connected shop rows.
	/// </summary>
	public ProductSelectWindow shopProductsWindow;

	public ProductSelectEntry shopProductSelectEntry;

	public ConnectedShopEntry connectedShopEntryGO;

	/// <summary>
	/// Setting controls: number sliders, durations, toggles, synchronized stations, and settings
	/// for car rotation, train velocity, launches and holding brakes.
	/// </summary>
	public AttractionSettingNumberSliderUI attractionSettingNumberSliderUIGO;

	public AttractionSettingDurationUI attractionSettingDurationUIGO;

	public AttractionSettingToggleUI attractionSettingToggleUIGO;

	public SynchronizedStationEntry synchronizedStationEntryGO;

	public ChangeCarRotationSettingsUI changeCarRotationSettingsUIGO;

	public ChangeTrainTargetVelocitySettingsUI changeTrainTargetVelocitySettingsUIGO;

	public LaunchSpeedSettingsUI launchSpeedSettingsUIGO;

	public LSMLaunchSpeedSettingsUI lsmLaunchSpeedSettingsUIGO;

	public HoldingBrakeSettingsUI holdingBrakeSettingsUIGO;

	/// <summary>
	/// Windows for new games, saves, loads and blueprints, with their list entries.
	/// </summary>
	public NewGameWindow newGameWindowGO;

	public LoadGameWindow loadGameWindowGO;

	public SaveGameWindow saveGameWindowGO;

	public SavegameEntry savegameEntryGO;

	public LoadBlueprintWindow loadBlueprintWindowGO;

	public SaveBlueprintWindow saveBlueprintWindowGO;

	public BlueprintEntry blueprintEntryGO;

	public BlueprintBuilderEntry blueprintBuilderEntryGO;

	public BlueprintWindow blueprintWindowGO;

	public BlueprintInfoTooltip blueprintInfoTooltipGO;

	/// <summary>
	/// Content manager and sharing pieces; the workshop icon is a Texture2D rather than a Sprite.
	/// </summary>
	public ContentManagerItemEntry contentManagerItemEntryGO;

	public ContentManagerWindow contentManagerWindowGO;

	public StatWindow statWindowGO;

	public UIWindow achievementWindowGO;

	public ContentManagerSharedToEntry contentManagerSharedToEntryGO;

	public ContentProviderQueryResultEntry contentProviderQueryResultEntryGO;

	public ShareItemWindow shareItemWindowGO;

	public SteamWorkshopProviderSpecificContent steamWorkshopProviderSpecificContentGO;

	public Texture2D steamWorkshopProviderIcon;

	/// <summary>
	/// Notifications, trash bin, settings, campaign feedback and key rebinding rows; the group
	/// header is a plain GameObject.
	/// </summary>
	public NotificationBarEntry notificationBarEntryGO;

	public SystemNotification systemNotificationGO;

	public TrashBinInfoWindow trashBinInfoWindowGO;

	public SettingsWindow settingsWindowGO;

	public CampaignFeedbackWindow campaignFeedbackWindowGO;

	public KeyRebindEntry keyRebindEntryGO;

	public GameObject keyRebindGroupHeaderEntryGO;

	/// <summary>
	/// Camera sprite, hint entry, highlight frame, and the textures for loading and missing images.
	/// </summary>
	public Sprite cameraSpriteGO;

	public HintMessageEntry hintMessageEntryGO;

	public RectTransform highlightGO;

	public Texture loadingTexture;

	public Texture noImageTexture;

	public Sprite[] bankLogos;

	/// <summary>
	/// One icon for each job kind.
	/// </summary>
	public Sprite jobIconDeliveries;

	public Sprite jobIconCleaning;

	public Sprite jobIconMaintenance;

	public Sprite jobIconManShop;

	public Sprite jobIconTrash;

	/// <summary>
	/// Legend and its rows, plus active and inactive token sprites and their requirement tooltip.
	/// </summary>
	public Legend legendGO;

	public LegendEntry legendEntryGO;

	public Sprite tokenActive;

	public Sprite tokenInactive;

	public TokenRequirementTooltip tokenRequirementTooltipGO;

	/// <summary>
	/// Status colors from neutral through bad, plus the background for error message bubbles.
	/// </summary>
	[Header("Colors")]
	public Color colorStatusNeutral;

	public Color colorStatusGood;

	public Color colorStatusAttention;

	public Color colorStatusBad;

	public Color colorMessageBubbleBackgroundError;

	/// <summary>
	/// The land generator window appears under the scenario editor header.
	/// </summary>
	[Header("Scenario editor")]
	public UIWindow landGeneratorWindowGO;

	/// <summary>
	/// One editor panel for each kind of goal value, followed by the text and terrain reward
	/// displays.
	/// </summary>
	[Header("Goals")]
	public GoalNumberEditorPanel numberEditorPanelGO;

	public GoalMoneyEditorPanel moneyEditorPanelGO;

	public GoalPercentageEditorPanel percentageEditorPanelGO;

	public GoalOptionsEditorPanel optionsEditorPanelGO;

	public GoalTerrainEditorPanel terrainEditorPanelGO;

	public GoalCoastersEditorPanel coastersEditorPanelGO;

	public GoalDateEditorPanel dateEditorPanelGO;

	public ParkGoalRewardText parkGoalRewardTextGO;

	public ParkGoalRewardTerrain parkGoalRewardTerrainGO;
}
