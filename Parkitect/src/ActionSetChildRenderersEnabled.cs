using UnityEngine;

public class ActionSetChildRenderersEnabled : IQueuedAction {
	public Transform transform;
	private bool enabled;

	public void trigger() {
		if (transform != null) {
			// true includes inactive children; this object's own renderers are switched too.
			foreach (Renderer renderer in transform.GetComponentsInChildren<Renderer>(true)) {
				renderer.enabled = enabled;
			}
		}

		transform = null;
	}

	public void set(Transform transform, bool enabled) {
		this.transform = transform;
		this.enabled = enabled;
	}
}
