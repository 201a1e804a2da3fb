/*
 * Runs the campaign map scene. Awake registers the singleton, refreshes the savegame caches and
 * collects the ScenarioMarkers under scenarioTree. Start then restores connection states, places
 * the cloud layer and camera, and passes the last completed scenario to onScenarioCompleted.
 * Reveals run as coroutines: they lock the UI and camera, may play a trophy animation, slide the
 * clouds right to revealOffset past the rightmost visible marker, and wait for connections to
 * finish unlocking. Both rightmost-marker lookups fall back to scenarioMarkers[0], so the tree
 * needs at least one active marker.
 */
using System;
using System.Collections;
using Parkitect.UI;
using UnityEngine;

public class CampaignMapController : MonoBehaviour
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy. The plane and the debug GUI reach the camera
	/// controller and onScenarioCompleted through it.
	/// </summary>
	public static CampaignMapController Instance;
		
	public ParticleSystem confettiParticles;
	public TrophyUnlockCamera trophyUnlockCamera;
	public GameObject scenarioTree;
	public CloudLayer clouds;
	public GameObject halloweenDeco;
	public GameObject winterDeco;
	public Material cloudMaterial;
	public Material grassMaterial;
	public Texture2D snowTexture;
	public Canvas menuCanvas;
	public SplashMenu splashMenu;
	
	/// <summary>
	/// Not set from the inspector. Start, onScenarioCompleted and animateReveal all dereference it,
	/// so it must be assigned before Start runs.
	/// </summary>
	[NonSerialized]
	public CameraControllerCampaignMap cameraController;

	private ScenarioMarker[] scenarioMarkers;

	private int waterTimeID;

	/// <summary>
	/// World x distance kept between the rightmost visible marker and the cloud edge. The camera
	/// targets also use it as an offset.
	/// </summary>
	public const float revealOffset = 3.5f;
	
	void Awake() {
		Instance = this;
		
		I18N.GetInstance();
		SteamSynchronizer.onBoot();

		menuCanvas.gameObject.SetActive(true);

		SavegameManager.Campaign.updateCache();
		SavegameManager.Savegames.updateCache();

		waterTimeID = Shader.PropertyToID("_WaterTime");

		// Collected once. GetComponentsInChildren skips objects that are inactive at this point,
		// so such markers are never found by the lookups below.
		scenarioMarkers = scenarioTree.GetComponentsInChildren<ScenarioMarker>();
		
		QualitySettings.shadowDistance = 70;
	}

	void Start() {
		SavegameManager.Campaign.updateCache();

		// Used when the map is not yet revealed or no marker is found. The clouds then sit at -10
		// + 3.5 = -6.5.
		float rightmostSpawnPosition = -10;
		// Both GUIDs are read and cleared here, so only this scene start sees them. A completed
		// GUID of null makes getScenarioMarker return null.
		string completedScenarioGUID = CampaignProgress.Instance.getAndClearLastCompletedScenarioGUID();
		string completedScenarioUnlockGUID = CampaignProgress.Instance.getAndClearLastCompletedScenarioUnlockGUID();

		ScenarioMarker completedMarker = getScenarioMarker(completedScenarioGUID);
		
		//hide splash screen if this start is caused by a scenario exit or when a trophy needs to be animated
		if (GameSessionManager.Instance.hasQuitCampaignScenario || 
			CampaignProgress.Instance.getTokenCountChanged(completedScenarioGUID)) {
			splashMenu.setHidden();
			GameSessionManager.Instance.hasQuitCampaignScenario = false;
		}
		
		//play state-dependent music
		if (splashMenu.visible) {
			splashMenu.playSplashMusic();
		}
		else {
			splashMenu.playMapMusic();
		}

		//enable unlocked connections
		foreach(ScenarioMarker marker in scenarioMarkers) {
			// Every completed scenario except the one named by completedScenarioUnlockGUID gets
			// its outgoing connections set unlocked at once, without animation.
			if (marker.scenarioGUID != completedScenarioUnlockGUID && CampaignProgress.Instance.isScenarioCompleted(marker.scenarioGUID)) {
				foreach(ScenarioConnection connection in marker.outgoingConnections) {
					connection.setUnlocked();
				}
			}
		}

		
		// The just-unlocked scenario is excluded so the clouds start where they stood before it.
		// animateReveal, called without the exclusion, then moves them across the newly exposed
		// gap.
		ScenarioMarker rightmostVisibleMarker = getRightmostVisibleScenarioMarker(completedScenarioUnlockGUID);
		//usually we want to show clouds instantly with the right position
		//but only do this for the first time
		//we show clouds before the first visit of each scenario
		//but off-screen and we animated them from their initial position to their final position after completion
		if (CampaignProgress.Instance.mapRevealed) {
			if (rightmostVisibleMarker != null) {
				rightmostSpawnPosition = rightmostVisibleMarker.transform.position.x;
			}
		}
		else {
			// The unrevealed map starts zoomed in. zoomCamera later eases the field of view from
			// 14 to 12.
			Camera.main.fieldOfView = 14f;
		}
		
		// Applies only when no scenario was just completed; otherwise onScenarioCompleted
		// positions the camera. For example, a marker at x = 20 gives a target at x = 23.5.
		if (completedMarker == null && rightmostVisibleMarker != null) {
			cameraController.setToIfOutsideScreenBounds(rightmostVisibleMarker.transform.position + Vector3.right * revealOffset, 0.2f );
		}

		Vector3 cloudPosition = clouds.transform.position;
		// For example, a rightmost visible marker at x = 40 places the cloud layer at x = 43.5.
		cloudPosition.x = rightmostSpawnPosition + revealOffset;
		clouds.transform.position = cloudPosition;

		onScenarioCompleted(completedScenarioGUID);
		
		//initial setup of objects
		//after setting enabled connections and cloud positions
		//but after onScenarioCompleted has been done
		//as that can move cameras etc.
		ObjectEventManager.Instance.enableStart();
		ObjectEventManager.Instance.updateObjects = true;
		
		//enable seasonal decos
		DateTime now = DateTime.Now;

		//enable halloween deco
		if (now.Month == 10 && now.Day >= 25) {
			//easter egg: make clouds look spooky as well
			if (cloudMaterial != null) {
				// Active from 25 to 31 October. The clouds are tinted to about 14% grey.
				cloudMaterial.color = new Color(35.0f / 255, 35.0f / 255, 35.0f / 255);
			}
			if (halloweenDeco != null) {
				halloweenDeco.SetActive(true);
			}
		}
		else {
			// Deactivated explicitly outside the window, so the scene's saved state doesn't
			// matter.
			if (halloweenDeco != null) {
				halloweenDeco.SetActive(false);
			}
		}
		
		//enable winter deco
		if (now.Month == 12 && (now.Day >= 23 && now.Day <= 27)) {
			//easter egg: put snow on the ground and deco for christmas
			grassMaterial.mainTexture = snowTexture;
			// Active from 23 to 27 December inclusive.
			if (winterDeco != null) {
				winterDeco.SetActive(true);
			}
		}
		else {
			if (winterDeco != null) {
				winterDeco.SetActive(false);
			}
		}
	}

	/// <summary>
	/// First-time reveal only. mapRevealed is set and saved right after the coroutines start, so a
	/// later call does nothing while the animations keep running.
	/// </summary>
	public void onStartPlaying() {
		if (!CampaignProgress.Instance.mapRevealed) {

			ScenarioMarker rightmostVisibleMarker = getRightmostVisibleScenarioMarker();
			
			StartCoroutine(this.animateReveal(null, rightmostVisibleMarker));
			StartCoroutine(this.zoomCamera());

			CampaignProgress.Instance.mapRevealed = true;
			CampaignProgress.Instance.save();
		}
	}

	/// <summary>
	/// Called from Start and from the debug GUI; a null GUID returns at once. It registers the
	/// scenario's campaign save, decides on first completion which targets to show, brings the
	/// marker on screen, and starts the reveal when the token count changed.
	/// </summary>
	public void onScenarioCompleted(string scenarioGUID) {
		if (scenarioGUID == null) {
			return;
		}

		//if we just unlocked a scenario we may not have its autosave yet (that's usually created in interactiveStart)
		foreach (SavegameFile campaignSavegame in SavegameManager.Campaign.getFiles()) {
			if (campaignSavegame.savegameHeader.scenario.guid == scenarioGUID) {
				// Only the first campaign save with a matching scenario GUID is registered.
				SavegameManager.Scenarios.registerFile( campaignSavegame.path, AbstractGameContent.ContentSource.BUILT_IN );
				break;
			}
		}
		
		ScenarioMarker completedMarker = getScenarioMarker(scenarioGUID);
		if (completedMarker == null) {
			return;
		}

		//usually only fetch connections on the first visit of that scenario
		//later it's up to the event on ScenarioConnections/ScenarioMarkers
		//which is triggered by a mouse event
		if (CampaignProgress.Instance.getPreviousTokenCount(scenarioGUID) == 0) {
			// On first completion (previous token count 0), each target marker stays active only
			// if some other completed scenario also connects into it. Otherwise it is deactivated
			// here.
			foreach(ScenarioConnection connection in completedMarker.outgoingConnections) {
				bool shouldConnect = false;
				
				foreach(ScenarioConnection incomingConnection in connection.connectsTo.incomingConnections) {
					// The completed marker itself is skipped, so its own completion never counts
					// toward showing a target.
					if (incomingConnection.connectsFrom != completedMarker && incomingConnection.connectsFrom.isCompleted()) {
						shouldConnect = true;
						break;
					}
				}
				
				connection.connectsTo.gameObject.SetActive(shouldConnect);
			}
		}
		
		// Two separate requests: a point revealOffset left of the marker, then a point 5.5 units
		// right of it, both with 0.2 as the second argument.
		cameraController.setToIfOutsideScreenBounds(completedMarker.transform.position - Vector3.right * revealOffset, 0.2f);
		cameraController.setToIfOutsideScreenBounds(completedMarker.transform.position + Vector3.right * 5.5f, 0.2f);
		

		//show clouds animation only if we completed a new scenario
		if(CampaignProgress.Instance.getTokenCountChanged(scenarioGUID)) {
			// Looked up without an exclusion, so it includes targets that this completion just
			// made reachable.
			ScenarioMarker rightmostVisibleMarker = getRightmostVisibleScenarioMarker();
			StartCoroutine(animateReveal(completedMarker, rightmostVisibleMarker));
		}
	}

	/// <summary>
	/// Clouds move from their current x to the rightmost visible marker's x plus revealOffset. UI
	/// and camera input stay locked until the coroutine reaches its end.
	/// </summary>
	private IEnumerator animateReveal(ScenarioMarker completedScenarioMarker, ScenarioMarker rightmostVisibleMarker) {
		float cloudEndPosition = rightmostVisibleMarker.transform.position.x + revealOffset;
		float cloudStartPosition = clouds.transform.position.x;

		CampaignUIController.Instance.locked = true;
		cameraController.locked = true;

		//if we complete a scenario the first time and it has a trophy prize
		//play the animation to show the trophy first
		if (completedScenarioMarker != null && completedScenarioMarker.trophy != null) {
			trophyUnlockCamera.gameObject.SetActive(true);
			yield return StartCoroutine(trophyUnlockCamera.animateTrophy(completedScenarioMarker));
		}

		if (CampaignProgress.Instance.getPreviousTokenCount(completedScenarioMarker?.scenarioGUID) == 0) {
			float cloudMoveDistance = cloudEndPosition - cloudStartPosition;

			// For example, clouds at 23.5 and an end of 43.5 animate a 20-unit move. A distance of
			// zero or less waits one real-time second instead.
			if (cloudMoveDistance > 0) {
				yield return StartCoroutine(clouds.animateReveal2(cloudMoveDistance));
			}
			else {
				yield return new WaitForSecondsRealtime(1);
			}
			
			if (completedScenarioMarker != null) {
				foreach (ScenarioConnection connection in completedScenarioMarker.outgoingConnections) {
					connection.unlock();
				}

				// Polls once per frame until no outgoing connection reports isUnlocking. The loop
				// always yields at least one frame.
				bool isUnlocking = true;
				while (isUnlocking) {
					isUnlocking = false;
					foreach (ScenarioConnection connection in completedScenarioMarker.outgoingConnections) {
						isUnlocking |= connection.isUnlocking;
					}

					yield return null;
				}
			}
		}

		// The confetti and fanfare fire only when the token count is exactly this value after a
		// reveal.
		if (CampaignProgress.Instance.getTokenCount() == 52) {
			confettiParticles.gameObject.SetActive(true);
			confettiParticles.Play();
			ScriptableSingleton<SoundAssetManager>.Instance.campaignScenarioCompleteFanfare.play2D();
		}

		// Updated last, so every getPreviousTokenCount check earlier in this coroutine still sees
		// the old value.
		CampaignProgress.Instance.updatePreviousTokenCount(completedScenarioMarker?.scenarioGUID);

		CampaignUIController.Instance.locked = false;
		cameraController.locked = false;
	}

	/// <summary>
	/// t grows by unscaledDeltaTime / 3, so the zoom takes about three real seconds whatever the
	/// timescale. It ends by showing the tooltip of the first collected marker.
	/// </summary>
	private IEnumerator zoomCamera() {
		float t = 0;
		while (t < 1) {
			t = Mathf.Clamp01(t + Time.unscaledDeltaTime / 3);
			Camera.main.fieldOfView = Mathfx.Hermite(14, 12, t);
			yield return null;
		}

		CampaignUIController.Instance.showScenarioMarkerTooltip(this.scenarioMarkers[0]);
	}

	void Update() {
		// The vector is (time, cos time, sin(time/2), 0). The three-argument Vector4 constructor
		// sets w to 0.
		Shader.SetGlobalVector(waterTimeID, new Vector4(Time.time, Mathf.Cos(Time.time), Mathf.Sin(Time.time / 2)));
	}

	
	/*
	 * debug menu
	 */
	private Vector2 debugMenuScrollPosition;
	private void OnGUI() {
		// The whole debug menu is skipped unless the DebugPreferences flag is set.
		if (!ScriptableSingleton<DebugPreferences>.Instance.drawDebugUI) {
			return;
		}
		
		// A 250-pixel-wide column at (10, 30), as tall as the screen, with a scroll view inside.
		GUILayout.BeginArea(new Rect(10, 30, 250, Screen.height));
		debugMenuScrollPosition = GUILayout.BeginScrollView(debugMenuScrollPosition);
		
		GUIStyle normalLabelStyle = new GUIStyle(GUI.skin.label);
		normalLabelStyle.fontSize = 10;

		if (GUILayout.Button("Unlock all")) {
			// Every campaign scenario is marked completed. Only the first iteration replays
			// onScenarioCompleted, and it consumes the last unlock GUID.
			int index = 0;
			foreach (SavegameFile s in SavegameManager.Campaign.getFiles()) {
				CampaignProgress.Instance.setScenarioCompleted(s.savegameHeader.scenario.guid);

				//on just the first scenario: update the map like it really works
				//this avoids some weird bugs on this map (e.g. conveyor gadgets)
				if (index == 0 && CampaignMapController.Instance != null) {
					CampaignMapController.Instance.onScenarioCompleted(CampaignProgress.Instance.getAndClearLastCompletedScenarioUnlockGUID());
				}
				index++;
			}
		}

		if (GUILayout.Button("Lock all")) {
			foreach (SavegameFile s in SavegameManager.Campaign.getFiles()) {
				CampaignProgress.Instance.setScenarioUncompleted(s.savegameHeader.scenario.guid);
			}
		}
		
		GUILayout.Space(20);
		
		// One row per campaign save: a button that loads it, then a button that toggles its
		// completed state.
		foreach (SavegameFile s in SavegameManager.Campaign.getFiles()) {
			GUILayout.BeginHorizontal();
			if (GUILayout.Button(s.getName(), GUILayout.Width(150))) {
				Loader.Instance.loadSavegame(s.path);
			}

			string scenarioGUID = s.savegameHeader.scenario.guid;
			if (CampaignProgress.Instance.isScenarioCompleted(scenarioGUID)) {
				if (GUILayout.Button("Set locked")) {
					CampaignProgress.Instance.setScenarioUncompleted(scenarioGUID);
				}
			}
			else {
				if (GUILayout.Button("Set unlocked")) {
					CampaignProgress.Instance.setScenarioCompleted(scenarioGUID);

					if (CampaignMapController.Instance != null) {
						// Passes the unlock GUID recorded by setScenarioCompleted and clears it,
						// mirroring a real completion.
						CampaignMapController.Instance.onScenarioCompleted(CampaignProgress.Instance.getAndClearLastCompletedScenarioUnlockGUID());
					}
				}
			}
			GUILayout.EndHorizontal();
		}

		GUILayout.EndScrollView();
		GUILayout.EndArea();
	}

	void OnDestroy() {
		Instance = null;
	}

	/// <summary>
	/// Linear search that returns the first marker with an equal GUID. A null argument never
	/// matches, so it returns null.
	/// </summary>
	public ScenarioMarker getScenarioMarker(string scenarioGUID) {
		foreach(ScenarioMarker marker in scenarioMarkers) {
			if (marker.scenarioGUID.Equals(scenarioGUID)) {
				return marker;
			}
		}
		return null;
	}

	/// <summary>
	/// Among completed markers not named by exceptGUID, picks the one with the largest x above 0.
	/// For example, completed markers at x = -5 and x = 12 give the one at 12; with only the one at
	/// -5, the result is scenarioMarkers[0].
	/// </summary>
	private ScenarioMarker getRightmostUnlockedScenarioMarker( string exceptGUID = null ) {
		ScenarioMarker rightmostMarker = scenarioMarkers[0];
		float rightmostPosition = 0;

		foreach(ScenarioMarker marker in scenarioMarkers) {
			if(CampaignProgress.Instance.isScenarioCompleted(marker.scenarioGUID)
			   && !marker.scenarioGUID.Equals(exceptGUID)) {
				if (marker.transform.position.x > rightmostPosition) {
					rightmostPosition = marker.transform.position.x;
					rightmostMarker = marker;
				}
			}
		}

		return rightmostMarker;
	}

	/// <summary>
	/// Same scan, but each completed marker is replaced by its rightmost outgoing target (see
	/// getRightmostChildOf) before comparing x against the running maximum, which starts at 0.
	/// </summary>
	private ScenarioMarker getRightmostVisibleScenarioMarker( string exceptGUID = null ) {
		ScenarioMarker rightmostMarker = scenarioMarkers[0];
		float rightmostPosition = 0;

		foreach(ScenarioMarker marker in scenarioMarkers) {
			if(CampaignProgress.Instance.isScenarioCompleted(marker.scenarioGUID)
			   && !marker.scenarioGUID.Equals(exceptGUID)) {
				ScenarioMarker child = getRightmostChildOf(marker);

				if (child != null) {
					if (child.transform.position.x > rightmostPosition) {
						rightmostPosition = child.transform.position.x;
						rightmostMarker = child;
					}
				}
			}
		}

		return rightmostMarker;
	}

	/// <summary>
	/// The helper falls back to scenarioMarkers[0] rather than null, so a marker is normally
	/// returned.
	/// </summary>
	public float getRightmostUnlockedScenarioMarkerPosition(string exceptGUID = null) {
		ScenarioMarker maker = this.getRightmostUnlockedScenarioMarker(exceptGUID);
		if(maker != null) {
			return maker.transform.position.x;
		}

		return 0.0f;
	}

	/// <summary>
	/// The root's own x is never compared, only targets with x above 0 that aren't excluded. For
	/// example, a root at x = 30 with a single target at x = 10 returns the target.
	/// </summary>
	private ScenarioMarker getRightmostChildOf(ScenarioMarker rootScenarioMarker, string exceptGUID = null) {
		ScenarioMarker rightmostMarker = rootScenarioMarker;
		float rightmostPosition = 0;

		foreach(ScenarioConnection connection in rootScenarioMarker.outgoingConnections) {
			if (connection.connectsTo.transform.position.x > rightmostPosition
			    && !connection.connectsTo.scenarioGUID.Equals(exceptGUID)) {
				rightmostPosition = connection.connectsTo.transform.position.x;
				rightmostMarker = connection.connectsTo;
			}
		}

		return rightmostMarker;
	}
}
