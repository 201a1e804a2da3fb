/*
 * Subscribes to the event manager's start-of-play event while the component is enabled. Each time
 * that event fires, it checks the loaded park and the settings, spawns the tutorial window and
 * hands it a newly built TutorialSequence. The steps are listed in the order they are passed to
 * the sequence constructor. Each step gets its preconditions through setPreconditions and its text
 * through setDescription. Steps that point at map positions use fixed coordinates, and every y
 * coordinate comes from groundHeight.
 */
using Parkitect.UI;
using UnityEngine;

namespace Parkitect.Tutorial
{
	// Starts the tutorial when the park being played is the tutorial scenario (its scenario has the tutorial's guid)
	// and the player has not turned the tutorial off in the settings: the tutorial window leads through the steps
	// of the tutorial sequence, which are laid out on the tutorial scenario's map.
	public class TutorialController : MonoBehaviour
	{
		/// <summary>
		/// The one y coordinate used by every build position, build area and camera target below,
		/// so they all sit at the same height.
		/// </summary>
		private const float groundHeight = 3f;

		private void OnEnable()
		{
			// Added on every enable and removed in OnDisable, so each enable/disable pair leaves
			// exactly one handler at most.
			EventManager.Instance.OnStartPlayingPark += onStartPlayingPark;
		}

		private void OnDisable()
		{
			// While the game is quitting, the handler is left subscribed and EventManager.Instance
			// is not touched at all.
			if (GameController.Instance != null && GameController.Instance.isQuittingGame)
				return;

			EventManager.Instance.OnStartPlayingPark -= onStartPlayingPark;
		}

		private void onStartPlayingPark()
		{
			// Both checks run every time play starts, so a change to the tutorial setting takes
			// effect the next time a park is started.
			if (!isTutorialPark() || !Settings.Instance.tutorialEnabled)
				return;

			// The window is spawned first and only then given its steps. A fresh sequence is built
			// on every start, so no step object is shared with an earlier run.
			TutorialWindow tutorialWindow = UIWindowsController.Instance.spawnWindowFromPrefab(ScriptableSingleton<UIAssetManager>.Instance.tutorialWindowGO);
			tutorialWindow.setTutorialSequence(createTutorialSequence());
		}

		private static bool isTutorialPark()
		{
			GameController gameController = GameController.Instance;
			// With no game controller, inside the scenario editor, or with a park that has no
			// scenario, the guid is never compared and the answer is false.
			if (gameController == null || gameController.isInScenarioEditor || gameController.park.scenario == null)
				return false;

			string tutorialGUID = ScriptableSingleton<AssetManager>.Instance.tutorialGUID;
			// If the asset manager has no tutorial guid set, no park counts as the tutorial park.
			return !string.IsNullOrEmpty(tutorialGUID) && gameController.park.scenario.guid == tutorialGUID;
		}

		private static TutorialSequence createTutorialSequence()
		{
			float y = groundHeight;
			// The sequence is named "Tutorial"; the text-only steps at both ends open and close it
			// around the camera, building, staff, visualizer and coaster steps.
			return new TutorialSequence("Tutorial",
				new StepText().setDescription("Welcome to Parkitect! This tutorial shows you how to build and run your own theme park."),
				new StepMoveCamera().setDescription("Move the camera with W, A, S and D, or hold the right mouse button and drag."),
				new StepRotateCamera().setDescription("Rotate the camera with Q and E, or hold the middle mouse button and drag."),
				new StepZoom().setDescription("Zoom in and out with the mouse wheel."),
				new StepBuildBlock<Path>(64, y, 96, true).setPreconditions(new PreconditionHighlightUI("PathsButton"))
					.setDescription("Guests need paths to walk on. Open the paths window and build a path on the marked tile."),
				new StepBuildBlockArea<Path>().addArea(64, 97, 64, 100, y)
					.setDescription("Connect the path to the park entrance."),
				new StepBuildAttraction<FlatRide>(y).setPreconditions(new PreconditionHighlightUI("AttractionsButton"), new PreconditionLimitBuildArea(60, 92, 63, 95))
					.setDescription("Open the attractions window and build a ride in the marked area next to the path."),
				new StepBuildBlockArea<Queue>().addArea(65, 96, 67, 96, y)
					.setDescription("Guests wait for a ride in its queue. Build a queue from the path to the ride's entrance."),
				new StepBuildDeco().setPreconditions(new PreconditionHighlightUI("DecoButton"))
					.setDescription("Scenery makes guests happy. Place a scenery object anywhere in your park."),
				new StepBuildRaised().setPreconditions(new PreconditionPanCamera(new Vector3(66.5f, y, 84.5f)), new PreconditionControlHint("ObjectChangeHeight"))
					.setDescription("Hold Shift and move the mouse to build on top of the blue cube."),
				new StepDestructDeco().setPreconditions(new PreconditionHighlightUI("BulldozerButton"))
					.setDescription("Remove a scenery object with the bulldozer."),
				new StepPlaceTrees().setPreconditions(new PreconditionPanCamera(new Vector3(62.5f, y, 104.5f)))
					.setDescription("Trees grow in the park, too: they make the paths around them nicer."),
				new StepPlaceFences().setPreconditions(new PreconditionPanCamera(new Vector3(62.5f, y, 101f)))
					.setDescription("Fences and walls divide your park into areas."),
				new StepRaiseTerrain().setPreconditions(new PreconditionZoomCamera(0.3f), new PreconditionRotateCamera(45f))
					.setDescription("The terrain tools raise and lower the ground, like the hill that just grew here."),
				new StepHireEmployee<Janitor>().setPreconditions(new PreconditionHighlightUI("StaffButton"))
					.setDescription("Guests drop trash. Open the staff window and hire a janitor to keep the paths clean."),
				new StepBuildUtilityBuilding<Depot>().setPreconditions(new PreconditionHighlightUI("UtilityBuildingsButton"))
					.setDescription("Shops need supplies. Build a depot: haulers bring the goods from there to the shops."),
				new StepEnableVisualization<PersonStatVisualizerHappiness>().setPreconditions(new PreconditionHighlightUI("VisualizersButton"))
					.setDescription("Open the visualizers and show how happy your guests are."),
				new StepBuildCoaster(56, y, 88).setPreconditions(new PreconditionPanCamera(new Vector3(56.5f, y, 88.5f)))
					.setDescription("Now for a roller coaster! Its station is already there: click it and open the track builder."),
				new StepBuildTrackSegment(true).allowBuildStraight().setRequireStraight()
					.setDescription("Build a straight piece of track after the station."),
				new StepBuildTrackSegment(true).setRequiredLeftCurve()
					.setDescription("Turn the track to the left."),
				new StepText().setDescription("That's it! Finish the coaster, open your park and see your guests arrive. Have fun!"));
		}
	}
}
