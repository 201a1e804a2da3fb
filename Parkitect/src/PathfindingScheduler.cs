using System.Collections.Generic;
using System.Threading;
using UnityEngine;

/// <summary>
/// Calculates the paths from a coordinate to a coordinate. Please only use this scheduler as it is very carefully optimized,
/// it calculates the most cost effective route visually it may walk no paths. 
/// </summary>
public class PathfindingScheduler {

	#region Singleton
	
	private static PathfindingScheduler __instance;
    public static PathfindingScheduler Instance {
		get {
			if (__instance == null) {
				__instance = new PathfindingScheduler();
			}
			return __instance;
		}
	}

	#endregion

	private Thread thread;
	private CancellationTokenSource cts;
	private List<PathfindingSchedulerJob> pathfindingJobs = new List<PathfindingSchedulerJob>();
	private List<PathfindingSchedulerJob> completedJobs = new List<PathfindingSchedulerJob>();
	private static AutoResetEvent threadWait;//block thread when nothing is to be done
	
	private PathfindingScheduler() {
		cts = new CancellationTokenSource();
		threadWait = new AutoResetEvent(false);
		// The worker thread polls queued jobs and moves finished ones to completedJobs.
		thread = new Thread(() => {
			runPathfinding(cts.Token);
		});

		thread.Start();
	}

	/// <summary>
	/// Completion callbacks run on the thread calling update, never on the worker thread.
	/// </summary>
	public void update(float deltaTime) {
		lock (completedJobs) {
			foreach (PathfindingSchedulerJob completedJob in completedJobs) {
				completedJob.triggerOnCompleted();
			}
			
			completedJobs.Clear();
		}
	}

	public void add(PathfindingSchedulerJob pathfindingJob) {
		lock (pathfindingJobs) {
			var hadZeroJobs = pathfindingJobs.Count == 0;
			pathfindingJobs.Add(pathfindingJob);
			
			// The worker keeps looping while the list is non-empty, so it only needs a wake-up
			// when the list goes from empty to non-empty.
			if (hadZeroJobs) {
				threadWait.Set();
			}
		}
	}

	private void runPathfinding(CancellationToken cancelToken) {
		while (!cancelToken.IsCancellationRequested) {
			threadWait.WaitOne();
	
			// Spins, re-checking every job, until all report completed. Only then does it block on
			// the event again.
			while (pathfindingJobs.Count > 0) {
				
				lock (pathfindingJobs) {
					// Iterating backwards keeps RemoveAt from shifting entries not yet visited.
					for (int i = pathfindingJobs.Count - 1; i >= 0; i--) {
						PathfindingSchedulerJob job = pathfindingJobs[i];
						
						if (job.completed()) {
							pathfindingJobs.RemoveAt(i);
							
							lock (completedJobs) {
								completedJobs.Add(job);
							}
						}
					}
				}
				
			}
		}
	}

	public void cleanup() {
		// Set wakes a waiting worker so it sees the cancellation. Join returns only after any
		// pending jobs have drained. Clearing the instance makes the next Instance access start a
		// new thread.
		cts.Cancel();
		threadWait.Set();
		thread.Join();
		
		__instance = null;
	}

	/// <summary>
	/// Just returns the amount of current pathfinding jobs
	/// </summary>
	public int getCurrentJobCount() {
		return pathfindingJobs.Count;
	}

	public virtual void drawDebugUI() {
		GUILayout.Label("PathfindingScheduler");
		GUILayout.Label("Queue length: "+getCurrentJobCount());
	}
}
