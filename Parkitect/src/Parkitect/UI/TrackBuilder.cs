/*
 * Runs the in-game track editor for one tracked ride. It keeps a cursor index into the ride's
 * segment list and a TrackSegmentSettings object that the UI toggles fill in. From these it builds
 * a preview "ghost" segment after the cursor. onStartEditing hooks the ride's events, closes the
 * ride, adds a ghost train and shapes the UI to the ride's abilities. After that, each toggle
 * change calls generateNewGhost, which first runs updateBuildOptions and, through it,
 * setSegmentPrefab, then instantiates the ghost. build commits a fresh segment from the same
 * prefab and settings, and remove deletes the cursor segment. Height and angle tooltips are cached
 * per segment and refreshed on the track's add and remove events, and onStopEditing undoes the
 * hooks.
 */
using System;
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;


public class TrackBuilder : TabbedBuilderBase
{
	/// <summary>
	/// EDIT means the cursor sits at an open end and a ghost is shown after it. SELECTION means the
	/// cursor segment is already connected to its next segment, so it is highlighted instead and no
	/// ghost exists.
	/// </summary>
	private enum Mode
	{
		SELECTION,
		EDIT
	}

	public Material ghostTrainMaterial;

	/// <summary>
	/// Optional global hook. When set, its checks are merged into build and updateBuildOptions, and
	/// onBuilt is called after each committed segment.
	/// </summary>
	public static TrackBuilderSegmentValidator segmentValidator;

	public GameObject coasterGO;

	public GameObject ghostGO;

	public GameObject buildDirectionIndicatorGO;

	public Material currentlySelectedSegmentMaterial;

	public GameObject trackShapeModule;

	public GameObject bankingModule;

	public GameObject specialSegmentModule;

	public Toggle showHeightMarksToggle;

	public Toggle showGhostStatsToggle;

	private UIBankingAngleSlider bankingAngleSlider;

	public TrackBuilderToggle straightToggle;

	public TrackBuilderToggle flatToggle;

	public TrackBuilderToggle stationToggle;

	public ToggleGroup segmentModifiersToggleGroup;

	public TrackBuilderToggle liftToggle;

	public TrackBuilderToggle brakeToggle;

	public TrackBuilderToggle blockBrakeToggle;

	public TrackBuilderToggle holdingBrakeToggle;

	public TrackBuilderToggle changeCarRotationToggle;

	public TrackBuilderToggle changeTrainTargetVelocityToggle;

	public Button buildSplashBattleTargetButton;

	public TrackBuilderToggle changeCannonAimLockToggle;

	public TrackBuilderToggle launchToggle;

	public TrackBuilderToggleGroup slopeToggleGroup;

	public SlopeButton[] slopeButtons;

	public TrackBuilderToggleGroup curveToggleGroup;

	public CurveButton[] curveButtons;

	public InputField segmentSizeInputField;

	public Button increaseSegmentSizeButton;

	public Button decreaseSegmentSizeButton;

	public Button resetBankingAngleButton;

	public TrackBuilderToggleGroup specialSegmentToggleGroup;

	public Transform specialSegmentContentPanel;

	public Transform specialSegmentSettingsPanel;

	public TrackBuilderSpecialSegmentEntry specialSegmentEntryGO;

	public CaldavoEvent destroySegmentSound;

	public TrackedRideVisualizerSelectionDropdown visualizerSelectionDropdown;

	public CanvasGroup removePanel;

	/// <summary>
	/// Starts in EDIT; moveTrackCursorPosition, build and remove switch it as the cursor moves
	/// between open ends and connected segments.
	/// </summary>
	private Mode mode = Mode.EDIT;

	private TrackBuilderSpecialSegmentEntry[] specialSegmentEntries;

	/// <summary>
	/// At most one tooltip per segment. Entries are created lazily by addAnglemarkForSegment and
	/// dropped when their segment is removed or gains a connected predecessor.
	/// </summary>
	private Dictionary<TrackSegment4, AngleTooltip> angleMarks = new Dictionary<TrackSegment4, AngleTooltip>();

	/// <summary>
	/// Also holds an entry for the ghost segment while heightmarks are on; killGhost removes it
	/// together with the ghost.
	/// </summary>
	private Dictionary<TrackSegment4, HeightTooltip> heightMarks = new Dictionary<TrackSegment4, HeightTooltip>();

	/// <summary>
	/// A private copy of the highlight material, so the pulsing colour written in Update never
	/// touches the shared asset.
	/// </summary>
	private Material currentlySelectedSegmentMaterialInstance;

	/// <summary>
	/// Tag under which highlight material managers are attached to and removed from segment
	/// transforms.
	/// </summary>
	private const string selectedSegmentHighlightTag = "SelectedSegmentHighlight";

	/// <summary>
	/// Chosen by setSegmentPrefab from the toggles. Both the ghost and the committed segment are
	/// instantiated from it, so they always share a prefab.
	/// </summary>
	private TrackSegment4 currentSegmentPrefab;

	/// <summary>
	/// Recreated on every OnEnable. It holds the shape picked in the UI and also owns the list of
	/// per-segment settings UIs currently on screen.
	/// </summary>
	private TrackSegmentSettings trackSegmentSettings;

	/// <summary>
	/// Null in SELECTION mode or before editing starts; build refuses to run without it.
	/// </summary>
	private GameObject ghost;

	/// <summary>
	/// Reused across ghost regenerations. build hands it off to float away and clears the
	/// reference, so the next ghost gets a new one.
	/// </summary>
	private MoneyLabel priceTag;

	private TrackedRide trackedRide;

	private Vector2 scrollPosition;

	private Vector2 scrollPositionStats;

	private bool showGs;

	private bool showAirtime;

	private bool showVelocity;

	private bool showStats;

	private bool isEditing;

	/// <summary>
	/// Index of the segment the ghost attaches after; build inserts at the index after it and then
	/// advances to the new segment.
	/// </summary>
	private int trackCursorPosition;

	/// <summary>
	/// At most one entrance, exit, target or ride builder at a time; stopActiveBuilder destroys the
	/// previous one before another is assigned.
	/// </summary>
	private Builder activeBuilder;

	private GhostTrainControl ghostTrainControl;

	private CanvasGroup canvasGroup;

	/// <summary>
	/// Wires the curve, slope and station toggles once. A confirm click builds, and a change made
	/// by clicking regenerates the ghost. Curves and slopes ask for banking snapping; the station
	/// toggle does not.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		isMouseTool = false;
		// Default prefab before any ride is attached; setSegmentPrefab replaces it once a track
		// with segments exists.
		currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.Straight);
		currentlySelectedSegmentMaterialInstance = UnityEngine.Object.Instantiate(currentlySelectedSegmentMaterial);
		bankingAngleSlider = GetComponentInChildren<UIBankingAngleSlider>();
		if (bankingAngleSlider != null)
		{
			bankingAngleSlider.OnDeltaAngleChanged += onSetBankingDeltaAngle;
		}
		CurveButton[] allCurveButtons = curveButtons;
		foreach (CurveButton curveButton in allCurveButtons)
		{
			curveButton.toggle.OnConfirmClick += build;
			curveButton.toggle.OnHasBeenChangedThroughClick += delegate
			{
				generateNewGhost(snapDeltaAngle: true);
			};
		}
		SlopeButton[] allSlopeButtons = slopeButtons;
		foreach (SlopeButton slopeButton in allSlopeButtons)
		{
			slopeButton.toggle.OnConfirmClick += build;
			slopeButton.toggle.OnHasBeenChangedThroughClick += delegate
			{
				generateNewGhost(snapDeltaAngle: true);
			};
		}
		stationToggle.OnConfirmClick += build;
		stationToggle.OnHasBeenChangedThroughClick += delegate
		{
			generateNewGhost();
		};
		canvasGroup = GetComponent<CanvasGroup>();
	}

	/// <summary>
	/// Each opening starts with fresh settings and a size field of "1". No ride is attached until
	/// one of the onStartEditing overloads is called.
	/// </summary>
	protected override void OnEnable()
	{
		base.OnEnable();
		trackSegmentSettings = new TrackSegmentSettings();
		if (segmentSizeInputField != null)
		{
			segmentSizeInputField.text = "1";
		}
		trackedRide = null;
		InternalEventManager.Instance.OnUpdateTrackBuilderOptions += updateBuildOptions;
		AudioController.Instance.setTrackBuilderOpened(value: true);
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		// Cleanup is skipped while the game is quitting.
		if (!GameController.Instance.isQuittingGame)
		{
			InternalEventManager.Instance.OnUpdateTrackBuilderOptions -= updateBuildOptions;
			onStopEditing();
			removeHeightmarks();
			removeAnglemarks();
			AudioController.Instance.setTrackBuilderOpened(value: false);
		}
	}

	/// <summary>
	/// Unlike OnDisable, this also destroys any entrance, exit or target builder still running.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (!GameController.Instance.isQuittingGame)
		{
			onStopEditing();
			removeHeightmarks();
			removeAnglemarks();
			stopActiveBuilder();
		}
	}

	/// <summary>
	/// Tears down in order: ghost and price tag, then the settings UIs, then the ride's vehicles if
	/// it is still closed, then highlights and event hooks. isEditing is cleared last, and the
	/// canvas goes non-interactable with it.
	/// </summary>
	private void onStopEditing()
	{
		killGhost();
		if (priceTag != null)
		{
			UnityEngine.Object.Destroy(priceTag.gameObject);
		}
		foreach (SegmentSettingsUI specialSegmentSettingsUI in trackSegmentSettings.specialSegmentSettingsUIs)
		{
			UnityEngine.Object.Destroy(specialSegmentSettingsUI.gameObject);
		}
		trackSegmentSettings.specialSegmentSettingsUIs.Clear();
		if (trackedRide != null && isEditing)
		{
			trackedRide.triggerOnTrainSettingsMightHaveChanged();
			// Vehicles are despawned only while the ride is closed, so a ride already reopened
			// keeps its trains.
			if (trackedRide.state == Attraction.State.CLOSED)
			{
				trackedRide.despawnVehicles();
			}
		}
		if (trackedRide != null)
		{
			if (trackedRide.Track != null)
			{
				// Null entries are skipped; each remaining segment loses any selection highlight
				// left by SELECTION mode.
				foreach (TrackSegment4 trackSegment in trackedRide.Track.trackSegments)
				{
					if (!(trackSegment == null))
					{
						Utility.destroyMaterialManager(trackSegment.transform, "SelectedSegmentHighlight");
					}
				}
			}
			trackedRide.Track.OnAddTrackSegment -= onAddSegment;
			trackedRide.Track.OnRemoveTrackSegment -= onRemoveSegment;
			trackedRide.OnStateChanged.mainThreadEvent -= onRideStateChanged;
			trackedRide.OnKilled -= onRideKilled;
			trackedRide.onStopEditing();
		}
		isEditing = false;
		canvasGroup.interactable = isEditing;
	}

	private void onRideKilled()
	{
		GetComponentInParent<UIWindowFrame>().close();
	}

	/// <summary>
	/// Starts at the first segment whose next link is open, which is the front end where building
	/// continues. Example: segments 0 to 4 with segment 3 unconnected gives cursor 3. On a fully
	/// closed track no segment matches and the cursor stays 0.
	/// </summary>
	public void onStartEditing(TrackedRide trackedRide)
	{
		int trackCursorPosition = 0;
		for (int i = 0; i < trackedRide.Track.trackSegments.Count; i++)
		{
			if (!trackedRide.Track.trackSegments[i].isConnectedToNextSegment)
			{
				trackCursorPosition = i;
				break;
			}
		}
		onStartEditing(trackedRide, trackCursorPosition);
	}

	/// <summary>
	/// Validates the ride and the index before delegating.
	/// </summary>
	public void onStartEditingAt(TrackedRide trackedRide, int trackCursorPosition)
	{
		if (trackedRide == null)
		{
			Debug.LogWarning("Can't edit this ride - it's null.");
			return;
		}
		if (trackCursorPosition >= trackedRide.Track.trackSegments.Count)
		{
			Debug.LogWarning("Can't edit track at position " + trackCursorPosition + " - track isn't this long.");
			return;
		}
		onStartEditing(trackedRide, trackCursorPosition);
		// If the requested segment is already connected onward, there is no end to extend. The
		// editor switches to SELECTION, and moveTrackCursorPosition(0) re-evaluates the mode and
		// highlights that segment.
		if (trackedRide.Track.trackSegments[trackCursorPosition].isConnectedToNextSegment)
		{
			mode = Mode.SELECTION;
			moveTrackCursorPosition(0);
		}
	}

	/// <summary>
	/// The order matters: a previous session is stopped first so event handlers are not subscribed
	/// twice. The ride is then forced closed while its track is edited.
	/// </summary>
	private void onStartEditing(TrackedRide trackedRide, int trackCursorPosition)
	{
		if (isEditing)
		{
			onStopEditing();
		}
		this.trackedRide = trackedRide;
		visualizerSelectionDropdown.setTrackedRide(trackedRide);
		trackedRide.Track.OnAddTrackSegment += onAddSegment;
		trackedRide.Track.OnRemoveTrackSegment += onRemoveSegment;
		trackedRide.OnStateChanged.mainThreadEvent += onRideStateChanged;
		trackedRide.OnKilled += onRideKilled;
		trackedRide.onStartEditing();
		trackedRide.setState(Attraction.State.CLOSED);
		// The ghost train is added uninitialized so the GhostTrainControl, its material and its
		// stats flag are in place before Initialize runs.
		Train ghostTrain = trackedRide.addTrain(trackedRide.trainGO, initialize: false);
		ghostTrainControl = ghostTrain.gameObject.AddComponent<GhostTrainControl>();
		ghostTrainControl.ghostMaterial = ghostTrainMaterial;
		ghostTrainControl.showStats(showGhostStatsToggle.isOn);
		ghostTrain.Initialize();
		isEditing = true;
		canvasGroup.interactable = isEditing;
		this.trackCursorPosition = trackCursorPosition;
		bankingAngleSlider.angleLimit = trackedRide.maxBankingAngle;
		// Rides with a maximum banking of 0 get no banking controls at all.
		bankingModule.SetActive(trackedRide.maxBankingAngle != 0);
		SlopeButton[] allSlopeButtons = slopeButtons;
		// Each slope button is tested against the ride's up and down height ranges, and its sign
		// picks which test applies. If both tests agree, the whole button is shown or hidden. If
		// they differ, it stays visible but is disabled and made transparent when its own
		// direction fails. Example: deltaHeight -1, down range 0 to 0.5 and up range 0 to 2 give
		// up true and down false, so the button is disabled.
		foreach (SlopeButton slopeButton in allSlopeButtons)
		{
			bool active = true;
			bool upSlopeAllowed = true;
			bool downSlopeAllowed = true;
			upSlopeAllowed = Mathf.Abs(slopeButton.deltaHeight) <= trackedRide.maxDeltaHeightUp && Mathf.Abs(slopeButton.deltaHeight) >= trackedRide.minDeltaHeightUp;
			downSlopeAllowed = Mathf.Abs(slopeButton.deltaHeight) <= trackedRide.maxDeltaHeightDown && Mathf.Abs(slopeButton.deltaHeight) >= trackedRide.minDeltaHeightDown;
			if (slopeButton.deltaHeight > 0f)
			{
				active = upSlopeAllowed;
			}
			else
			{
				active = downSlopeAllowed;
			}
			if (upSlopeAllowed == downSlopeAllowed)
			{
				slopeButton.toggle.gameObject.SetActive(active);
				continue;
			}
			slopeButton.toggle.enabled = active;
			if (!active)
			{
				slopeButton.toggle.image.color = new Color(0f, 0f, 0f, 0f);
			}
		}
		liftToggle.gameObject.SetActive(trackedRide.canHaveLifts);
		brakeToggle.gameObject.SetActive(trackedRide.canHaveBrakes);
		blockBrakeToggle.gameObject.SetActive(trackedRide.canHaveBlockBrakes);
		holdingBrakeToggle.gameObject.SetActive(trackedRide.canHaveHoldingBrakes);
		launchToggle.gameObject.SetActive(trackedRide.canHaveLSM);
		changeCarRotationToggle.gameObject.SetActive(trackedRide.canChangeCarRotation);
		buildSplashBattleTargetButton.gameObject.SetActive(trackedRide is SplashBattle);
		changeCannonAimLockToggle.gameObject.SetActive(trackedRide is SplashBattle);
		changeTrainTargetVelocityToggle.gameObject.SetActive(trackedRide.canChangeTargetVelocityPerSegment);
		// The special-segment list is rebuilt from scratch for each ride.
		foreach (Transform child in specialSegmentContentPanel)
		{
			Transform transform = child;
			UnityEngine.Object.Destroy(transform.gameObject);
		}
		List<TrackBuilderSpecialSegmentEntry> newSpecialSegmentEntries = new List<TrackBuilderSpecialSegmentEntry>();
		foreach (SpecialSegmentSettings specialSegment in ScriptableSingleton<AssetManager>.Instance.specialSegments)
		{
			// Skips special segments the ride lacks. Inverted ones are also skipped when banking
			// is capped at 90 degrees or less, unless the global no-restrictions flag is set.
			if (!trackedRide.specialSegments.hasSpecialSegment(specialSegment) || (specialSegment.isInverted && trackedRide.maxBankingAngle <= 90 && !Global.NO_TRACKBUILDER_RESTRICTIONS))
			{
				continue;
			}
			TrackBuilderSpecialSegmentEntry trackBuilderSpecialSegmentEntry = UnityEngine.Object.Instantiate(specialSegmentEntryGO);
			trackBuilderSpecialSegmentEntry.toggle.group = specialSegmentToggleGroup;
			trackBuilderSpecialSegmentEntry.toggle.OnConfirmClick += build;
			trackBuilderSpecialSegmentEntry.toggle.OnHasBeenChangedThroughClick += delegate
			{
				generateNewGhost(snapDeltaAngle: true);
			};
			trackBuilderSpecialSegmentEntry.trackBuilder = this;
			trackBuilderSpecialSegmentEntry.segmentSettings = specialSegment;
			trackBuilderSpecialSegmentEntry.transform.SetParent(specialSegmentContentPanel, worldPositionStays: false);
			newSpecialSegmentEntries.Add(trackBuilderSpecialSegmentEntry);
		}
		specialSegmentEntries = newSpecialSegmentEntries.ToArray();
		showHeightMarksToggle.isOn = Settings.Instance.trackBuilderShowHeightmarks;
		showGhostStatsToggle.isOn = Settings.Instance.trackBuilderShowGhostStats;
		// Sets the mode for the starting cursor and builds the first ghost.
		moveTrackCursorPosition(0);
		// Angle marks appear only on segments whose start is unconnected and banked; see
		// addAnglemarkForSegment.
		for (int j = 0; j < trackedRide.Track.trackSegments.Count; j++)
		{
			addAnglemarkForSegment(trackedRide.Track.trackSegments[j]);
		}
	}

	/// <summary>
	/// Editing keeps the ride CLOSED, so any other state, or losing the ride, closes the builder
	/// window.
	/// </summary>
	private void onRideStateChanged(Attraction.State previousState)
	{
		if (trackedRide == null || trackedRide.state != Attraction.State.CLOSED)
		{
			GetComponentInParent<UIWindowFrame>().close();
		}
	}

	protected void Update()
	{
		// ghostPulse comes from the base class; the brightness factor swings between 0.5 and 1.5
		// as the sine moves from -1 to 1.
		currentlySelectedSegmentMaterialInstance.color = Color.white * (1f + Mathf.Sin(ghostPulse) * 0.5f);
		// The remove key is ignored while an input field has focus or when updateBuildOptions has
		// made the remove panel non-interactable.
		if (Input.GetButtonDown("Remove") && !UIUtility.isInputFieldFocused() && removePanel.interactable)
		{
			remove();
		}
	}

	/// <summary>
	/// Debug-only IMGUI panel, drawn only when the debug preference is on.
	/// </summary>
	private void OnGUI()
	{
		if (!ScriptableSingleton<DebugPreferences>.Instance.drawDebugUI)
		{
			return;
		}
		if (trackedRide != null && showStats)
		{
			GUILayout.BeginArea(new Rect(Screen.width - 480, 0f, 220f, Screen.height));
			scrollPositionStats = GUILayout.BeginScrollView(scrollPositionStats);
			GUILayout.BeginVertical();
			if (trackedRide.Track.trains.Count > 0)
			{
				// Velocities are multiplied by 3.6 to turn metres per second into the km/h shown.
				GUILayout.Label("Velocity: " + (trackedRide.Track.trains[0].velocity * 3.6f).ToString("#.00") + "km/h");
			}
			GUILayout.Label("Excitement: " + trackedRide.stats.ratingExcitement);
			GUILayout.Label("Intensity: " + trackedRide.stats.ratingIntensity);
			GUILayout.Label("Nausea: " + trackedRide.stats.ratingNausea);
			GUILayout.Label("Velocity (max): " + (trackedRide.stats.maxVelocity * 3.6f).ToString("#.00") + "km/h");
			GUILayout.Label("Velocity (avg): " + (trackedRide.stats.averageVelocity * 3.6f).ToString("#.00") + "km/h");
			GUILayout.Label("Vertical G (min): " + trackedRide.stats.minVertG.ToString("#.00"));
			GUILayout.Label("Vertical G (max): " + trackedRide.stats.maxVertG.ToString("#.00"));
			GUILayout.Label("Lateral G (min): " + trackedRide.stats.minLatG.ToString("#.00"));
			GUILayout.Label("Lateral G (max): " + trackedRide.stats.maxLatG.ToString("#.00"));
			GUILayout.Label("Longitudinal G (min): " + trackedRide.stats.minLongG.ToString("#.00"));
			GUILayout.Label("Longitudinal G (max): " + trackedRide.stats.maxLongG.ToString("#.00"));
			GUILayout.Label("Drops: " + trackedRide.stats.drops);
			GUILayout.Label("Inversions: " + trackedRide.stats.inversions);
			GUILayout.Label("Head Choppers: " + trackedRide.stats.headChoppers);
			GUILayout.Label("Air Time: " + trackedRide.stats.airTime + "s");
			GUILayout.Label("Length: " + trackedRide.stats.rideLengthDistance + "m");
			GUILayout.Label("Length (underground): " + trackedRide.stats.rideLengthDistanceUnderground + "m");
			GUILayout.EndVertical();
			GUILayout.EndScrollView();
			GUILayout.EndArea();
		}
		GUILayout.BeginArea(new Rect(Screen.width - 240, 0f, 240f, Screen.height));
		scrollPosition = GUILayout.BeginScrollView(scrollPosition);
		GUILayout.BeginHorizontal();
		GUILayout.Label("Coaster");
		Settings.Instance.trackBuilderShowHeightmarks = GUILayout.Toggle(Settings.Instance.trackBuilderShowHeightmarks, "Heightmarks");
		GUILayout.EndHorizontal();
		if (GUILayout.Button("Build"))
		{
			build();
		}
		if (GUILayout.Button("Remove"))
		{
			remove();
		}
		GUILayout.BeginHorizontal();
		GUILayout.BeginVertical();
		if (GUILayout.Button("Straight"))
		{
			setCurve(0);
		}
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Left"))
		{
			setCurve(-90);
		}
		if (GUILayout.Button("Right"))
		{
			setCurve(90);
		}
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Left45"))
		{
			setCurve(-45);
		}
		if (GUILayout.Button("Right45"))
		{
			setCurve(45);
		}
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Up"))
		{
			// generateNewGhost calls setSegmentPrefab, which reassigns currentSegmentPrefab and
			// copies the active slope and curve toggles into the settings.
			currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.ChangeHeight);
			trackSegmentSettings.deltaHeight = 1f;
			generateNewGhost();
		}
		if (GUILayout.Button("Down"))
		{
			currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.ChangeHeight);
			trackSegmentSettings.deltaHeight = -1f;
			generateNewGhost();
		}
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Up 1/2"))
		{
			currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.ChangeHeight);
			trackSegmentSettings.deltaHeight = 0.5f;
			generateNewGhost();
		}
		if (GUILayout.Button("Down 1/2"))
		{
			currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.ChangeHeight);
			trackSegmentSettings.deltaHeight = -0.5f;
			generateNewGhost();
		}
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Up 1/4"))
		{
			currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.ChangeHeight);
			trackSegmentSettings.deltaHeight = 0.25f;
			generateNewGhost();
		}
		if (GUILayout.Button("Down 1/4"))
		{
			currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.ChangeHeight);
			trackSegmentSettings.deltaHeight = -0.25f;
			generateNewGhost();
		}
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Up 1/8"))
		{
			currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.ChangeHeight);
			trackSegmentSettings.deltaHeight = 0.125f;
			generateNewGhost();
		}
		if (GUILayout.Button("Down 1/8"))
		{
			currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.ChangeHeight);
			trackSegmentSettings.deltaHeight = -0.125f;
			generateNewGhost();
		}
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Brake"))
		{
			currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.Brake);
			generateNewGhost();
		}
		if (GUILayout.Button("BlockBrake"))
		{
			currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.BlockBrake);
			generateNewGhost();
		}
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Loop"))
		{
			currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.Loop);
			generateNewGhost();
		}
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("CorkLeft"))
		{
			currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.Corkscrew);
			trackSegmentSettings.curveAngle = -90f;
			generateNewGhost();
		}
		if (GUILayout.Button("CorkRight"))
		{
			currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.Corkscrew);
			trackSegmentSettings.curveAngle = 90f;
			generateNewGhost();
		}
		GUILayout.EndHorizontal();
		bool useLifthill = GUILayout.Toggle(trackSegmentSettings.hasSpecialFlag(TrackSegment4.SpecialFlags.LIFTHILL), "Lifthill");
		if (useLifthill != trackSegmentSettings.hasSpecialFlag(TrackSegment4.SpecialFlags.LIFTHILL))
		{
			trackSegmentSettings.setSpecialFlag(TrackSegment4.SpecialFlags.LIFTHILL, useLifthill);
			generateNewGhost();
		}
		GUILayout.EndVertical();
		GUILayout.BeginVertical();
		GUILayout.Label("Size");
		GUILayout.BeginHorizontal();
		int size = trackSegmentSettings.size;
		// A failed parse writes 0 into size, and the clamp below turns it into 1. Example: typing
		// "abc" gives 0, which differs from the old size, so the size is clamped to 1 and the
		// ghost is rebuilt.
		int.TryParse(GUILayout.TextField(trackSegmentSettings.size.ToString()), out trackSegmentSettings.size);
		if (trackSegmentSettings.size != size)
		{
			if (trackSegmentSettings.size < 1)
			{
				trackSegmentSettings.size = 1;
			}
			generateNewGhost();
		}
		if (GUILayout.Button("+"))
		{
			trackSegmentSettings.size++;
			generateNewGhost();
		}
		if (GUILayout.Button("-"))
		{
			trackSegmentSettings.size--;
			if (trackSegmentSettings.size < 1)
			{
				trackSegmentSettings.size = 1;
			}
			generateNewGhost();
		}
		GUILayout.EndHorizontal();
		GUILayout.Label("Banking Angle");
		GUILayout.BeginHorizontal();
		float deltaRotation = trackSegmentSettings.deltaRotation;
		// A failed parse leaves the banking delta at 0.
		float.TryParse(GUILayout.TextField(trackSegmentSettings.deltaRotation.ToString()), out trackSegmentSettings.deltaRotation);
		if (trackSegmentSettings.deltaRotation != deltaRotation)
		{
			generateNewGhost();
		}
		if (GUILayout.Button("+"))
		{
			trackSegmentSettings.deltaRotation += 5f;
			generateNewGhost();
		}
		if (GUILayout.Button("-"))
		{
			trackSegmentSettings.deltaRotation -= 5f;
			generateNewGhost();
		}
		GUILayout.EndHorizontal();
		if (GUILayout.Button("Open"))
		{
			// Any state other than CLOSED makes onRideStateChanged close the window.
			trackedRide.setState(Attraction.State.OPENED);
		}
		GUILayout.EndVertical();
		GUILayout.EndHorizontal();
		GUILayout.EndScrollView();
		GUILayout.EndArea();
	}

	/// <summary>
	/// Commits what the ghost previews. The ghost is only the test object: a fresh segment is
	/// instantiated from the same prefab and settings and inserted after the cursor.
	/// </summary>
	public void build()
	{
		// No ghost exists in SELECTION mode, so building is only possible at an open end.
		if (ghost == null)
		{
			ErrorMessageController.showErrorMessage(I18N.GetString("You can only build track segments at the front end of the track."));
			return;
		}
		TrackSegment4 trackSegment = ghost.GetComponent<TrackSegment4>();
		BuildableObject.CanBuild canBuild = trackSegment.canBuild();
		if (segmentValidator != null)
		{
			canBuild.merge(segmentValidator.canBuildSegment(trackSegment));
		}
		// The money check runs only when everything else passed, so its message replaces only a
		// success.
		if (canBuild.result && !GameController.Instance.park.parkInfo.mayDoPurchase(trackSegment.getRealPrice()))
		{
			canBuild.result = false;
			canBuild.message = GlobalStrings.NOT_ENOUGH_MONEY;
		}
		if (canBuild.result)
		{
			if (canBuild.removesObjects)
			{
				trackSegment.destructCollidingObjects();
			}
			TrackSegment4 newSegment = UnityEngine.Object.Instantiate(currentSegmentPrefab);
			newSegment.initiateFromSettings(trackSegmentSettings);
			// The cursor advances before insertion, so the new segment lands directly after the
			// old cursor segment and becomes the new cursor.
			trackCursorPosition++;
			trackedRide.Track.addSegment(newSegment, trackCursorPosition);
			newSegment.Initialize();
			// If the new segment joins the next one, a gap has been closed. The builder switches
			// to SELECTION with a highlight, and no new ghost is shown.
			if (newSegment.isConnectedTo(trackedRide.Track.trackSegments[getNextSegmentPosition(trackCursorPosition, 1)]))
			{
				Utility.attachMaterialManagerRecursive(newSegment.transform, "SelectedSegmentHighlight", currentlySelectedSegmentMaterialInstance);
				mode = Mode.SELECTION;
			}
			float segmentPrice = newSegment.getRealPrice();
			// The charge is taken from the committed segment's own price, not from the ghost's.
			gameController.park.parkInfo.moneyTransaction(0f - segmentPrice, MonthlyTransactions.Transaction.CONSTRUCTION);
			if (priceTag != null)
			{
				priceTag.setMoney(0f - segmentPrice);
				priceTag.floatAwayFast();
				// The tag is released so generateNewGhost creates a fresh one instead of moving
				// the floating one.
				priceTag = null;
			}
			newSegment.onBuild();
			if (segmentValidator != null)
			{
				segmentValidator.onBuilt();
			}
			trackedRide.trackSpawnSound.play2D(-1f);
			onAddOrRemoveTrackPiece();
			if (trackedRide.Track.isClosedTrack)
			{
				// The train count is recalculated only if the ride has at most one train, so a
				// count already raised above one is kept when the loop closes.
				if (trackedRide.trainCount <= 1)
				{
					trackedRide.trainCount = trackedRide.Track.calculateMaxTrainCount();
				}
				trackedRide.onOpenInfoWindow();
			}
			// These per-segment modifiers are switched off after each build so they do not carry
			// over to the next segment.
			changeCannonAimLockToggle.isOn = false;
			changeCarRotationToggle.isOn = false;
			changeTrainTargetVelocityToggle.isOn = false;
			holdingBrakeToggle.isOn = false;
			generateNewGhost(snapDeltaAngle: true);
		}
		else
		{
			ErrorMessageController.showErrorMessage(canBuild.message);
		}
	}

	/// <summary>
	/// Removes the cursor segment and moves the cursor back one place, wrapping around. Example:
	/// with 5 segments, removing index 2 leaves 4 and cursor 1. Removing index 0 of 3 wraps to
	/// index 1, the new last segment.
	/// </summary>
	public void remove()
	{
		if (!(trackedRide == null) && trackCursorPosition >= 0 && trackCursorPosition < trackedRide.Track.trackSegments.Count)
		{
			TrackSegment4 selectedSegment = trackedRide.Track.trackSegments[trackCursorPosition];
			if (!selectedSegment.canBeDestroyedByPlayer())
			{
				ErrorMessageController.showErrorMessage(GlobalStrings.OBJECT_CANT_REMOVE);
			}
			else if (selectedSegment.destruct())
			{
				// The segment before the removed one now has an open end, so EDIT shows a ghost
				// there.
				mode = Mode.EDIT;
				destroySegmentSound.play2D();
				trackedRide.Track.removeSegment(trackCursorPosition);
				// This is computed on the list after removal, so the wrap uses the reduced count.
				trackCursorPosition = getNextSegmentPosition(trackCursorPosition, -1);
				if (trackedRide.Track.trackSegments.Count > 0)
				{
					onAddOrRemoveTrackPiece();
					generateNewGhost(snapDeltaAngle: true);
					return;
				}
				// The name is read before the ride is destroyed. Removing the last segment deletes
				// the whole ride, and, when a TrackedRide prefab exists under that name, starts
				// placing a new ride of the same kind.
				string referenceName = trackedRide.getReferenceName();
				onStopEditing();
				trackedRide.destruct();
				trackedRide = null;
				if (ScriptableSingleton<AssetManager>.Instance.getPrefab(referenceName) is TrackedRide trackedRidePrefab)
				{
					TrackedRideBuilder instanceObj = UnityEngine.Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.trackedRideBuilderGO);
					instanceObj.setBuiltObject(trackedRidePrefab);
					stopActiveBuilder();
					activeBuilder = instanceObj;
				}
				else
				{
					GetComponentInParent<UIWindowFrame>().close();
				}
			}
		}
	}

	/// <summary>
	/// Slopes and special segments are mutually exclusive, so choosing a slope clears the
	/// special-segment toggles.
	/// </summary>
	public void onSelectedSlopeChanged(bool selected)
	{
		if (selected)
		{
			specialSegmentToggleGroup.SetAllTogglesOff();
		}
	}

	public void setSlope(float deltaHeight)
	{
	}

	public void onSelectedCurveChanged(bool selected)
	{
		if (selected)
		{
			specialSegmentToggleGroup.SetAllTogglesOff();
		}
	}

	public void setCurve(int angle)
	{
	}

	public void resetBankingAngle()
	{
		bankingAngleSlider.angle = 0;
	}

	/// <summary>
	/// The slider reports a delta relative to its start angle, and that delta is stored as the
	/// segment's banking change.
	/// </summary>
	public void onSetBankingDeltaAngle(int deltaAngle)
	{
		trackSegmentSettings.deltaRotation = deltaAngle;
		generateNewGhost();
	}

	/// <summary>
	/// Changes that would reach 0 or below are ignored, and the upper end is clamped to the
	/// prefab's maximum. Example: size 3, maximum 4, delta +2 gives 5, which is clamped to 4.
	/// </summary>
	public void changeSegmentSize(int delta)
	{
		if (trackSegmentSettings.size + delta > 0)
		{
			trackSegmentSettings.size = Mathf.Clamp(trackSegmentSettings.size + delta, 1, currentSegmentPrefab.getMaximumSize());
			segmentSizeInputField.text = trackSegmentSettings.size.ToString();
			generateNewGhost(snapDeltaAngle: true);
		}
	}

	/// <summary>
	/// The setting is written first because addHeightmarkForSegment reads it and returns null while
	/// it is off.
	/// </summary>
	public void changeShowHeightmarks(bool showHeightmarks)
	{
		Settings.Instance.trackBuilderShowHeightmarks = showHeightmarks;
		if (showHeightmarks && trackedRide != null)
		{
			for (int i = 0; i < trackedRide.Track.trackSegments.Count; i++)
			{
				addHeightmarkForSegment(trackedRide.Track.trackSegments[i]);
			}
			if (ghost != null)
			{
				TrackSegment4 ghostSegment = ghost.GetComponent<TrackSegment4>();
				if (ghostSegment != null)
				{
					// The ghost's mark is always shown at full size, even where a committed
					// segment's mark would be hidden.
					HeightTooltip heightTooltip = addHeightmarkForSegment(ghostSegment);
					heightTooltip.canScale = false;
					heightTooltip.showInstantly();
				}
			}
		}
		else
		{
			removeHeightmarks();
		}
	}

	public void follow()
	{
		if (trackedRide != null)
		{
			trackedRide.followCamera();
		}
	}

	/// <summary>
	/// Creates or reuses the tooltip for a segment and places it at the segment's end. A committed
	/// segment with no connected predecessor uses its start instead. Returns null while heightmarks
	/// are switched off.
	/// </summary>
	private HeightTooltip addHeightmarkForSegment(TrackSegment4 trackSegment)
	{
		if (!Settings.Instance.trackBuilderShowHeightmarks)
		{
			return null;
		}
		if (!heightMarks.TryGetValue(trackSegment, out var heightTooltip))
		{
			heightTooltip = UnityEngine.Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.heightTooltipGO);
			heightMarks.Add(trackSegment, heightTooltip);
		}
		float t = 1f;
		if (!trackSegment.isPreview && !trackSegment.isConnectedToPreviousSegment)
		{
			t = 0f;
		}
		Vector3 point = trackSegment.getPoint(t);
		Vector3 position = trackedRide.meshGenerator.getTrackPivot(point, trackSegment.getNormal(t));
		heightTooltip.setData(position, TextUtility.formatHeightmark(point.y));
		// Marks are shown instantly at fixed size at open ends and on near-horizontal segments
		// that still change height. Example: ends 2 apart with direction y 0.05 qualify. Other
		// marks are enabled but hidden and may scale.
		if (!trackSegment.isConnectedToNextSegment || !trackSegment.isConnectedToPreviousSegment || (Mathf.Abs(trackSegment.getStartpoint().y - trackSegment.getEndpoint().y) > 0.1f && Mathf.Abs(trackSegment.getDirection().y) < 0.1f))
		{
			heightTooltip.canScale = false;
			heightTooltip.showInstantly();
		}
		else
		{
			heightTooltip.canScale = true;
			heightTooltip.enableButHide();
		}
		return heightTooltip;
	}

	/// <summary>
	/// Marks the start rotation of a committed segment whose start has no connected predecessor.
	/// Example: a 30 degree start gets a mark, while 0 or 360 does not. In other cases it returns
	/// null and leaves any existing mark untouched.
	/// </summary>
	private AngleTooltip addAnglemarkForSegment(TrackSegment4 trackSegment)
	{
		float segmentStartRotation = trackSegment.getSegmentStartRotation();
		if (!trackSegment.isPreview && !trackSegment.isConnectedToPreviousSegment && segmentStartRotation % 360f != 0f)
		{
			if (!angleMarks.TryGetValue(trackSegment, out var angleTooltip))
			{
				angleTooltip = UnityEngine.Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.angleTooltipGO);
				angleMarks.Add(trackSegment, angleTooltip);
			}
			float t = 0f;
			// The point is lowered by 0.001 before the pivot is computed.
			Vector3 point = trackSegment.getPoint(t) - Vector3.up * 0.001f;
			Vector3 position = trackedRide.meshGenerator.getTrackPivot(point, trackSegment.getNormal(t));
			angleTooltip.setData(position, segmentStartRotation);
			angleTooltip.showInstantly();
			return angleTooltip;
		}
		return null;
	}

	/// <summary>
	/// Destroys and forgets a single segment's heightmark.
	/// </summary>
	private void removeHeightmarkForSegment(TrackSegment4 trackSegment)
	{
		if (heightMarks.ContainsKey(trackSegment))
		{
			UnityEngine.Object.Destroy(heightMarks[trackSegment].gameObject);
			heightMarks.Remove(trackSegment);
		}
	}

	private void removeAnglemarkForSegment(TrackSegment4 trackSegment)
	{
		if (angleMarks.ContainsKey(trackSegment))
		{
			UnityEngine.Object.Destroy(angleMarks[trackSegment].gameObject);
			angleMarks.Remove(trackSegment);
		}
	}

	/// <summary>
	/// Bulk variant used on teardown: each tooltip is killed and the whole cache is cleared.
	/// </summary>
	private void removeHeightmarks()
	{
		foreach (HeightTooltip heightTooltip in heightMarks.Values)
		{
			heightTooltip.kill();
		}
		heightMarks.Clear();
	}

	private void removeAnglemarks()
	{
		foreach (AngleTooltip angleTooltip in angleMarks.Values)
		{
			angleTooltip.kill();
		}
		angleMarks.Clear();
	}

	public void changeShowGhostStats(bool showGhostStats)
	{
		Settings.Instance.trackBuilderShowGhostStats = showGhostStats;
		if (ghostTrainControl != null)
		{
			ghostTrainControl.showStats(showGhostStats);
		}
	}

	/// <summary>
	/// Replaces any running builder with the ride's entrance builder and chains to the exit through
	/// onBuildEntrance.
	/// </summary>
	public void startBuildingEntrance()
	{
		stopActiveBuilder();
		activeBuilder = trackedRide.getNewEntranceBuilderInstance();
		activeBuilder.OnBuilt += onBuildEntrance;
	}

	public void startBuildingExit()
	{
		stopActiveBuilder();
		activeBuilder = trackedRide.getNewExitBuilderInstance();
		activeBuilder.OnBuilt += onBuildExit;
	}

	public void startBuildingSplashBattleTarget()
	{
		stopActiveBuilder();
		activeBuilder = ScriptableSingleton<AssetManager>.Instance.getPrefab<SplashBattleTarget>(Prefabs.SplashBattleTarget).instantiateBuilder();
		activeBuilder.OnBuilt += onBuildSplashBattleTarget;
	}

	/// <summary>
	/// After an entrance, the exit comes next if one is still needed, otherwise another entrance if
	/// one is still required. Once both are satisfied, nothing further starts.
	/// </summary>
	private void onBuildEntrance(SerializedMonoBehaviour builtObjectInstance)
	{
		if (trackedRide.requiresExit())
		{
			startBuildingExit();
		}
		else if (trackedRide.requiresEntrance())
		{
			startBuildingEntrance();
		}
	}

	private void onBuildExit(SerializedMonoBehaviour builtObjectInstance)
	{
		if (trackedRide.requiresEntrance())
		{
			startBuildingEntrance();
		}
		else if (trackedRide.requiresExit())
		{
			startBuildingExit();
		}
	}

	/// <summary>
	/// Links each placed target to the ride being edited.
	/// </summary>
	private void onBuildSplashBattleTarget(SerializedMonoBehaviour builtObjectInstance)
	{
		(builtObjectInstance as SplashBattleTarget).setSplashBattle(trackedRide as SplashBattle);
	}

	/// <summary>
	/// Also called at the start of generateNewGhost, so any ghost change cancels entrance, exit or
	/// target placement in progress.
	/// </summary>
	private void stopActiveBuilder()
	{
		if (activeBuilder != null)
		{
			UnityEngine.Object.Destroy(activeBuilder.gameObject);
			activeBuilder = null;
		}
	}

	/// <summary>
	/// A failed parse leaves newSize at 0, so the size is kept but the ghost is still rebuilt. An
	/// unchanged size returns without rebuilding. An over-large value rewrites the field to the
	/// maximum and returns without applying it.
	/// </summary>
	public void onChangeSegmentSize(string value)
	{
		int newSize = 1;
		int.TryParse(value, out newSize);
		if (newSize > 0)
		{
			if (trackSegmentSettings.size == newSize)
			{
				return;
			}
			if (newSize > currentSegmentPrefab.getMaximumSize())
			{
				segmentSizeInputField.text = currentSegmentPrefab.getMaximumSize().ToString();
				return;
			}
			trackSegmentSettings.size = newSize;
		}
		generateNewGhost(snapDeltaAngle: true);
	}

	public void changeUseLift(bool useLift)
	{
		if (useLift)
		{
			specialSegmentToggleGroup.SetAllTogglesOff();
		}
		generateNewGhost();
	}

	/// <summary>
	/// Brakes require straight, unbanked track, so the curve and banking are reset before the ghost
	/// is rebuilt.
	/// </summary>
	public void changeUseBrake(bool useBrake)
	{
		if (useBrake)
		{
			straightToggle.isOn = true;
			bankingAngleSlider.angle = 0;
		}
		generateNewGhost();
	}

	public void changeUseBlockBrake(bool useBrake)
	{
		if (useBrake)
		{
			straightToggle.isOn = true;
			bankingAngleSlider.angle = 0;
		}
		generateNewGhost();
	}

	/// <summary>
	/// Regeneration is done by the station toggle's click handler wired in Awake. On, it saves and
	/// clears the slope and curve choices and zeroes banking. Off, it restores them only if no
	/// special segment still holds the saved state.
	/// </summary>
	public void changeUseStation(bool useStation)
	{
		bankingAngleSlider.interactable = !useStation;
		if (useStation)
		{
			slopeToggleGroup.pushStateAndTurnOff();
			curveToggleGroup.pushStateAndTurnOff();
			segmentModifiersToggleGroup.SetAllTogglesOff();
			bankingAngleSlider.angle = 0;
		}
		else if (!specialSegmentToggleGroup.AnyTogglesOn())
		{
			slopeToggleGroup.restoreState();
			curveToggleGroup.restoreState();
		}
	}

	/// <summary>
	/// Car rotation changes exclude stations.
	/// </summary>
	public void changeUseChangeCarRotation(bool useChangeCarRotation)
	{
		if (useChangeCarRotation)
		{
			stationToggle.isOn = false;
		}
		generateNewGhost();
	}

	public void changeUseChangeCannonAimLock(bool useChangeCannonAimLock)
	{
		if (useChangeCannonAimLock)
		{
			stationToggle.isOn = false;
		}
		generateNewGhost();
	}

	public void changeUseChangeTrainTargetVelocity(bool useChangeTrainTargetVelocity)
	{
		if (useChangeTrainTargetVelocity)
		{
			stationToggle.isOn = false;
		}
		generateNewGhost();
	}

	public void changeUseLaunch(bool useLaunch)
	{
		if (useLaunch)
		{
			specialSegmentToggleGroup.SetAllTogglesOff();
		}
		generateNewGhost();
	}

	/// <summary>
	/// Same save-and-restore scheme as the station toggle. Each entry's own click handler
	/// regenerates the ghost.
	/// </summary>
	public void changeUseSpecialSegment(SpecialSegmentSettings specialSegment)
	{
		if (specialSegment != null)
		{
			slopeToggleGroup.pushStateAndTurnOff();
			curveToggleGroup.pushStateAndTurnOff();
			segmentModifiersToggleGroup.SetAllTogglesOff();
		}
		else if (!specialSegmentToggleGroup.AnyTogglesOn())
		{
			slopeToggleGroup.restoreState();
			curveToggleGroup.restoreState();
		}
	}

	/// <summary>
	/// Rebuilds the preview at the cursor. The options and prefab are refreshed first, then the old
	/// ghost and any active builder are removed, and nothing is built in SELECTION mode.
	/// </summary>
	public void generateNewGhost(bool snapDeltaAngle = false)
	{
		if (trackedRide == null)
		{
			return;
		}
		updateBuildOptions();
		stopActiveBuilder();
		killGhost();
		if (mode != Mode.EDIT)
		{
			return;
		}
		TrackSegment4 trackSegment = UnityEngine.Object.Instantiate(currentSegmentPrefab);
		trackSegment.setTrack(trackedRide.Track);
		ghost = trackSegment.gameObject;
		ghost.name = "Ghost";
		// The ghost is marked as a non-refundable, non-serialized preview, so it is kept apart
		// from committed segments.
		trackSegment.canBeRefunded = false;
		trackSegment.dontSerialize = true;
		trackSegment.isPreview = true;
		trackSegment.initiateFromSettings(trackSegmentSettings, isPreview: true);
		TrackSegment4 previousSegment = trackedRide.Track.trackSegments[trackCursorPosition];
		if (trackedRide.Track.trackSegments.Count > 0)
		{
			trackSegment.initiateFromPreviousSegment(previousSegment);
		}
		// The index wraps, so on a loop the last segment's next segment is segment 0.
		TrackSegment4 nextSegment = trackedRide.Track.trackSegments[getNextSegmentPosition(trackCursorPosition, 1)];
		trackSegment.autoSnap(nextSegment);
		trackSegment.calculateLengthAndNormals(previousSegment);
		// When the ghost ends within 0.1 of the next segment's start, the banking is snapped to
		// match it. The slider angle is set and this method returns before Initialize, materials
		// and price are applied.
		if (snapDeltaAngle && nextSegment != null && (nextSegment.getStartpoint() - trackSegment.getEndpoint()).magnitude <= 0.1f)
		{
			float nextStartBanking = MathUtility.normalizeAngle180(nextSegment.getSegmentStartRotation());
			float ghostBanking = MathUtility.normalizeAngle180(trackSegment.totalRotation);
			// Rides limited below 180 degrees compare the angles modulo 180. Example: next start
			// 45 and ghost 0 give a delta of 45, which is within 90 times size 1.
			int bankingDelta = Mathf.RoundToInt(nextStartBanking % 180f - ghostBanking % 180f);
			if (trackedRide.maxBankingAngle >= 180)
			{
				// Rides able to bank 180 degrees or more use the shortest signed difference.
				// Example: ghost 170 and next -170 give +20, not -340.
				bankingDelta = Mathf.RoundToInt(Mathf.DeltaAngle(ghostBanking, nextStartBanking));
			}
			if (bankingDelta != 0 && Mathf.Abs(bankingDelta) <= 90 * trackSegment.size)
			{
				bankingAngleSlider.angle = Mathf.RoundToInt(ghostBanking + bankingDelta);
				return;
			}
		}
		trackSegment.Initialize();
		if (Settings.Instance.trackBuilderShowHeightmarks)
		{
			HeightTooltip heightTooltip = addHeightmarkForSegment(trackSegment);
			heightTooltip.canScale = false;
			heightTooltip.showInstantly();
		}
		BuildableObject ghostObject = ghost.GetComponent<BuildableObject>();
		BuildableObject.CanBuild canBuild = ghostObject.canBuild();
		// The material is chosen by the ghost's own canBuild check: blocked, allowed but clearing
		// objects, or plainly allowed.
		Material material = ghostCantBuildMaterial;
		if (canBuild.result)
		{
			if (canBuild.removesObjects)
			{
				material = ghostIntersectMaterial;
			}
			else
			{
				material = ghostMaterial;
			}
		}
		clearGhostMaterial();
		turnIntoGhostMaterial(ghost.transform, material);
		// The scenario editor shows no price tag.
		if (!GameController.Instance.isInScenarioEditor)
		{
			if (priceTag == null)
			{
				priceTag = UnityEngine.Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.moneyLabelGO);
			}
			priceTag.screenOffset = new Vector3(60f, -20f, 0f);
			priceTag.worldPosition = trackSegment.getEndpoint();
			priceTag.setMoney(0f - ghostObject.getRealPrice());
		}
		CrossedTiles crossedTiles = trackSegment.getCrossedTiles();
		// Each tile under the ghost gets a projector. Crossed-sides values 3, 6, 12 and 9 get the
		// diagonal projector turned to a fixed direction; any other value gets the square one.
		foreach (CrossedTileInfo crossedTilesInfo in crossedTiles.crossedTilesInfo)
		{
			int crossedSides = crossedTiles.getCrossedSides(crossedTilesInfo.getWorldX(), crossedTilesInfo.getWorldZ());
			bool isDiagonal = false;
			Vector3 forward = Vector3.forward;
			if (crossedSides == 3)
			{
				isDiagonal = true;
				forward = Vector3.back;
			}
			else if (crossedSides == 6)
			{
				isDiagonal = true;
				forward = Vector3.right;
			}
			else if (crossedSides == 12)
			{
				isDiagonal = true;
				forward = Vector3.forward;
			}
			else if (crossedSides == 9)
			{
				isDiagonal = true;
				forward = Vector3.left;
			}
			GameObject gridProjector;
			if (isDiagonal)
			{
				gridProjector = UnityEngine.Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.gridCellDiagonalProjectorGO);
				gridProjector.transform.forward = forward;
			}
			else
			{
				gridProjector = UnityEngine.Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.gridCellProjectorGO);
			}
			gridProjector.transform.parent = ghost.transform;
			// Projectors sit at the tile centre, 0.5 in from the corner, at height 20.
			gridProjector.transform.position = new Vector3(crossedTilesInfo.getWorldX() + 0.5f, 20f, crossedTilesInfo.getWorldZ() + 0.5f);
		}
		GameObject directionIndicator = UnityEngine.Object.Instantiate(buildDirectionIndicatorGO);
		Vector3 tangentPoint = trackSegment.getTangentPoint(1f);
		Vector3 normal = trackSegment.getNormal(1f).normalized;
		directionIndicator.transform.parent = ghost.transform;
		// The arrow sits at the ghost's end, 0.15 along the negative normal and 0.1 forward along
		// the tangent, and faces along the track.
		directionIndicator.transform.position = trackSegment.getPoint(1f) - normal * 0.15f + tangentPoint * 0.1f;
		directionIndicator.transform.rotation = Quaternion.LookRotation(tangentPoint, -normal);
		updateSegmentSettingsUI();
		gameController.cameraController.panToIfOutsideScreenBounds(trackSegment.getPoint(1f));
	}

	/// <summary>
	/// Moves the cursor by delta and decides the mode. Example on open track 0 to 4 in EDIT at 4:
	/// delta -1 finds 4 unconnected to 0, so 4 is highlighted without moving. A further -1 moves to
	/// 3, which is connected, so SELECTION is kept.
	/// </summary>
	public void moveTrackCursorPosition(int delta)
	{
		if (mode == Mode.SELECTION)
		{
			foreach (TrackSegment4 trackSegment in trackedRide.Track.trackSegments)
			{
				Utility.destroyMaterialManager(trackSegment.transform, "SelectedSegmentHighlight");
			}
		}
		int nextSegmentPosition = getNextSegmentPosition(trackCursorPosition, delta);
		TrackSegment4 currentSegment = trackedRide.Track.trackSegments[trackCursorPosition];
		TrackSegment4 segmentAfterCurrent = trackedRide.Track.trackSegments[getNextSegmentPosition(trackCursorPosition, 1)];
		TrackSegment4 targetSegment = trackedRide.Track.trackSegments[nextSegmentPosition];
		TrackSegment4 segmentAfterTarget = trackedRide.Track.trackSegments[getNextSegmentPosition(nextSegmentPosition, 1)];
		// Moving forward from a selected segment with an open next link switches to EDIT without
		// moving, so the ghost appears after it.
		if (delta > 0 && mode == Mode.SELECTION && !currentSegment.isConnectedTo(segmentAfterCurrent))
		{
			mode = Mode.EDIT;
		}
		else if (delta < 0 && mode == Mode.SELECTION && !targetSegment.isConnectedTo(segmentAfterTarget))
		{
			mode = Mode.EDIT;
			trackCursorPosition = nextSegmentPosition;
		}
		else if (delta < 0 && mode == Mode.EDIT && !currentSegment.isConnectedTo(segmentAfterCurrent))
		{
			Utility.attachMaterialManagerRecursive(currentSegment.transform, "SelectedSegmentHighlight", currentlySelectedSegmentMaterialInstance);
			mode = Mode.SELECTION;
		}
		else
		{
			// Delta 0 reaches this branch and only re-evaluates the mode at the current position.
			trackCursorPosition = nextSegmentPosition;
			if (targetSegment.isConnectedToNextSegment)
			{
				mode = Mode.SELECTION;
			}
			else
			{
				mode = Mode.EDIT;
			}
			if (mode == Mode.SELECTION)
			{
				Utility.attachMaterialManagerRecursive(targetSegment.transform, "SelectedSegmentHighlight", currentlySelectedSegmentMaterialInstance);
			}
		}
		gameController.park.checkForceEnableUndergroundMode(trackedRide.meshGenerator.getTunnelSampleBottom(targetSegment, targetSegment.getPoint(1f), targetSegment.getNormal(1f)));
		// In SELECTION this returns before updateSegmentSettingsUI, so the explicit call below is
		// what loads the highlighted segment's settings.
		generateNewGhost(snapDeltaAngle: true);
		updateSegmentSettingsUI();
		if (mode == Mode.SELECTION && priceTag != null)
		{
			UnityEngine.Object.Destroy(priceTag.gameObject);
			priceTag = null;
		}
	}

	/// <summary>
	/// Adds delta and wraps around the track. Examples with 5 segments: (4, +1) gives 0 and (0, -1)
	/// gives 4. With no segments, -1 is returned unchanged.
	/// </summary>
	private int getNextSegmentPosition(int currentPosition, int delta)
	{
		int nextPosition = currentPosition + delta;
		if (nextPosition < 0)
		{
			nextPosition = trackedRide.Track.trackSegments.Count - 1;
		}
		if (trackedRide.Track.trackSegments.Count > 0)
		{
			nextPosition %= trackedRide.Track.trackSegments.Count;
		}
		return nextPosition;
	}

	/// <summary>
	/// Works out which controls are usable at the cursor and applies the result to the UI.
	/// setSegmentPrefab runs first, so the size limit uses the current prefab, and again at the
	/// end, because this method may switch the curve and slope toggles.
	/// </summary>
	private void updateBuildOptions()
	{
		setSegmentPrefab();
		TrackOptions trackOptions = new TrackOptions();
		if (segmentValidator != null)
		{
			trackOptions.merge(segmentValidator.getTrackOptions());
		}
		TrackSegment4 trackSegment = trackedRide.Track.trackSegments[trackCursorPosition];
		int nextPosition = (trackCursorPosition + 1) % trackedRide.Track.trackSegments.Count;
		TrackSegment4 nextSegment = trackedRide.Track.trackSegments[nextPosition];
		float deltaHeight = trackSegment.getDeltaHeight();
		bool isSplashdownSegment = trackSegment.isSplashdown && trackSegment is Splashdown;
		if (!Global.NO_TRACKBUILDER_RESTRICTIONS)
		{
			// Where there is nothing to extend, because the cursor segment is connected onward or
			// the mode is SELECTION, every shape option is disabled.
			if (trackSegment.isConnectedTo(nextSegment) || mode != Mode.EDIT)
			{
				trackOptions.canCurve45.isAvailable = false;
				trackOptions.canCurve90.isAvailable = false;
				trackOptions.canSlope.isAvailable = false;
				trackOptions.canBuildSpecial.isAvailable = false;
				trackOptions.canBuildStation.isAvailable = false;
				trackOptions.canBuildBrakes.isAvailable = false;
				trackOptions.canBuildHoldingBrakes.isAvailable = false;
				trackOptions.canBuildLifts.isAvailable = false;
				trackOptions.canBuildLSMLaunch.isAvailable = false;
				trackOptions.canBank.isAvailable = false;
				trackOptions.canIncreaseSize.isAvailable = false;
				trackOptions.canDecreaseSize.isAvailable = false;
			}
			if (Mathf.Abs(trackSegment.getDirection().y) > 0.05f)
			{
				trackOptions.canCurve45.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_ON_SLOPES);
			}
			if (Mathf.Abs(deltaHeight) > 8f && !trackedRide.canCurveVertical)
			{
				trackOptions.canCurve45.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_VERTICAL);
				trackOptions.canCurve90.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_VERTICAL);
			}
			if (deltaHeight > 0f || trackSegmentSettings.deltaHeight > 0f)
			{
				if (!trackedRide.canCurveUp)
				{
					trackOptions.canCurve45.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_ON_SLOPES);
					trackOptions.canCurve90.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_ON_SLOPES);
				}
			}
			if (Mathf.Abs(deltaHeight) > 0.01f || trackSegmentSettings.deltaHeight != 0f)
			{
				if (!trackedRide.canCurveSlopes)
				{
					trackOptions.canCurve45.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_ON_SLOPES);
					trackOptions.canCurve90.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_ON_SLOPES);
				}
			}
			// A chosen slope that differs from the current one by more than 0.01 is a transition.
			// Example: 0 to 1 blocks 45 degree curves and brakes, and 0 to 4 blocks 90 degree
			// curves too, since the difference exceeds 2.
			if (Mathf.Abs(trackSegmentSettings.deltaHeight) > 0.1f && Mathf.Abs(deltaHeight - trackSegmentSettings.deltaHeight) > 0.01f)
			{
				trackOptions.canCurve45.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_ON_SLOPE_TRANSITIONS);
				trackOptions.canBuildBrakes.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_ON_SLOPE_TRANSITIONS);
				if (Mathf.Abs(deltaHeight - trackSegmentSettings.deltaHeight) > 2f)
				{
					trackOptions.canCurve90.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_ON_SLOPE_TRANSITIONS);
				}
			}
			// A dot product below 0.8 means the track heads diagonally off the grid axis.
			if (Vector3.Dot(trackSegment.getHorizontalDirection(), trackSegment.getAxisDirection()) < 0.8f)
			{
				trackOptions.canCurve90.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_DIAGONALLY);
				trackOptions.canBuildStation.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_DIAGONALLY);
			}
			// Any banking, current or requested, rules out the straight-track features listed
			// below.
			if (trackSegment.totalRotation % 360f != 0f || trackSegmentSettings.deltaRotation != 0f)
			{
				trackOptions.canBuildStation.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_BANKED);
				trackOptions.canBuildBrakes.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_BANKED);
				trackOptions.canBuildLSMLaunch.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_BANKED);
				trackOptions.canBuildLifts.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_BANKED);
				trackOptions.canBuildHoldingBrakes.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_BANKED);
			}
			if (Vector3.Angle(trackSegment.getHorizontalDirection(), trackSegment.getDirection()) > 1f)
			{
				trackOptions.canBuildStation.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_ON_SLOPES);
			}
			if (Mathf.Abs(deltaHeight) > 0.55f || Mathf.Abs(trackSegmentSettings.deltaHeight) > 0.5f)
			{
				trackOptions.canBuildBrakes.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_ON_STEEP_SLOPES);
				trackOptions.canBuildLSMLaunch.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_ON_STEEP_SLOPES);
			}
			// Only upward chosen slopes are compared, against 110% of the ride's lift limit; the
			// current slope is compared by magnitude.
			if (Mathf.Abs(deltaHeight) > trackedRide.maxDeltaHeightForLift * 1.1f || trackSegmentSettings.deltaHeight > trackedRide.maxDeltaHeightForLift * 1.1f)
			{
				trackOptions.canBuildLifts.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_ON_STEEP_SLOPES);
			}
			if (!trackedRide.canCurveLifts && trackSegmentSettings.curveAngle != 0f)
			{
				trackOptions.canBuildLifts.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_CURVED);
			}
			if (trackSegmentSettings.curveAngle != 0f)
			{
				trackOptions.canBuildLSMLaunch.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_CURVED);
				trackOptions.canBuildHoldingBrakes.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_CURVED);
			}
			// Holding brakes require a downward chosen slope.
			if (trackSegmentSettings.deltaHeight >= 0f)
			{
				trackOptions.canBuildHoldingBrakes.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CAN_ONLY_BUILD_ON_DOWNWARD_SLOPES);
			}
			if (isSplashdownSegment)
			{
				if (Mathf.Abs(trackSegmentSettings.deltaHeight) < 0.1f || trackSegmentSettings.curveAngle != 0f)
				{
					trackOptions.canBuildLifts.isAvailable = false;
				}
				if (trackSegmentSettings.curveAngle != 0f)
				{
					trackOptions.canSlope.isAvailable = false;
				}
				trackOptions.canBuildStation.isAvailable = false;
				trackOptions.canBuildBrakes.isAvailable = false;
			}
			// Stations need the end height within 0.05 of a tile height, and the message shows the
			// nearest heights below and above.
			if (Mathf.Abs(trackSegment.getEndpoint().y - MathUtility.roundToTileY(trackSegment.getEndpoint().y)) > 0.05f)
			{
				trackOptions.canBuildStation.addNotAvailableReason(I18N.GetString("Must be at a full or half unit height, for example {0} or {1}, not {2}", TextUtility.formatHeightmark(MathUtility.floorToTileY(trackSegment.getEndpoint().y)), TextUtility.formatHeightmark(MathUtility.ceilToTileY(trackSegment.getEndpoint().y)), TextUtility.formatHeightmark(trackSegment.getEndpoint().y)));
			}
			if (trackSegmentSettings.size >= currentSegmentPrefab.getMaximumSize())
			{
				trackOptions.canIncreaseSize.isAvailable = false;
			}
		}
		CurveButton[] allCurveButtons = curveButtons;
		foreach (CurveButton curveButton in allCurveButtons)
		{
			// Curve buttons at 90 and 45 degrees follow their options; buttons with any other
			// angle are left unchanged.
			if (Mathf.Abs(curveButton.angle) == 90)
			{
				curveButton.toggle.interactable = trackOptions.canCurve90.isAvailable;
			}
			else if (Mathf.Abs(curveButton.angle) == 45)
			{
				curveButton.toggle.interactable = trackOptions.canCurve45.isAvailable;
			}
		}
		straightToggle.setAvailability(trackOptions.canBuildStraight);
		removePanel.interactable = trackOptions.canRemove.isAvailable;
		Toggle activeCurveToggle = curveToggleGroup.GetActive();
		// A curve that just became unusable is replaced by straight track.
		if (activeCurveToggle != null && !activeCurveToggle.interactable)
		{
			straightToggle.isOn = true;
		}
		SlopeButton[] allSlopeButtons = slopeButtons;
		foreach (SlopeButton slopeButton in allSlopeButtons)
		{
			bool interactable = trackOptions.canSlope.isAvailable;
			// A slope button stays usable when the track is flat, the button is flat or both share
			// a sign. Inverting is allowed only for rides that can invert slopes, with no curve
			// and a matching magnitude. Example: current +1 allows -1 but not -0.5.
			if (Mathf.Abs(deltaHeight) < 0.1f || slopeButton.deltaHeight == 0f || Mathf.Sign(deltaHeight) == Mathf.Sign(slopeButton.deltaHeight) || (trackedRide.canInvertSlopes && trackSegmentSettings.curveAngle == 0f && Mathf.Abs(Mathf.Abs(deltaHeight) - Mathf.Abs(slopeButton.deltaHeight)) < 0.1f))
			{
				slopeButton.toggle.setAvailability(trackOptions.canSlope);
			}
			else
			{
				interactable = false;
			}
			if (isSplashdownSegment && (slopeButton.deltaHeight < 0f || slopeButton.deltaHeight == 0.25f))
			{
				interactable = false;
			}
			// Slopes steeper than 8 are blocked unless the rotation is a multiple of 180.
			if (slopeButton.deltaHeight > 8f && trackSegment.totalRotation % 180f != 0f)
			{
				interactable = false;
			}
			slopeButton.toggle.interactable = interactable || Global.NO_TRACKBUILDER_RESTRICTIONS;
		}
		TrackBuilderSpecialSegmentEntry[] allSpecialSegmentEntries = specialSegmentEntries;
		foreach (TrackBuilderSpecialSegmentEntry trackBuilderSpecialSegmentEntry in allSpecialSegmentEntries)
		{
			TrackSegment4 segmentPrefab = trackBuilderSpecialSegmentEntry.segmentSettings.segmentPrefab;
			TrackOptionAvailability trackOptionAvailability = segmentPrefab.checkValidBuildOption(trackSegment).merge(trackOptions.canBuildSpecial);
			trackBuilderSpecialSegmentEntry.toggle.interactable = trackOptionAvailability.isAvailable || Global.NO_TRACKBUILDER_RESTRICTIONS;
			// A special segment that is no longer usable is switched off.
			trackBuilderSpecialSegmentEntry.toggle.isOn = trackBuilderSpecialSegmentEntry.toggle.isOn && trackBuilderSpecialSegmentEntry.toggle.interactable;
			trackBuilderSpecialSegmentEntry.tooltip.cantBuildReasons = trackOptionAvailability.getNotAvailableReasons();
		}
		stationToggle.setAvailability(trackOptions.canBuildStation);
		brakeToggle.setAvailability(trackOptions.canBuildBrakes);
		blockBrakeToggle.setAvailability(trackOptions.canBuildBrakes);
		holdingBrakeToggle.setAvailability(trackOptions.canBuildHoldingBrakes);
		liftToggle.setAvailability(trackOptions.canBuildLifts);
		launchToggle.setAvailability(trackOptions.canBuildLSMLaunch);
		changeCarRotationToggle.interactable = trackedRide.canChangeCarRotation;
		changeCarRotationToggle.isOn = changeCarRotationToggle.isOn && changeCarRotationToggle.interactable;
		changeTrainTargetVelocityToggle.interactable = trackedRide.canChangeTargetVelocityPerSegment;
		changeTrainTargetVelocityToggle.isOn = changeTrainTargetVelocityToggle.isOn && changeTrainTargetVelocityToggle.interactable;
		increaseSegmentSizeButton.interactable = trackOptions.canIncreaseSize.isAvailable;
		decreaseSegmentSizeButton.interactable = trackOptions.canDecreaseSize.isAvailable;
		segmentSizeInputField.interactable = trackOptions.canIncreaseSize.isAvailable || trackOptions.canDecreaseSize.isAvailable;
		if (bankingAngleSlider != null)
		{
			// The slider's start angle is the cursor segment's rotation plus any extra start
			// rotation the prefab reports.
			float startAngle = trackSegment.totalRotation;
			if (currentSegmentPrefab != null)
			{
				bool splashdownBlocksBanking = isSplashdownSegment;
				bankingAngleSlider.interactable = currentSegmentPrefab.canControlBanking() && !splashdownBlocksBanking;
				startAngle += currentSegmentPrefab.getAdditionalStartRotationForUI();
				if (!currentSegmentPrefab.canBeBanked() || splashdownBlocksBanking)
				{
					bankingAngleSlider.angle = 0;
				}
				else if (!bankingAngleSlider.interactable)
				{
					// When banking cannot be changed, the slider follows the start angle reduced
					// modulo 360. Example: 370 shows 10.
					startAngle %= 360f;
					bankingAngleSlider.angle = Mathf.RoundToInt(startAngle);
				}
			}
			bankingAngleSlider.startAngle = Mathf.RoundToInt(startAngle);
			if (!trackOptions.canBank.isAvailable)
			{
				bankingAngleSlider.interactable = false;
				bankingAngleSlider.angle = 0;
			}
			if (Mathf.Abs(deltaHeight) > 8f || Mathf.Abs(trackSegmentSettings.deltaHeight) > 8f)
			{
				bankingAngleSlider.interactable = false;
			}
			if (bankingAngleSlider.interactable)
			{
				// Each unit of size allows 90 degrees of banking change. Example: size 2 allows up
				// to 180.
				bankingAngleSlider.deltaAngleLimit = 90 * trackSegmentSettings.size;
			}
			resetBankingAngleButton.interactable = bankingAngleSlider.interactable;
		}
		Toggle activeSlopeToggle = slopeToggleGroup.GetActive();
		if (activeSlopeToggle != null && !activeSlopeToggle.interactable)
		{
			// A slope that became unusable is replaced by flat track, and the stored height change
			// is zeroed to match.
			flatToggle.isOn = true;
			trackSegmentSettings.deltaHeight = 0f;
		}
		setSegmentPrefab();
	}

	/// <summary>
	/// Rebuilds the per-segment settings panel. In EDIT the source is the ghost; in SELECTION it is
	/// the cursor segment. The previous UIs are destroyed first.
	/// </summary>
	private void updateSegmentSettingsUI()
	{
		TrackSegment4 cursorSegment = trackedRide.Track.trackSegments[trackCursorPosition];
		foreach (SegmentSettingsUI specialSegmentSettingsUI in trackSegmentSettings.specialSegmentSettingsUIs)
		{
			UnityEngine.Object.Destroy(specialSegmentSettingsUI.gameObject);
		}
		trackSegmentSettings.specialSegmentSettingsUIs.Clear();
		TrackSegment4 settingsSegment = null;
		if (ghost != null)
		{
			settingsSegment = ghost.GetComponent<TrackSegment4>();
		}
		if (mode == Mode.SELECTION)
		{
			settingsSegment = cursorSegment;
		}
		if (settingsSegment != null)
		{
			IEnumerable<SegmentSettingsUI> settingsUIs = settingsSegment.loadSettingsToUI();
			foreach (SegmentSettingsUI segmentSettingsUI in settingsUIs)
			{
				segmentSettingsUI.trackSegment = settingsSegment;
				segmentSettingsUI.trackBuilder = this;
				// Only UIs with a RectTransform go into the panel; the others are tracked in the
				// list so they are still destroyed later.
				if (segmentSettingsUI.GetComponent<RectTransform>() != null)
				{
					segmentSettingsUI.transform.SetParent(specialSegmentSettingsPanel, worldPositionStays: false);
				}
				trackSegmentSettings.specialSegmentSettingsUIs.Add(segmentSettingsUI);
			}
		}
	}

	/// <summary>
	/// Every heightmark is refreshed because a new segment can change which neighbours have open
	/// ends.
	/// </summary>
	private void onAddSegment(TrackSegment4 trackSegment)
	{
		for (int i = 0; i < trackedRide.Track.trackSegments.Count; i++)
		{
			addHeightmarkForSegment(trackedRide.Track.trackSegments[i]);
		}
		// Joining the next segment gives it a connected start, and angle marks belong only to
		// unconnected starts.
		if (trackSegment.isConnectedToNextSegment)
		{
			int index = trackedRide.Track.trackSegments.IndexOf(trackSegment);
			int nextSegmentPosition = getNextSegmentPosition(index, 1);
			removeAnglemarkForSegment(trackedRide.Track.trackSegments[nextSegmentPosition]);
		}
		checkIfTrainSettingsMightHaveChanged(trackSegment);
	}

	/// <summary>
	/// After a removal, a neighbour may have gained an open start, so all heightmarks and angle
	/// marks are recomputed.
	/// </summary>
	private void onRemoveSegment(TrackSegment4 trackSegment)
	{
		removeHeightmarkForSegment(trackSegment);
		removeAnglemarkForSegment(trackSegment);
		for (int i = 0; i < trackedRide.Track.trackSegments.Count; i++)
		{
			addHeightmarkForSegment(trackedRide.Track.trackSegments[i]);
			addAnglemarkForSegment(trackedRide.Track.trackSegments[i]);
		}
		checkIfTrainSettingsMightHaveChanged(trackSegment);
	}

	private void checkIfTrainSettingsMightHaveChanged(TrackSegment4 trackSegment)
	{
		// Only block segments and lift hills trigger the train-settings notification.
		if (trackSegment.isBlockSegment() || trackSegment.isLifthill)
		{
			trackedRide.triggerOnTrainSettingsMightHaveChanged();
		}
	}

	/// <summary>
	/// Run after each build or removal. The slider is re-centred on the cursor segment's rotation,
	/// so the banking delta returns to 0, and the ride's stats are flagged as outdated.
	/// </summary>
	private void onAddOrRemoveTrackPiece()
	{
		trackedRide.Track.recalculateIsClosedTrack();
		TrackSegment4 trackSegment = trackedRide.Track.trackSegments[trackCursorPosition];
		if (bankingAngleSlider != null)
		{
			bankingAngleSlider.startAngle = Mathf.RoundToInt(trackSegment.totalRotation);
			bankingAngleSlider.angle = bankingAngleSlider.startAngle;
			bankingAngleSlider.deltaAngleLimit = 90 * trackSegmentSettings.size;
		}
		trackedRide.statsAreOutdated = true;
		gameController.park.checkForceEnableUndergroundMode(trackedRide.meshGenerator.getTunnelSampleBottom(trackSegment, trackSegment.getPoint(1f), trackSegment.getNormal(1f)));
	}

	/// <summary>
	/// Copies the toggles into trackSegmentSettings and picks currentSegmentPrefab. It does nothing
	/// on an empty track.
	/// </summary>
	private void setSegmentPrefab()
	{
		if (trackedRide.Track.trackSegments.Count <= 0)
		{
			return;
		}
		trackSegmentSettings.setSpecialFlag(TrackSegment4.SpecialFlags.LIFTHILL, liftToggle.isOn);
		trackSegmentSettings.setSpecialFlag(TrackSegment4.SpecialFlags.CHANGE_CAR_ROTATION, changeCarRotationToggle.isOn);
		trackSegmentSettings.setSpecialFlag(TrackSegment4.SpecialFlags.TOGGLE_AIMING, changeCannonAimLockToggle.isOn);
		trackSegmentSettings.setSpecialFlag(TrackSegment4.SpecialFlags.CHANGE_TRAIN_TARGET_VELOCITY, changeTrainTargetVelocityToggle.isOn);
		trackSegmentSettings.setSpecialFlag(TrackSegment4.SpecialFlags.LAUNCH, launchToggle.isOn);
		trackSegmentSettings.setSpecialFlag(TrackSegment4.SpecialFlags.HOLDING_BRAKE, holdingBrakeToggle.isOn);
		// If no slope or curve toggle is active, the previous height and angle stay in the
		// settings.
		Toggle activeSlopeToggle = slopeToggleGroup.GetActive();
		SlopeButton[] allSlopeButtons = slopeButtons;
		foreach (SlopeButton slopeButton in allSlopeButtons)
		{
			if (slopeButton.toggle == activeSlopeToggle)
			{
				trackSegmentSettings.deltaHeight = slopeButton.deltaHeight;
				break;
			}
		}
		Toggle activeCurveToggle = curveToggleGroup.GetActive();
		CurveButton[] allCurveButtons = curveButtons;
		foreach (CurveButton curveButton in allCurveButtons)
		{
			if (curveButton.toggle == activeCurveToggle)
			{
				trackSegmentSettings.curveAngle = curveButton.angle;
				break;
			}
		}
		trackSegmentSettings.specialSegmentSettings = null;
		trackSegmentSettings.segmentPrefab = null;
		// Station takes precedence over brake, and brake over block brake. A selected special
		// segment overrides all three.
		if (stationToggle.isOn)
		{
			trackSegmentSettings.segmentPrefab = getTrackSegmentPrefab(Prefabs.Station);
		}
		else if (brakeToggle.isOn)
		{
			trackSegmentSettings.segmentPrefab = getTrackSegmentPrefab(Prefabs.Brake);
		}
		else if (blockBrakeToggle.isOn)
		{
			trackSegmentSettings.segmentPrefab = getTrackSegmentPrefab(Prefabs.BlockBrake);
		}
		Toggle activeSpecialSegmentToggle = specialSegmentToggleGroup.GetActive();
		TrackBuilderSpecialSegmentEntry[] allSpecialSegmentEntries = specialSegmentEntries;
		foreach (TrackBuilderSpecialSegmentEntry trackBuilderSpecialSegmentEntry in allSpecialSegmentEntries)
		{
			if (trackBuilderSpecialSegmentEntry.toggle == activeSpecialSegmentToggle)
			{
				trackSegmentSettings.specialSegmentSettings = trackBuilderSpecialSegmentEntry.segmentSettings;
				trackSegmentSettings.segmentPrefab = trackBuilderSpecialSegmentEntry.segmentSettings.segmentPrefab;
				break;
			}
		}
		TrackSegment4 trackSegment = trackedRide.Track.trackSegments[trackCursorPosition];
		// Straight track with no explicit prefab becomes a height-change piece when the chosen
		// slope differs from the current one by more than 0.1. This path returns at once, before
		// the size clamp.
		if (trackSegmentSettings.curveAngle == 0f && trackSegmentSettings.segmentPrefab == null)
		{
			float deltaHeight = trackSegment.getDeltaHeight();
			if (Mathf.Abs(deltaHeight - trackSegmentSettings.deltaHeight) > 0.1f)
			{
				currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.ChangeHeight);
				return;
			}
		}
		if (trackSegmentSettings.curveAngle == 0f)
		{
			currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.Straight);
		}
		else
		{
			// Angles below -45 use the left curve and above 45 the right curve. Example: -90 gives
			// LeftCurve, while 45 gives Curve.
			if (trackSegmentSettings.curveAngle < -45f)
			{
				currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.LeftCurve);
			}
			else if (trackSegmentSettings.curveAngle > 45f)
			{
				currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.RightCurve);
			}
			else
			{
				currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.Curve);
			}
			// Curving from a segment steeper than 8 uses the vertical curve prefab.
			if (Mathf.Abs(trackSegment.getDeltaHeight()) > 8f)
			{
				currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.VerticalCurve);
			}
		}
		if (trackSegmentSettings.segmentPrefab != null)
		{
			currentSegmentPrefab = trackSegmentSettings.segmentPrefab;
		}
		// The size is clamped to the chosen prefab's maximum, and the input field is updated only
		// when the clamp changed it.
		int clampedSize = Mathf.Clamp(trackSegmentSettings.size, 1, currentSegmentPrefab.getMaximumSize());
		if (clampedSize != trackSegmentSettings.size)
		{
			trackSegmentSettings.size = clampedSize;
			segmentSizeInputField.text = trackSegmentSettings.size.ToString();
		}
	}

	/// <summary>
	/// Removes the ghost's tooltips before the ghost itself, so the tooltip caches do not keep the
	/// destroyed segment.
	/// </summary>
	private void killGhost()
	{
		if (ghost != null)
		{
			TrackSegment4 ghostSegment = ghost.GetComponent<TrackSegment4>();
			if (ghostSegment != null)
			{
				removeHeightmarkForSegment(ghostSegment);
				removeAnglemarkForSegment(ghostSegment);
			}
			SerializedMonoBehaviour ghostObject = ghost.GetComponent<SerializedMonoBehaviour>();
			if (ghostObject != null)
			{
				ghostObject.Kill();
			}
			UnityEngine.Object.Destroy(ghost);
		}
	}

	private TrackSegment4 getTrackSegmentPrefab(Prefabs prefab)
	{
		return ScriptableSingleton<AssetManager>.Instance.getPrefab<TrackSegment4>(prefab);
	}
}
