using UnityEngine;

public class ActionComponentInstantiate : IQueuedAction {
	public Component component;
	private bool hasPosition;
	public Vector3 position;
	private bool hasRotation;
	public Quaternion rotation;
	public float destroyTime;

	/// <summary>
	/// Instantiates the stored component. Position and rotation are applied only if they were set
	/// since the last trigger.
	/// </summary>
	public void trigger() {
		Component componentInstance = Object.Instantiate(component);
		if (hasPosition) {
			componentInstance.transform.position = position;
		}

		if (hasRotation) {
			componentInstance.transform.rotation = rotation;
		}

		// A destroyTime of 0 keeps the instance forever.
		if (destroyTime != 0) {
			Object.Destroy(componentInstance.gameObject, destroyTime);
		}

		// Cleared so a reused action starts fresh. destroyTime is kept until the next set call.
		hasPosition = false;
		hasRotation = false;
		component = null;
	}

	public void set(Component component, float destroyTime = 0) {
		this.component = component;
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
