/*
 * Base for restraint controllers. Awake collects the transforms whose names start with
 * transformName and records their local pose. Subclass hooks then move them between open and
 * closed. Callers poll isClosed or isOpen. A poll that finds the restraint neither in nor heading
 * to the requested state starts a coroutine: it plays a sound, calls startClosing or startOpening,
 * polls the reached-state check each frame, then snaps to the final position. On an inactive
 * GameObject, coroutines cannot run, so the state is set at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Baseclass to control restraints on attractions.
/// </summary>
public abstract class RestraintController : MonoBehaviour {

	public CaldavoEvent openSound;
	public CaldavoEvent closeSound;

	public int order;

	protected enum State {
		OPEN,
		CLOSED,
		TRANSITION
	}

	protected class Restraint {

		public Quaternion neutralRotation;
		public Vector3 neutralPosition;
		public Transform transform;

	}

	/// <summary>
	/// Starts at OPEN, the enum's default value. Together with transitionToState starting at
	/// TRANSITION, a new controller reports open, and the first isClosed call begins closing.
	/// </summary>
	protected State currentState;
	private Coroutine coroutine;
	/// <summary>
	/// Filled in Awake in the order the transforms were found.
	/// </summary>
	protected Restraint[] restraints;

	protected abstract bool reachedClosedState();
	protected abstract bool reachedOpenedState();
	protected abstract void setToClosedPosition();
	protected abstract void setToOpenedPosition();

	public string transformName = "restraint";

	private State transitionToState = State.TRANSITION;

	protected virtual void Reset() {
		// Default open and close sounds, taken from the shared SoundAssetManager.
		openSound = new CaldavoEvent() {mObject = ScriptableSingleton<SoundAssetManager>.Instance.rideLapbarUp.mObject};
		closeSound = new CaldavoEvent() {mObject = ScriptableSingleton<SoundAssetManager>.Instance.rideLapbarDown.mObject};
	}

	protected virtual void Awake() {
		List<Transform> transforms = new List<Transform>();
		Utility.recursiveFindTransformsStartingWith(transformName, transform, transforms);

		restraints = new Restraint[transforms.Count];
		int j = 0;
		foreach (Transform t in transforms) {
			Restraint r = new Restraint();
			r.transform = t;
			r.neutralRotation = t.localRotation;
			r.neutralPosition = t.localPosition;

			restraints[j] = r;
			j++;
		}
	}

	IEnumerator animateClose() {
		currentState = State.TRANSITION;
		transitionToState = State.CLOSED;

		closeSound.playFlat(transform);

		startClosing();
		// Subclasses may move the restraints inside this check, so it has to be polled every frame
		// until it returns true.
		while (!reachedClosedState()) {
			yield return null;
		}

		// Snaps away the small error left when the eased approach stops.
		setToClosedPosition();
		currentState = State.CLOSED;
	}

	IEnumerator animateOpen() {
		currentState = State.TRANSITION;
		transitionToState = State.OPEN;

		openSound.playFlat(transform);

		startOpening();
		while (!reachedOpenedState()) {
			yield return null;
		}

		setToOpenedPosition();
		currentState = State.OPEN;
	}

	/// <summary>
	///     Instantly closes this restraint.
	/// </summary>
	public void setClosed() {
		setToClosedPosition();
		currentState = State.CLOSED;
		transitionToState = State.CLOSED;
	}

	/// <summary>
	///     Instantly opens this restraint.
	/// </summary>
	public void setOpened() {
		setToOpenedPosition();
		currentState = State.OPEN;
		transitionToState = State.OPEN;
	}

	protected virtual void startClosing() {
	}

	protected virtual void startOpening() {
	}

	/// <returns>Whether the restraint is closed.</returns>
	/// <remarks>
	///     When this returns false, the restraint controller will animate to the close position.
	/// </remarks>
	public bool isClosed() {
		// Suppose both states are OPEN. The first call starts closing and returns false. Later
		// calls see transitionToState CLOSED and only return false until the coroutine sets
		// CLOSED.
		if (currentState != State.CLOSED && transitionToState != State.CLOSED) {
			if (coroutine != null) {
				// Stops an opening still in progress, so that two coroutines never drive the
				// restraints at once.
				StopCoroutine(coroutine);
				coroutine = null;
			}

			// StartCoroutine needs an active GameObject. Otherwise the closed pose is applied at
			// once, and this call returns true.
			if (gameObject.activeInHierarchy) {
				coroutine = StartCoroutine(animateClose());
			} else {
				setToClosedPosition();
				currentState = State.CLOSED;
				transitionToState = State.CLOSED;
			}
		}

		return currentState == State.CLOSED;
	}

	/// <returns>Whether the restraint is open.</returns>
	/// <remarks>
	///     When this returns false, the restraint controller will animate to the open position.
	/// </remarks>
	public bool isOpen() {
		// Mirrors isClosed: the first call that needs to change starts opening, and later calls
		// return false until OPEN is reached.
		if (currentState != State.OPEN && transitionToState != State.OPEN) {
			if (coroutine != null) {
				StopCoroutine(coroutine);
				coroutine = null;
			}

			if (gameObject.activeInHierarchy) {
				coroutine = StartCoroutine(animateOpen());
			} else {
				setToOpenedPosition();
				currentState = State.OPEN;
				transitionToState = State.OPEN;
			}
		}

		return currentState == State.OPEN;
	}

	/// <returns>Whether the restraint is currently opening or closing.</returns>
	public bool isOpeningOrClosing() {
		return currentState == State.TRANSITION;
	}

}
