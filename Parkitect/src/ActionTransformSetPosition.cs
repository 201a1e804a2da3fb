using UnityEngine;

public class ActionTransformSetPosition : IQueuedAction {
	public Transform transform;
	public Vector3 position;

	public void trigger() {
		// Needs a non-null transform from set; the position is in world space.
		transform.position = position;
		transform = null; // gah! this caused round robin queue errors. VERY important to clear!
	}
	
	public void set(Transform transform, Vector3 position) {
		this.transform = transform;
		this.position = position;
	}
}
