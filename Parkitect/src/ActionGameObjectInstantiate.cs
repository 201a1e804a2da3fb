using UnityEngine;

/// <summary>
/// Position and rotation apply only if their setters were called since the last trigger.
/// </summary>
public class ActionGameObjectInstantiate : IQueuedAction {
	public GameObject gameObject;
	private bool hasPosition;
	public Vector3 position;
	private bool hasRotation;
	public Quaternion rotation;
	public float destroyTime;

	public void trigger() {
		GameObject gameObjectInstance = Object.Instantiate(gameObject);
		if (hasPosition) {
			gameObjectInstance.transform.position = position;
		}

		if (hasRotation) {
			gameObjectInstance.transform.rotation = rotation;
		}

		// Zero leaves the instance alive.
		if (destroyTime != 0) {
			Object.Destroy(gameObjectInstance, destroyTime);
		}

		// Reset so the next use keeps the prefab's own transform unless set again.
		hasPosition = false;
		hasRotation = false;
		this.gameObject = null;
	}

	public void set(GameObject gameObject, float destroyTime = 0) {
		this.gameObject = gameObject;
		this.destroyTime = destroyTime;
	}

	public void setPosition(Vector3 position) {
		this.position = position;
		hasPosition = true;
	}

	public void setRotation(Quaternion rotation) {
		this.rotation = rotation;
		hasRotation = true;
	}
}
