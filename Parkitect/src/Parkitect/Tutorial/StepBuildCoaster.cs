/*
 * Step that places a junior coaster with a single station segment at a given cell and finishes
 * once the player opens the window tagged TrackBuilder. onStart builds the ride, then its track,
 * then the station, and subscribes to window openings. onFinish only unsubscribes, so the ride
 * stays in the park.
 */
using UnityEngine;

namespace Parkitect.Tutorial
{
	public class StepBuildCoaster : TutorialStep
	{
		Vector3 position;
		private Vector3 forward = Vector3.left;

		private bool hasOpenedTrackBuilderWindow;

		public StepBuildCoaster(int x, float y, int z)
		{
			position = new Vector3(x, y, z);
		}

		public override void onStart()
		{
			base.onStart();

			InternalEventManager.Instance.OnWindowOpened += onWindowOpened;

			Vector3 center = position + new Vector3(0.5f, 0, 0.5f);
			TrackedRide ride = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<TrackedRide>(Prefabs.JuniorCoaster);
			ride.transform.position = center;
			ride.Initialize();

			Track4 track = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<Track4>(Prefabs.Track);
			ride.Track = track;
			track.Initialize();

			TrackSegment4 station = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<TrackSegment4>(Prefabs.Station);

			CubicBezier curve = new CubicBezier();
			// LookRotation(Vector3.left) maps local x to world +z, so the four evenly spaced
			// points form a straight line through the cell center along z: position (10, 3, 20)
			// gives p0 (10.5, 3, 20) and p3 (10.5, 3, 21).
			curve.p0 = center + Quaternion.LookRotation(forward) * new Vector3(-0.5f, 0, 0);
			curve.p1 = center + Quaternion.LookRotation(forward) * new Vector3(-0.25f, 0, 0);
			curve.p2 = center + Quaternion.LookRotation(forward) * new Vector3(0.25f, 0, 0);
			curve.p3 = center + Quaternion.LookRotation(forward) * new Vector3(0.5f, 0, 0);
			
			station.addCurve(curve);

			track.addSegment(station, 0);
			station.Initialize();
			
		}

		public override void onFinish()
		{
			base.onFinish();
			InternalEventManager.Instance.OnWindowOpened -= onWindowOpened;
		}

		void onWindowOpened(UI.UIWindowFrame windowFrame)
		{
			// Every opened window's tag is logged; only TrackBuilder sets the flag.
			Debug.Log(windowFrame.windowSettings.uniqueTagString);
			if (windowFrame.windowSettings.uniqueTagString != "TrackBuilder") return;
			
			hasOpenedTrackBuilderWindow = true;
		}
		
		public override bool isFinished()
		{
			return base.isFinished() && hasOpenedTrackBuilderWindow;
		}
	}
}
