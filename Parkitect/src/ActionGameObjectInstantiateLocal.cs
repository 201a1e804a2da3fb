using UnityEngine;

public class ActionGameObjectInstantiateLocal : IQueuedAction {
	public GameObject gameObject;
	public Transform parent;
	public Vector3 localPosition;
	public Quaternion localRotation;
	public float destroyTime;

	public void trigger() {
		// Parented at instantiation, so the local position and rotation below are relative to
		// parent.
		GameObject gameObjectInstance = Object.Instantiate(gameObject, parent);
		gameObjectInstance.transform.localPosition = localPosition;
		gameObjectInstance.transform.localRotation = localRotation;

		if (destroyTime != 0) {
			Object.Destroy(gameObjectInstance, destroyTime);
		}

		// Local pose and delay are not cleared; every set call overwrites them.
		gameObject = null;
		parent = null;
	}

	/// <summary>
	/// Puts the instance at the parent's origin with no local rotation.
	/// </summary>
	public void set(GameObject gameObject, Transform parent, float destroyTime = 0) {
		set(gameObject, parent, Vector3.zero, Quaternion.identity, destroyTime);
	}

	public void set(GameObject gameObject, Transform parent, Vector3 localPosition, Quaternion localRotation, float destroyTime = 0) {
		this.gameObject = gameObject;
		this.parent = parent;
		this.localPosition = localPosition;
		this.localRotation = localRotation;
		this.destroyTime = destroyTime;
	}
}
