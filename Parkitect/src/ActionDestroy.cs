using UnityEngine;

public class ActionDestroy : IQueuedAction {
	public Object unityObject;
	public float destroyTime;

	public void trigger() {
		// Zero destroys without a timer; any other value is a delay in seconds.
		if (destroyTime != 0) {
			Object.Destroy(unityObject, destroyTime);
		} else {
			Object.Destroy(unityObject);
		}

		this.unityObject = null;
	}

	public void set(Object unityObject, float destroyTime = 0) {
		this.unityObject = unityObject;
		this.destroyTime = destroyTime;
	}
}
