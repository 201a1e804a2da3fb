using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Class which controls screams of people in a ride.
/// 
/// Note:
/// 
/// * Uses <seealso cref="SoundAssetManager.personRideScreamGroup"/> to play screams across time.
/// * It is assumed the people pass by the provided transform.
/// </summary>
public class ScreamController {

	private float volume = 1;
	/// <summary>
	/// peopleCount is 4 for a group scream and 1 for a single scream.
	/// </summary>
	private class ScreamInstance {

		public int peopleCount;
		public MHandle handle;

	}

	private List<ScreamInstance> screamInstances = new List<ScreamInstance>();
	private Stack<ScreamInstance> screamInstancesInactive = new Stack<ScreamInstance>();

	public int people;
	public bool shouldBeScreaming;

	private int screamingPeople;
	private float screamCooldown = 0;

	public Transform transform;

	
	/// <summary>
	/// Updates the scream controller. Should be called every frame.
	/// </summary>
	/// <param name="deltaTime">The delta time for the frame.</param>
	public void update(float deltaTime) {
		// Iterates backwards so RemoveAt does not skip entries. Finished or unplayed instances
		// release their people and are kept for reuse.
		for (int i = screamInstances.Count - 1; i >= 0; i--) {
			ScreamInstance instance = screamInstances[i];
			if (instance.handle == null || !instance.handle.HasInstance) {
				screamInstances.RemoveAt(i);
				screamInstancesInactive.Push(instance);
				screamingPeople -= instance.peopleCount;
			}
		}

		screamCooldown -= deltaTime;

		// With people = 6, a group of 4 plays first, then singles fill the remaining 2.
		int freePeopleToScream = people - screamingPeople;
		if (screamCooldown < 0 && shouldBeScreaming && freePeopleToScream > 0) {
			ScreamInstance instance;
			if (screamInstancesInactive.Count > 0) {
				instance = screamInstancesInactive.Pop();
			} else {
				instance = new ScreamInstance();
			}

			if (freePeopleToScream >= 4) {
				instance.handle = ScriptableSingleton<SoundAssetManager>.Instance.personRideScreamGroup.playFlat(transform);
				instance.peopleCount = 4;
			} else {
				instance.handle = ScriptableSingleton<SoundAssetManager>.Instance.personRideScream.playFlat(transform);
				instance.peopleCount = 1;
			}

			// A null handle is still recorded. It is removed on the next update, which frees its
			// people again.
			if (instance.handle != null) {
				instance.handle.SetVolume(volume);
			}

			screamInstances.Add(instance);
			screamingPeople += instance.peopleCount;

			// Random gap of 0.25 to 1.5 s between new screams.
			screamCooldown = Random.Range(0.25f, 1.5f);
		}
	}

	/// <summary>
	/// Sets the volume for screams.
	/// </summary>
	/// <param name="volume">The volume.</param>
	public void setVolume(float volume) {
		// Unchanged volume skips touching every playing handle.
		if (this.volume == volume) {
			return;
		}

		this.volume = volume;

		for (int i = 0; i < screamInstances.Count; i++) {
			if (screamInstances[i].handle != null) {
				screamInstances[i].handle.SetVolume(volume);
			}
		}
	}

}
